/*
 * Checks a key against a static device list, which must be assigned before any check runs.
 */
using System;
using System.Linq;

namespace ServiceApp.Common
{
    public static class ConfigValue
    {
        public static string[] LandscapeDevices;

        public static bool IsLanscape(string key)
        {
            if (LandscapeDevices.Contains(key))
                return true;

            return false;
        }
    }
}
