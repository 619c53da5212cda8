using Newtonsoft.Json.Linq;
using ServiceApp.Infrastructure;
using ServiceApp.Models;
using ServiceApp.Services;
using ServiceApp.Services.SoftwareServices.Checkers;

namespace ServiceApp.Tests
{
    public class MetricsTests
    {
        /// <summary>
        /// One round of the 5-minute loop: the app's metrics with the controller service's state go
        /// by PUT to the metrics server, here on 127.0.0.1, signed with the application id; a round
        /// that fails waits for the next as a good one does.
        /// </summary>
        [Fact]
        public async Task MetricsArePutWithTheApplicationIdAndTheControllerState()
        {
            using var server = new RecordingServer();
            var logger = new TestLogger();
            App.ApplicationId = Guid.NewGuid();
            App.Plugins = [new PluginAssemblyData { PageName = "УТМ", IsLaunched = true }, new PluginAssemblyData { PageName = "Агент" }];
            var store = new ConfigStore();
            var repository = new AppMetricRepository(
                new Service.Sdk.Data.DatabaseManager(store.Database).GetRepository<AppMetrics>("serviceapp_metrics"), logger);
            repository.Save(new AppMetrics { CpuName = "Test CPU", TotalRam = 8, OsVersionInfo = "Test OS" });
            var collector = new ServiceControllerMetricsCollector(new ServiceSystemControllerChecker(), logger);
            var sender = new MetricsService(new HttpClient(new LoopbackHandler(server.BaseUri)), logger, collector);
            var manager = new ServiceAppMetricsManager(repository, logger, sender, collector);

            await manager.CollectAndSendMetricsAsync();
            await manager.CollectAndSendMetricsAsync();

            var requests = server.Requests.ToArray();
            Assert.Equal(2, requests.Length);
            var (method, path, authorization, body) = requests[1];
            Assert.Equal("PUT", method);
            Assert.Equal("/metrics/app_data", path);
            Assert.Equal("Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"{App.ApplicationId}:{App.ApplicationId}")), authorization);
            var json = JObject.Parse(body);
            Assert.Equal(App.ApplicationId, (Guid)json["computerId"]);
            Assert.Equal(["УТМ", "Агент"], json["installedModules"].Values<string>());
            Assert.Equal(1, (int)json["activeModulesCount"]);
            Assert.Equal("Test CPU", (string)json["cpuName"]);
            Assert.False((bool)json["saControllerServiceInstalled"]);
            Assert.Equal("NotInstalled", (string)json["saControllerServiceStatus"]);
            Assert.Empty((string)JObject.Parse(requests[0].Body)["lastSuccessfulMetricsSend"]);
            Assert.NotEmpty((string)json["lastSuccessfulMetricsSend"]);

            // With the server down, the loop's failed round is logged and waits like a good one.
            server.Dispose();
            manager.StartCollectingMetrics();
            await Task.Delay(1000);
            manager.Dispose();
            Assert.Single(logger.Messages, m => m.StartsWith("Ошибка при выполнении сбора и отправки метрик"));
        }
    }
}
