/*
 * Runs the diagnostics program end to end and also calls its module manager directly. The first
 * test copies the built output to a temporary folder and edits the config to enable two modules
 * and to point updates at that folder. It then runs the program under dotnet and reads the JSON
 * report written under output/. The second test gives the manager a throwing module next to a
 * working one and checks that the error is logged and that the report keeps the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DiagnosticsService;
using DiagnosticsService.Core;
using DiagnosticsService.Logging;
using DiagnosticsService.Modules;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DiagnosticsService.Tests
{
    public class DiagnosticsServiceTests
    {
        /// <summary>
        /// Starts the program as it runs from a console, with two of the three modules enabled and
        /// a newer release in the RELEASES file of its update location, and stops it by closing its
        /// standard input.
        /// </summary>
        [Fact]
        public void ServiceRunWritesTheEnabledModulesOnly()
        {
            string bin = Path.GetDirectoryName(typeof(MyService).Assembly.Location);
            // Each run gets its own copy of the binaries, so the edited config and the report stay
            // out of the build folder.
            string dir = Directory.CreateTempSubdirectory("diagnostics").FullName;
            foreach (string file in Directory.GetFiles(bin))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            string config = Path.Combine(dir, "DiagnosticsService.dll.config");
            // A RELEASES line naming version 99.0.0 makes the update check find a newer release,
            // which the expected log line counts as one release.
            File.WriteAllText(Path.Combine(dir, "RELEASES"), "0123456789ABCDEF0123456789ABCDEF01234567 DiagnosticsService-99.0.0-full.nupkg 1024\n");
            // Removing EventLog from the module list is what the report's keys are later checked
            // against. The second replacement points the update location at the temporary folder
            // that holds RELEASES.
            File.WriteAllText(config, File.ReadAllText(config).Replace("DeviceInfo,EventLog,TimeSync", "DeviceInfo,TimeSync")
                .Replace("https://github.com/tvoje-repozitar/update", dir));

            var start = new ProcessStartInfo("dotnet", "DiagnosticsService.dll") { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // Closing standard input stops the program. Reading all of its output before
                // WaitForExit keeps the redirected pipe from filling.
                process.StandardInput.Close();
                string log = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
                Assert.Contains("Byla nalezena nová verze (1 release)", log);
            }

            JObject report = JObject.Parse(File.ReadAllText(Path.Combine(dir, "output", "diagnostics.json")));
            // The report has one property per enabled module, in the listed order.
            Assert.Equal(new[] { "DeviceInfo", "TimeSync" }, report.Properties().Select(p => p.Name));
            Assert.Equal(Environment.ProcessorCount.ToString(), (string)report["DeviceInfo"]["ProcessorCount"]);
            Assert.NotNull(report["TimeSync"]["CurrentSystemTime"]);
            Directory.Delete(dir, true);
        }

        class FailingModule : IDiagnosticModule
        {
            public string Name => "Failing";
            public void Execute() => throw new InvalidOperationException("broken");
            public object GetResult() => null;
        }

        class RecordingLogger : ILoggingService
        {
            public List<(string Message, Exception Error)> Errors { get; } = new List<(string, Exception)>();
            public void Info(string message) { }
            public void Error(string message, Exception ex = null) => Errors.Add((message, ex));
        }

        [Fact]
        public void AThrowingModuleIsLoggedAndLeftOutWhileTheOthersRun()
        {
            var logger = new RecordingLogger();
            // The report goes to output/ under the working folder: here a folder of the test's own.
            string workingFolder = Directory.GetCurrentDirectory();
            string dir = Directory.CreateTempSubdirectory("diagnostics").FullName;
            Directory.SetCurrentDirectory(dir);
            try
            {
                // The failing module is listed first, so the test shows that DeviceInfo still runs
                // after an earlier module throws.
                new ModuleManager(new IDiagnosticModule[] { new FailingModule(), new DeviceInfoModule() }, logger).RunAll();
            }
            finally
            {
                Directory.SetCurrentDirectory(workingFolder);
            }

            JObject report = JObject.Parse(File.ReadAllText(Path.Combine(dir, "output", "diagnostics.json")));
            Assert.Equal(new[] { "DeviceInfo" }, report.Properties().Select(p => p.Name));
            // Exactly one error is logged; its message carries the module's name and the entry
            // holds the thrown exception.
            var error = Assert.Single(logger.Errors);
            Assert.Equal("Chyba v modulu Failing", error.Message);
            Assert.Equal("broken", error.Error.Message);
            Directory.Delete(dir, true);
        }
    }
}
