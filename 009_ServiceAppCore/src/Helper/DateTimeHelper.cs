/*
 * Turns an invariant-culture date-time string into a short local time string. Offsets in the input
 * are normalized to UTC before conversion to local time. Null, empty or unparseable input returns
 * null.
 */
using System;
using System.Globalization;

namespace ServiceApp.Core.Helper
{
    public static class DateTimeHelper
    {
        public static string ToLocalTimeString(string time)
        {
            if (string.IsNullOrEmpty(time))
            {
                return null;
            }

            var datetime = DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var dt);
            return datetime ? dt.ToLocalTime().ToShortTimeString() : null;
        }
    }
}
