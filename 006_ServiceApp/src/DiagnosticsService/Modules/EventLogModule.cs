/*
 * Reads the System event log and keeps the 20 newest error and warning entries as anonymous
 * objects for the JSON report. If reading fails, a single error entry is stored instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DiagnosticsService.Modules
{
    public class EventLogModule : IDiagnosticModule
    {
        private List<object> _events;

        public string Name => "EventLog";

        public void Execute()
        {
            _events = new List<object>();

            try
            {
                var log = new EventLog("System");
                // Filtering and sorting run in memory over every entry through LINQ to Objects;
                // Take(20) caps the list after sorting newest first.
                var entries = log.Entries.Cast<EventLogEntry>()
                    .Where(e => e.EntryType == EventLogEntryType.Error || e.EntryType == EventLogEntryType.Warning)
                    .OrderByDescending(e => e.TimeGenerated)
                    .Take(20);

                foreach (var entry in entries)
                {
                    _events.Add(new
                    {
                        entry.TimeGenerated,
                        entry.EntryType,
                        entry.Source,
                        entry.Message
                    });
                }
            }
            catch (Exception ex)
            {
                _events.Add(new { Error = "Nepodařilo se načíst události", Details = ex.Message });
            }
        }

        public object GetResult() => _events;
    }
}
