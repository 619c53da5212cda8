/*
 * Builds the diagnostic module list from the comma-separated EnabledModules app setting, creating
 * one new module object for each recognised name.
 */
using DiagnosticsService.Modules;
using System.Collections.Generic;
using System.Configuration;  // pro ConfigurationManager

namespace DiagnosticsService.Factories
{
    public static class ModuleFactory
    {
        public static IEnumerable<IDiagnosticModule> CreateDefaultModules()
        {
            // A missing setting gives null here. An empty string splits into one empty entry,
            // which matches no case below and so also yields an empty list.
            var enabledModules = ConfigurationManager.AppSettings["EnabledModules"]?.Split(',');

            List<IDiagnosticModule> modules = new List<IDiagnosticModule>();

            if (enabledModules == null || enabledModules.Length == 0)
            {
                // Pokud není nastavena žádná konfigurace, vrátíme prázdný seznam modulů
                return modules;
            }

            foreach (var moduleName in enabledModules)
            {
                // Names are trimmed but case-sensitive, and unknown names are skipped silently. A
                // repeated name adds a second module of that kind, e.g. "EventLog, EventLog" gives
                // two EventLogModule objects.
                switch (moduleName.Trim())
                {
                    case "DeviceInfo":
                        modules.Add(new DeviceInfoModule());
                        break;
                    case "EventLog":
                        modules.Add(new EventLogModule());
                        break;
                    case "TimeSync":
                        modules.Add(new TimeSyncModule());
                        break;
                }
            }

            return modules;
        }
    }
}
