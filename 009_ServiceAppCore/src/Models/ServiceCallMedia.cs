/*
 * Parses a media file path into call id, position, media type and content type through
 * MediaHelper, and marks the result valid only when parsing succeeds and a media type is
 * recognized.
 */
using ServiceApp.Core.Helper;
using ServiceApp.Core.Models.Enums;
using System;

namespace ServiceApp.Core.Models
{
    public class ServiceCallMedia
    {
        public string CallId { get; }

        public MediaType MediaType { get; }

        public string ContentType { get; }

        public string FilePath { get; }

        public int Counter { get; }

        public bool IsValid { get; }

        public ServiceCallMedia(string filePath)
        {
            try
            {
                FilePath = filePath;
                CallId = MediaHelper.ExtractCallId(filePath);
                Counter = MediaHelper.ExtractPosition(filePath);
                MediaType = MediaHelper.GetMediaType(filePath);
                ContentType = MediaHelper.GetContentType(MediaType);
                IsValid = MediaType != MediaType.None;
            }
            catch (Exception)
            {
                // A parsing exception marks the media invalid instead of propagating; properties
                // assigned before the failure keep their values.
                IsValid = false;
            }
        }
    }
}
