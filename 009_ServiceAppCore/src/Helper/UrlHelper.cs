/*
 * Encodes bytes as URL-safe Base64 by turning + into - and / into _, and trims trailing = padding
 * by default. For example, bytes FB FF give "-_8" rather than "+/8=".
 */
using System;

namespace ServiceApp.Core.Helper
{
    public static class UrlHelper
    {
        public static string EncodeBase64(byte[] bytes, PaddingPolicy padding = PaddingPolicy.Discard)
        {
            var encodedString = Convert.ToBase64String(bytes)
                .Replace('+', '-')
                .Replace('/', '_');

            if (padding == PaddingPolicy.Discard)
            {
                encodedString = encodedString.TrimEnd('=');
            }

            return encodedString;
        }

        public enum PaddingPolicy
        {
            Discard = 0,
            Preserve = 1,
        }
    }
}
