/*
 * Checks whether a URL answers an HTTP HEAD request. Null or empty URLs return false without any
 * request being made.
 */
using System;
using System.Net;
using System.Threading.Tasks;

namespace ServiceApp.Core.Helper
{
    public static class WebRequestHelper
    {
        /// <summary>
        /// Determines if server is accessible
        /// </summary>
        /// <returns>Boolean result</returns>
        public static async Task<bool> IsWebsiteAccessible(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            try
            {
                var myHttpWebRequest = WebRequest.CreateHttp(url);
                myHttpWebRequest.Method = "HEAD";
                myHttpWebRequest.Timeout = 2500; // timeout in milliseconds.

                // Getting a response counts as reachable, and the response is disposed right away.
                // Any exception, such as a malformed URL or an error status, returns false.
                using (await myHttpWebRequest.GetResponseAsync())
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
