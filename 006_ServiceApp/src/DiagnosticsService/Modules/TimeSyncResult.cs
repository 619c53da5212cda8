/*
 * Plain data holders that TimeSyncModule fills and that end up serialised into the JSON report.
 * The nullable members stay null when the w32tm output is missing or cannot be parsed.
 */
using System;
using System.Collections.Generic;

namespace DiagnosticsService.Modules
{
    public class TimeSyncResult
    {
        public DateTime CurrentSystemTime { get; set; }
        public bool TimeServiceRunning { get; set; }
        public string TimeProvider { get; set; } // např. NL.POOL.NTP.ORG
        public DateTime? LastSuccessfulSync { get; set; }
        public double? TimeOffsetSeconds { get; set; } // odchylka v sekundách
        public List<TimeEvent> RecentEvents { get; set; } = new List<TimeEvent>();
    }

    public class TimeEvent
    {
        public DateTime TimeGenerated { get; set; }
        public string Message { get; set; }
    }
}
