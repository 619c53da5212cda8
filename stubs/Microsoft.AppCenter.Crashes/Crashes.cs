// Stand-in for Microsoft.AppCenter.Crashes: an error the app reports is written to the standard
// error stream instead of being sent to the crash-report service.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine($"[crash report] {exception}");
        }
    }
}
