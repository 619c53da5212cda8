/*
 * Runs each configured diagnostic module in turn and gathers its result under the module's name.
 * It then writes all results as one indented JSON object to output/diagnostics.json, relative to
 * the process's current directory, replacing the previous file on each run. A module that throws
 * is logged and left out of the file, while the rest still run.
 */
using System;
using System.Collections.Generic;
using DiagnosticsService.Logging;
using DiagnosticsService.Modules;
using System.IO;

using Newtonsoft.Json;

namespace DiagnosticsService.Core
{
    public class ModuleManager
    {
        private readonly IEnumerable<IDiagnosticModule> _modules;
        private readonly ILoggingService _logger;

        public ModuleManager(IEnumerable<IDiagnosticModule> modules, ILoggingService logger)
        {
            _modules = modules;
            _logger = logger;
        }

        public void RunAll()
        {
            // Keyed by module name, so two modules with the same Name leave only the later result.
            var results = new Dictionary<string, object>();

            foreach (var module in _modules)
            {
                try
                {
                    _logger.Info($"Inicializuji modul: { module.Name }");
                    // Execute must come before GetResult, since the modules fill their result
                    // during Execute.
                    module.Execute();

                    results[module.Name] = module.GetResult();

                    _logger.Info($"Modul { module.Name } byl úspěšně inicializován, proběhl, a byl ukončen..");
                }
                catch (Exception ex)
                {
                    _logger.Error($"Chyba v modulu { module.Name }", ex);
                }
            }

            // Vytvoření složky output, pokud neexistuje
            Directory.CreateDirectory("output");

            // Zapis jako JSON do souboru
            File.WriteAllText("output/diagnostics.json",
                JsonConvert.SerializeObject(results, Formatting.Indented));

            _logger.Info("Výstupní soubor vytvořen: output/diagnostics.json");
        }
    }
}
