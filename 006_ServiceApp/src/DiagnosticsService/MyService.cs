/*
 * Hosted service object that builds the module manager when constructed. On start it checks for an
 * update, runs the modules once, then repeats them on a timer. The interval comes from the
 * ModuleRunIntervalMinutes setting and defaults to 60 minutes. Stop halts and disposes the timer
 * without waiting for a run already in progress.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DiagnosticsService.Core;
using DiagnosticsService.Factories;
using DiagnosticsService.Logging;
using DiagnosticsService.Modules;
using Squirrel;
using DiagnosticService.Logging;

namespace DiagnosticsService
{
    public class MyService
    {
        private readonly ILoggingService _logger;
        private readonly ModuleManager _moduleManager;
        /// <summary>
        /// Created in Start and set back to null in Stop.
        /// </summary>
        private Timer _timer;
        private readonly TimeSpan _interval;

        public MyService()
        {
            _logger = Log4NetLoggingService.Instance;

            var modules = ModuleFactory.CreateDefaultModules();
            _moduleManager = new ModuleManager(modules, _logger);

            // Any value that parses as an int is used as is, e.g. "15" gives a 15-minute interval;
            // a missing or non-numeric value keeps 60.
            int minutes = 60;

            var intervalConfig = ConfigurationManager.AppSettings["ModuleRunIntervalMinutes"];
            if (!string.IsNullOrEmpty(intervalConfig) &&
                int.TryParse(intervalConfig, out var parsed))
            {
                minutes = parsed;
            }

            _interval = TimeSpan.FromMinutes(minutes);
        }

        public async Task<bool> Start()
        {
            _logger.Info($"MyService byl úspěšně inicializován. Interval běhu modulů: {_interval.TotalMinutes} minut.");

            // The update check finishes before the first run, and its errors are caught inside it,
            // so a failed check does not stop the start.
            await CheckForUpdatesAsync();
            RunModules(null);
            // The first run has already happened inline above, so the timer waits one full
            // interval before its first tick, which runs on a thread-pool thread.
            _timer = new Timer(RunModules, null, _interval, _interval);

            return true;
        }

        public bool Stop()
        {
            _logger.Info("MyService byl úspěšně ukončen.");

            // Change stops further ticks before Dispose releases the timer; the null-conditional
            // calls make Stop harmless when Start never created one.
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            _timer?.Dispose();
            _timer = null;

            return true;
        }

        private void RunModules(object state)
        {
            // Catches everything because this also runs as a timer callback, where an unhandled
            // exception would end the process.
            try
            {
                _logger.Info("Spouštím diagnostické moduly...");
                _moduleManager.RunAll();
                _logger.Info("Diagnostické moduly dokončily běh.");
            }
            catch (Exception ex)
            {
                _logger.Error("Chyba při spuštění modulů.", ex);
            }
        }

        private async Task CheckForUpdatesAsync()
        {
            try
            {
                // Squirrel update source: the UpdateLocation setting, by default the address below;
                // any network or release-feed error lands in the catch below and is only logged.
                using (var mgr = await UpdateManager.GitHubUpdateManager(ConfigurationManager.AppSettings["UpdateLocation"] ?? "https://github.com/tvoje-repozitar/update"))
                {
                    _logger.Info("Kontroluji dostupnost aktualizací přes Squirrel...");

                    var updateInfo = await mgr.CheckForUpdate();
                    // Only a non-empty list of releases to apply hands off to the updater.
                    if (updateInfo.ReleasesToApply.Count > 0)
                    {
                        _logger.Info($"Byla nalezena nová verze ({updateInfo.ReleasesToApply.Count} release), předávám aktualizaci nástroji ServiceUpdater...");

                        // Spustíme ServiceUpdater.exe s parametrem --silent
                        string updaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceUpdater.exe");
                        // The updater is expected next to the service executable; if it is
                        // missing, the error is only logged and the current version keeps running.
                        if (File.Exists(updaterPath))
                        {
                            var processStartInfo = new ProcessStartInfo
                            {
                                FileName = updaterPath,
                                Arguments = "--silent",
                                UseShellExecute = false,
                                CreateNoWindow = true
                            };

                            // The updater process is neither awaited nor tracked, so Start goes
                            // straight on to run the modules.
                            Process.Start(processStartInfo);
                            _logger.Info("ServiceUpdater spuštěn, ServiceApp se ukončí a aktualizace bude probíhat na pozadí.");
                        }
                        else
                        {
                            _logger.Error("ServiceUpdater nebyl nalezen na cestě: " + updaterPath);
                        }
                    }
                    else
                    {
                        _logger.Info("Žádné aktualizace nejsou aktuálně k dispozici.");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Chyba při kontrole aktualizací přes Squirrel.", ex);
            }
        }
    }

}
