/*
 * Reports the state of Windows time synchronisation. It checks whether the W32Time service is
 * running and collects recent time-service events from the System log. It also reads the source,
 * last sync time and offset from the text output of w32tm /query /status. Each probe catches its
 * own failures, so a missing service, an unreadable log or a failed process leaves defaults or
 * nulls rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.Linq;

namespace DiagnosticsService.Modules
{
    public class TimeSyncModule : IDiagnosticModule
    {
        private TimeSyncResult _result;

        public string Name => "TimeSync";

        public void Execute()
        {
            _result = new TimeSyncResult
            {
                CurrentSystemTime = DateTime.Now,
                TimeServiceRunning = IsServiceRunning("W32Time"),
                RecentEvents = GetRecentTimeServiceEvents()
            };

            var w32tmOutput = GetW32tmStatus();
            // If w32tm could not start or printed nothing, TimeProvider, LastSuccessfulSync and
            // TimeOffsetSeconds stay null.
            if (!string.IsNullOrWhiteSpace(w32tmOutput))
            {
                _result.TimeProvider = ParseProvider(w32tmOutput);
                _result.LastSuccessfulSync = ParseLastSync(w32tmOutput);
                _result.TimeOffsetSeconds = ParseOffset(w32tmOutput);
            }
        }

        public object GetResult() => _result;

        private bool IsServiceRunning(string serviceName)
        {
            try
            {
                var service = new ServiceController(serviceName);
                // Any exception, such as an unknown service name or lack of access, is reported as
                // not running.
                return service.Status == ServiceControllerStatus.Running;
            }
            catch
            {
                return false;
            }
        }

        private string GetW32tmStatus()
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "w32tm",
                    Arguments = "/query /status",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                using (var process = Process.Start(psi))
                {
                    // The exit code is not checked; whatever text reached standard output is
                    // returned for parsing.
                    return process.StandardOutput.ReadToEnd();
                }
            }
            catch
            {
                return null;
            }
        }

        private string ParseProvider(string output)
        {
            // Matches the English label, and the group takes the rest of the line; Trim strips the
            // trailing carriage return that the dot also captures.
            var match = Regex.Match(output, @"Source:\s+(.*)");
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }

        private DateTime? ParseLastSync(string output)
        {
            var match = Regex.Match(output, @"Last Successful Sync Time:\s+(.*)");
            // The date text is parsed with the current culture, so the result depends on the
            // machine's regional format; a failed parse gives null.
            if (match.Success && DateTime.TryParse(match.Groups[1].Value, out var result))
                return result;
            return null;
        }

        private double? ParseOffset(string output)
        {
            // Only a signed decimal followed by "secs" matches. For example, "Offset: -0.25 secs"
            // gives -0.25 whatever the machine's decimal separator is, because parsing uses the
            // invariant culture.
            var match = Regex.Match(output, @"Offset:\s+([-+]?[0-9.]+)\s+secs");
            if (match.Success && double.TryParse(match.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
                return offset;
            return null;
        }

        private List<TimeEvent> GetRecentTimeServiceEvents()
        {
            var eventsList = new List<TimeEvent>();

            try
            {
                var log = new EventLog("System");
                var events = log.Entries.Cast<EventLogEntry>()
                                .Where(e => e.Source == "Time-Service" || e.Source == "W32Time")
                                .Where(e => e.TimeGenerated > DateTime.Now.AddHours(-12))
                                .OrderByDescending(e => e.TimeGenerated)
                                .Take(10);

                foreach (var evt in events)
                {
                    eventsList.Add(new TimeEvent
                    {
                        TimeGenerated = evt.TimeGenerated,
                        Message = evt.Message
                    });
                }
            }
            catch
            {
                // Event log může být nepřístupný, ignorujeme
            }

            // An inaccessible log leaves this list empty, so RecentEvents holds an empty list
            // rather than null.
            return eventsList;
        }
    }
}
