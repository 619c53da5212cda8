/*
 * Checks the log and diagnostics export. Logs of a chosen day from two log roots under the
 * app-data folder are packed into one zip in the profile's Downloads. A full report adds a
 * launched module's answer over the event bus, system data, the plugin config, metrics and today's
 * logs. Service wires the export service to a test logger and a test file system, whose Profile
 * and FreeSpace the tests read or set. Entries lists a zip's entry names with forward slashes in
 * ordinal order, so expected arrays compare exactly whatever separator or order the archive used.
 * Failures come back as a result kind and a message.
 */
using System.IO.Compression;
using Service.Sdk.Models;
using Service.Sdk.Models.Events;
using ServiceApp.Infrastructure;
using ServiceApp.Models;
using ServiceApp.Services;
using ServiceApp.Services.Diagnostics;
using ServiceApp.Services.SoftwareServices.Checkers;

namespace ServiceApp.Tests
{
    public class DiagnosticsExportTests
    {
        /// <summary>
        /// These are the two log roots whose files the export gathers.
        /// </summary>
        private static readonly string DocsInBoxLogs = Path.Combine(TestEnvironment.AppData, "DocsInBox", "Logs");
        private static readonly string IikoLogs = Path.Combine(TestEnvironment.AppData, "iiko", "CashServer", "Logs");
        private readonly TestLogger _logger = new();
        private readonly TestFileSystem _files = new();
        /// <summary>
        /// A fresh temp folder is set as the front path in the config, so the plugin config is
        /// looked for only under it.
        /// </summary>
        private readonly string _front = Directory.CreateTempSubdirectory("serviceapp-front").FullName;

        /// <summary>
        /// Writes a file whose content is its own name, making the folder first. The optional
        /// last-write time lets a file without a date in its name count for a given day.
        /// </summary>
        private static string Write(string folder, string name, DateTime? lastWrite = null)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            if (lastWrite != null)
                File.SetLastWriteTime(path, lastWrite.Value);
            return path;
        }

        private DiagnosticsExportService Service()
        {
            // The UTM client subscribes through ModuleContext, as after App.OnStartup.
            _ = SharedContext.Bus;
            // The config delegate sets the front path to the test's temp folder.
            var config = new ConfigStore(c => c.SoftwareConfig.IikoFrontPath = _front).Repository;
            var collector = new ServiceControllerMetricsCollector(new ServiceSystemControllerChecker(), _logger);
            var metrics = new ServiceAppMetricsManager(
                new AppMetricRepository(new Service.Sdk.Data.DatabaseManager(new ConfigStore().Database).GetRepository<AppMetrics>("serviceapp_metrics"), _logger),
                _logger, new MetricsService(new HttpClient(), _logger, collector), collector);
            return new DiagnosticsExportService(_logger, new PluginConfigPathResolver(config), new SystemInfoProvider(),
                new ServiceStatusProvider(), new MetricsSnapshotProvider(metrics), new UtmDiagnosticsClient(_logger, _files), _files);
        }

