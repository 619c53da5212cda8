/*
 * Serves a plugin catalogue from PluginFeed's in-memory files. Publish builds a one-entry zip and
 * adds the module to repository.json. It writes releases.json with the version, the file name and
 * the SHA-256 hex of the zip bytes. The tests install through DynamicModuleProvider,
 * PluginService.UpdatePlugins and UtmModuleSilentInstaller, and read back the dll text under
 * Plugins in the base directory. Dispose stops the feed and deletes the folder of each published
 * name.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using LiteDB;
using Service.Sdk.Models.Events;
using ServiceApp.Infrastructure;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using ServiceApp.Services;
using ServiceApp.Services.SoftwareServices.Providers;
using UpdateService.Tests;

namespace ServiceApp.Tests
{
    /// <summary>
    /// The module catalogue on a plugin CDN on 127.0.0.1: repository.json, then per module
    /// {name}/default/releases.json and the zip with its SHA-256. Modules install under Plugins
    /// beside the executable, as in the app.
    /// </summary>
    public class PluginCatalogueTests : IDisposable
    {
        private readonly PluginFeed _feed = new();
        private readonly TestLogger _logger = new();
        /// <summary>
        /// Names to delete in Dispose, one per Publish call.
        /// </summary>
        private readonly List<string> _installed = new();
        /// <summary>
        /// JSON entries of every published module, so repository.json lists all of them and not
        /// just the last.
        /// </summary>
        private readonly List<string> _plugins = new();

        public void Dispose()
        {
            _feed.Dispose();
            foreach (var name in _installed)
            {
                // Installs go under the test's own base directory, so leftovers would reach later
                // tests.
                var folder = Path.Combine(AppContext.BaseDirectory, "Plugins", name);
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        private void Publish(string id, string name, string version)
        {
            var stream = new MemoryStream();
            // leaveOpen keeps the MemoryStream usable after the archive is disposed. The archive
            // is complete only once disposed, so ToArray follows the using.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            using (var writer = new StreamWriter(zip.CreateEntry($"{name}/{name}.dll").Open()))
                writer.Write("build " + version);
            var bytes = stream.ToArray();
            // The license path default becomes the middle part of {name}/default/releases.json and
            // of the zip's path.
            _plugins.Add($"{{\"assemblyId\":\"{id}\",\"name\":\"{name}\",\"displayName\":\"{name} module\",\"licenses\":[{{\"id\":\"1\",\"path\":\"default\"}}]}}");
            _feed.Files["repository.json"] = Encoding.UTF8.GetBytes($"{{\"plugins\":[{string.Join(",", _plugins)}]}}");
            _feed.Files[$"{name}/default/releases.json"] = Encoding.UTF8.GetBytes(
                $"{{\"versions\":[{{\"version\":\"{version}\",\"file\":\"{name}-{version}.zip\",\"sha256\":\"{Convert.ToHexString(SHA256.HashData(bytes))}\",\"minimalSupportedVersion\":\"0.0.0\"}}]}}");
            _feed.Files[$"{name}/default/{name}-{version}.zip"] = bytes;
            _installed.Add(name);
        }

        private string Installed(string name) =>
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Plugins", name, name + ".dll"));

        /// <summary>
        /// Each call makes a fresh config store whose PluginBaseUrl points at the feed.
        /// </summary>
        private PluginService PluginService() =>
            new(new ConfigStore(c => c.PluginBaseUrl = _feed.BaseUrl).Repository, _logger, new SentryService(_logger));

        /// <summary>
        /// The reloaded module carries the catalogue's id (this assembly's), so the menu is told it
        /// was installed; it runs after the next start.
        /// </summary>
        [Fact]
        public async Task CatalogueModuleIsInstalledAndReportedInstalled()
        {
            Publish(UtmModuleIdentifiers.AssemblyId, "Catalogue.Module", "1.2.0");
            var statuses = new List<ModuleStatusChangedEvent>();
            SharedContext.Bus.SubscribeWithLast<ModuleStatusChangedEvent>((_, e) => statuses.Add(e));
            App.Plugins = [];
            var loaded = new PluginAssemblyData { PageName = "Catalogue.Module", Assembly = typeof(PluginCatalogueTests).Assembly };
            // The third argument supplies the loaded plugins. App.Plugins starts empty and after
            // the install holds just this object, as 724 checks.
            var provider = new DynamicModuleProvider(PluginService(), _logger, () => [loaded]);

            var module = Assert.Single(await provider.GetModulesAsync());
            Assert.Equal(SoftwareStatus.NotInstalled, module.Status);
            Assert.Equal("Catalogue.Module module", module.Name);
            Assert.True(module.CanInstall);

            var response = await provider.InstallOrUpdateAsync(module);

            Assert.True(response.IsSuccess);
            Assert.Equal("build 1.2.0", Installed("Catalogue.Module"));
            Assert.Same(loaded, Assert.Single(App.Plugins));
            // After the install, the status reads Warning.
            Assert.Equal(SoftwareStatus.Warning, Assert.Single(await provider.GetModulesAsync()).Status);
            Assert.Contains(statuses, e => e.AssemblyId == UtmModuleIdentifiers.AssemblyId && e.Message == "Installed");
        }

        [Fact]
        public async Task UnknownModuleIsNotInstalled()
        {
            Publish(Guid.NewGuid().ToString(), "Catalogue.Other", "1.0.0");
            // The loader throws if it is called, so the refusal has to come before any module is
            // loaded.
            var provider = new DynamicModuleProvider(PluginService(), _logger, () => throw new InvalidOperationException());

            // The AssemblyId matches no catalogue entry, so the response fails with the not-found
            // message.
            var response = await provider.InstallOrUpdateAsync(new Software { PluginData = new PluginData { AssemblyId = Guid.NewGuid().ToString() } });

            Assert.False(response.IsSuccess);
            Assert.Equal("Модуль не найден в репозитории.", response.Message);
        }

        /// <summary>
        /// The periodic update checks every loaded module; a newer release is installed and asks for
        /// the restart.
        /// </summary>
        [Fact]
        public async Task PeriodicUpdateInstallsTheNewerReleaseOfALoadedModule()
        {
            var assembly = typeof(PluginCatalogueTests).Assembly;
            var name = assembly.GetName().Name;
            // Publishes the test assembly under its own name at 9.0.0, which the update takes as
            // newer than the loaded one.
            Publish(UtmModuleIdentifiers.AssemblyId, name, "9.0.0");
            App.Plugins = [new PluginAssemblyData { PageName = "УТМ", Assembly = assembly, IsLaunched = true }];
            var service = PluginService();

            // UpdatePlugins takes a Sentry transaction, begun here on a separate SentryService.
            using var transaction = new SentryService(_logger).BeginTransaction("UpdatePlugins", "Update");
            var (updated, message) = await service.UpdatePlugins(transaction);

            Assert.True(updated);
            Assert.Equal("Все модули успешно обновлены", message);
            Assert.Equal("build 9.0.0", Installed(name));
        }

        /// <summary>
        /// The --installutm start: the UTM module comes from the repository named in the stored config.
        /// </summary>
        [Fact]
        public void UtmModuleIsInstalledSilentlyFromTheStoredRepository()
        {
            Publish(Guid.NewGuid().ToString(), "Catalogue.Other", "1.0.0");
            Publish(UtmModuleIdentifiers.AssemblyId, "Utm.Module", "2.0.6");
            // The config goes into the app's own database file in shared mode; the installer takes
            // PluginBaseUrl from there.
            using (var database = new LiteDatabase($"Filename={DatabaseHelper.GetDbPath()};Connection=shared"))
                database.GetCollection<AppConfig>("serviceapp_config").Upsert(new AppConfig { PluginBaseUrl = _feed.BaseUrl });

            Assert.True(UtmModuleSilentInstaller.TryInstallOrUpdateUtmModule(_logger));

            Assert.Equal("build 2.0.6", Installed("Utm.Module"));
            // Only the entry with the UTM assembly id is installed; the other catalogue module
            // gets no folder.
            Assert.False(Directory.Exists(Path.Combine(AppContext.BaseDirectory, "Plugins", "Catalogue.Other")));
        }
    }
}