        private static string[] Entries(string path)
        {
            using var zip = ZipFile.OpenRead(path);
            // Separators are unified and names sorted ordinally, so the assertions do not depend
            // on how or in what order the archive stored its entries.
            return zip.Entries.Select(e => e.FullName.Replace('\\', '/')).Order(StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public async Task LogsOfTheChosenDayGoIntoOneArchiveInDownloads()
        {
            // A file counts for the day either by the day in its name or by its write time:
            // cash.log was written at 15:00 that day, while the previous day's log, written at
            // noon before, stays out.
            var day = new DateTime(2024, 3, 5);
            Write(DocsInBoxLogs, "agent-2024-03-05.log");
            Write(IikoLogs, "cash.log", day.AddHours(15));
            Write(Path.Combine(DocsInBoxLogs, "ArchiveLog"), "agent-2024-03-05.zip");
            Write(IikoLogs, "front-2024-03-05.zip");
            Write(DocsInBoxLogs, "agent-2024-03-04.log", day.AddHours(-12));
            var service = Service();

            var result = await service.ExportLogsAsync(day, null, null, false);
            // Twenty days earlier nothing matches, so the result is NoLogsFound with a message
            // naming that day.
            var nothing = await service.ExportLogsAsync(day.AddDays(-20), null, null, false);

            Assert.Equal(DiagnosticsExportResultKind.Success, result.Kind);
            Assert.Equal(Path.Combine(_files.Profile, "Downloads", "ServiceApp_Logs_2024-03-05.zip"), result.ZipPath);
            // Loose log files are flattened with their folder name as a prefix, while archives in
            // subfolders keep a folder named after their root.
            Assert.Equal(["DocsInBox_ArchiveLog/agent-2024-03-05.zip", "Logs_agent-2024-03-05.log", "Logs_cash.log", "iiko_Logs/front-2024-03-05.zip"],
                Entries(result.ZipPath));
            Assert.Equal(DiagnosticsExportResultKind.NoLogsFound, nothing.Kind);
            Assert.Equal("Логи за 14.02.2024 не найдены.", nothing.Message);
        }

        [Fact]
        public async Task SameNamedLogsOfBothRootsAreBothPacked()
        {
            var day = new DateTime(2024, 4, 7);
            Write(DocsInBoxLogs, "service-2024-04-07.log");
            Write(IikoLogs, "service-2024-04-07.log");

            var result = await Service().ExportLogsAsync(day, null, null, false);

            // Two files with the same name keep apart because the second one's prefix takes in one
            // more parent folder, so both are packed.
            Assert.Equal(["CashServer_Logs_service-2024-04-07.log", "Logs_service-2024-04-07.log"], Entries(result.ZipPath));
        }

        /// <summary>
        /// The report asks the launched UTM module over the event bus and packs its answer with the
        /// system data, the plugin config, the metrics and today's logs; what could not be had is
        /// listed in the errors file.
        /// </summary>
        [Fact]
        public async Task FullReportCarriesTheUtmAnswerSystemDataAndTodaysLogs()
        {
            var bus = SharedContext.Bus;
            // Every diagnostic request gets a success answer with the module's id and the
            // request's ReqId, so the export's wait for that request ends.
            bus.SubscribeWithLast<ModuleDiagnosticEvent>((_, request) => bus.Publish(new ModuleDiagnosticResultEvent(
                UtmModuleIdentifiers.AssemblyId, request.ReqId, new DiagnosticResult { IsSuccess = true, Errors = [] })));
            // The plugin is marked as loaded and launched, which is what makes the report ask the
            // module.
            App.Plugins = [new PluginAssemblyData { PageName = "УТМ", Assembly = typeof(DiagnosticsExportTests).Assembly, IsLaunched = true, IsLoaded = true }];
            // The current time makes this log count as today's, and the report puts it under
            // logs/.
            Write(DocsInBoxLogs, "today-report.log", DateTime.Now);
            // The config lies under the front folder's Plugins subfolder and ends up under config/
            // in the zip.
            var config = Path.Combine(_front, "Plugins", "Get.Front.DxBxExciseStamps");
            Write(config, "Get.Front.DxBxExciseStamps.dll.config");

            var result = await Service().ExportFullDiagnosticsAsync(null, null, false);

            Assert.Equal(DiagnosticsExportResultKind.Success, result.Kind);
            var entries = Entries(result.ZipPath);
            Assert.Contains("utm_diagnostics.json", entries);
            Assert.Contains("config/Get.Front.DxBxExciseStamps.dll.config", entries);
            Assert.Contains("logs/Logs_today-report.log", entries);
            Assert.Contains("metrics.json", entries);
            Assert.Contains("disk.txt", entries);
            Assert.Contains("services.txt", entries);
            using var zip = ZipFile.OpenRead(result.ZipPath);
            using var utm = new StreamReader(zip.GetEntry("utm_diagnostics.json")!.Open());
            Assert.Contains("\"IsSuccess\": true", await utm.ReadToEndAsync());
            using var errors = new StreamReader(zip.GetEntry("Diag_log_errors.txt")!.Open());
            // The errors file lists what could not be gathered; here it names systeminfo.
            Assert.Contains("systeminfo", await errors.ReadToEndAsync());
        }

        [Fact]
        public async Task ReportIsNotStartedWithoutAGigabyteFreeInDownloads()
        {
            // 999 × 1024 × 1024 = 1,047,527,424 bytes, just under 1000 MB (1,048,576,000), so the
            // check refuses to start and the message names the 1000 MB limit.
            _files.FreeSpace = 999L * 1024 * 1024;

            var result = await Service().ExportFullDiagnosticsAsync(null, null, false);

            Assert.Equal(DiagnosticsExportResultKind.Failed, result.Kind);
            Assert.Contains("1000 МБ", result.Message);
            // Nothing may be written into Downloads when the check fails.
            Assert.False(Directory.Exists(Path.Combine(_files.Profile, "Downloads")) &&
                         Directory.EnumerateFiles(Path.Combine(_files.Profile, "Downloads")).Any());
        }
    }
}
