/*
 * Tests of the software checks, run against real files in temporary folders. The files are a front
 * folder with plugin subfolders and browser extension manifests under local application data; a
 * stub CSP service and a loopback feed for a driver download are also used. Each test builds a
 * checker, or the SoftwareCenter that combines providers, over a fresh LiteDB config from
 * ConfigStore. It then asserts the result's status, actions, labels and extensions.
 */
using System.Net;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using ServiceApp.Services;
using ServiceApp.Services.SoftwareServices;
using ServiceApp.Services.SoftwareServices.Checkers;
using ServiceApp.Services.SoftwareServices.Providers;

namespace ServiceApp.Tests
{
    public class SoftwareCheckTests
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets its own empty folder to act as
        /// the front's install folder.
        /// </summary>
        private readonly string _front = Directory.CreateTempSubdirectory("serviceapp-front").FullName;

        /// <summary>
        /// Creates Plugins/&lt;folder&gt;/&lt;dll&gt; under the front folder, the layout these
        /// tests build plugins in.
        /// </summary>
        private void MarkingPlugin(string folder, string dll)
        {
            Directory.CreateDirectory(Path.Combine(_front, "Plugins", folder));
            File.WriteAllText(Path.Combine(_front, "Plugins", folder, dll), "plugin");
        }

        /// <summary>
        /// The check centre as the diagnostics page drives it: the folder the user chose is checked
        /// and saved, a marking plugin found there asks for removal, and removing it clears the warning.
        /// </summary>
        [Fact]
        public async Task FrontInTheChosenFolderWithAMarkingPluginToRemove()
        {
            // The front executable is present here; the second test leaves it out and gets
            // NotInstalled.
            File.WriteAllText(Path.Combine(_front, "iikoFront.Net.exe"), "front");
            // One marking plugin to be flagged, and one unrelated plugin that must survive the
            // removal below.
            MarkingPlugin("Resto.OnlineMarkingVerificationPlugin", "Resto.OnlineMarkingVerificationPlugin.dll");
            MarkingPlugin("Resto.Other", "Resto.Other.dll");
            var config = new ConfigStore().Repository;
            // The front checker and the marking provider share one marking checker instance, so
            // both report the same plugin.
            var markingChecker = new IikoMarkingPluginsChecker(config);
            var center = new SoftwareCenter([
                new IikoFrontProvider(new IikoFrontChecker(config, markingChecker)),
                new IikoMarkingPluginsProvider(markingChecker, config, new TestLogger())
            ]);
            // The chosen folder is set before the first check, as the diagnostics page does.
            center.SetCustomDirectory(SoftwareType.IikoFront, _front);

            var all = await center.CheckAllAsync();
            var front = all.Single(s => s.Type == SoftwareType.IikoFront);
            // The front's extension list may hold nulls; exactly one non-null entry, the marking
            // plugin, is expected.
            var plugin = front.SoftwareExtensions.Single(s => s != null);
            // The front's own status stays Success while its plugin warns; the warning shows only
            // in the status text and in the extension.
            Assert.Equal(SoftwareStatus.Success, front.Status);
            Assert.Equal(SoftwareStatus.Warning, all.Single(s => s.Type == SoftwareType.MarkingVerificationPlugin).Status);
            Assert.Equal(SoftwareStatus.Warning, plugin.Status);
            Assert.True(plugin.CanDelete);
            Assert.Equal("Требует внимания", front.StatusText);

            // Removal goes through the center by the plugin's software type, and a fresh
            // CheckAllAsync re-reads the folder afterwards.
            var removal = await center.UninstallAsync(plugin.Type);
            front = (await center.CheckAllAsync()).Single(s => s.Type == SoftwareType.IikoFront);

            Assert.True(removal.IsSuccess);
            // Only the marking plugin's folder is deleted; the unrelated plugin folder stays.
            Assert.False(Directory.Exists(Path.Combine(_front, "Plugins", "Resto.OnlineMarkingVerificationPlugin")));
            Assert.True(Directory.Exists(Path.Combine(_front, "Plugins", "Resto.Other")));
            Assert.Equal(SoftwareStatus.Success, front.SoftwareExtensions.Single(s => s != null).Status);
        }

        [Fact]
        public async Task FolderWithoutTheFrontAsksForTheFolder()
        {
            // The plugin folder holds only a text file and no dll, and the folder has no front
            // executable.
            MarkingPlugin("AlcoholMarkingPlugin", "readme.txt");
            var config = new ConfigStore().Repository;
            var checker = new IikoFrontChecker(config, new IikoMarkingPluginsChecker(config));

            // The checker is called directly with the folder, without SoftwareCenter.
            var front = await checker.Check(_front);

            Assert.Equal(SoftwareStatus.NotInstalled, front.Status);
            // Entry 0 asks the user to pick a folder because no front was found there; entry 1 is
            // Success with only a readme in the plugin folder.
            Assert.True(front.SoftwareExtensions[0].RequiresDirectorySelection);
            Assert.Equal(SoftwareStatus.Success, front.SoftwareExtensions[1].Status);
            // A folder without the front is not stored as the front path.
            Assert.True(string.IsNullOrEmpty(config.Load().SoftwareConfig.IikoFrontPath));
        }

        [Fact]
        public async Task BrowserPluginCountsOnlyBrowsersWithAReadableManifestOfTheExtension()
        {
            // Local application data follows the variables set by TestEnvironment, so these
            // folders land in the temporary home.
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            void Extension(string userData, string id, string manifest)
            {
                var folder = Path.Combine(local, userData, "Default", "Extensions", id, "1.2.8_0");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "manifest.json"), manifest);
            }
            // The same extension id appears under three browsers. The first has a matching
            // manifest name, the second has JSON cut off mid-object that cannot be parsed, and the
            // third has another name. Only the first is counted.
            Extension("Google\\Chrome\\User Data", "iifchhfnnmpdbibifmljnfjhpififfog", "{\"name\":\"Extension for CAdES Browser Plug-in\"}");
            Extension("Microsoft\\Edge\\User Data", "iifchhfnnmpdbibifmljnfjhpififfog", "{\"name\":");
            Extension("Yandex\\YandexBrowser\\User Data", "iifchhfnnmpdbibifmljnfjhpififfog", "{\"name\":\"Another extension\"}");

            var plugin = await new CryptoProBrowserPluginChecker().Check();

            Assert.Equal(SoftwareStatus.Success, plugin.Status);
            Assert.Equal(["Chrome"], plugin.Labels);
            Assert.Equal(["Chrome"], plugin.BrowserStatuses.Where(b => b.IsInstalled).Select(b => b.BrowserName));
            // Four statuses are listed although only three browser folders were written.
            Assert.Equal(4, plugin.BrowserStatuses.Count);
        }

        /// <summary>
        /// Stub CSP service that answers only IsInstalled, GetVersion and TargetVersion; every
        /// other call throws NotSupportedException. TargetVersion 5.0 is the threshold the theory's
        /// versions are measured against.
        /// </summary>
        sealed class CryptoPro(bool installed, string version) : ICryptoProService
        {
            public event Action<string> UpdateStageChanged;
            public Version TargetVersion => new(5, 0);
            public Task<bool> IsInstalled() => Task.FromResult(installed);
            public Task<string> GetVersion() => Task.FromResult(version);
            public Task<bool> Install() => throw new NotSupportedException();
            public Task<bool> Delete() => throw new NotSupportedException();
            public Task<string> GetSerialNumber() => throw new NotSupportedException();
            public Task<CryptoProUpdateResult> CheckForUpdates() => throw new NotSupportedException();
        }

        /// <summary>
        /// Not installed offers Install only. 4.0.9944 is below 5.0, so it warns and offers Delete
        /// and Update. 5.0.12000 is not below 5.0, so it succeeds with Delete only.
        /// </summary>
        [Theory]
        [InlineData(false, "", SoftwareStatus.NotInstalled, SoftwareAction.Install)]
        [InlineData(true, "4.0.9944", SoftwareStatus.Warning, SoftwareAction.Delete | SoftwareAction.Update)]
        [InlineData(true, "5.0.12000", SoftwareStatus.Success, SoftwareAction.Delete)]
        public async Task CspBelowTheTargetVersionIsOfferedAnUpdate(bool installed, string version, SoftwareStatus status, SoftwareAction actions)
        {
            var csp = await new CryptoProCspChecker(new CryptoPro(installed, version)).Check();

            Assert.Equal(status, csp.Status);
            Assert.Equal(actions, csp.AvailableActions);
        }

        [Fact]
        public async Task DriverInstallerThatCannotBeDownloadedIsNotStarted()
        {
            using var tools = new UpdateService.Tests.PluginFeed();
            var logger = new TestLogger();

            // LoopbackClientFactory sends every request to the feed's base URL while keeping the
            // path.
            var installed = await new RutokenService(new LoopbackClientFactory(new Uri(tools.BaseUrl)), logger).InstallAsync();

            Assert.False(installed);
            // The installer download is the only request made.
            Assert.Equal(["updates/tools/rutoken/rtDrivers.exe"], tools.Requests);
            // The error log line names the failed driver install and carries the numeric 404
            // status.
            Assert.Contains(logger.Messages, m => m.StartsWith("Не удалось установить драйверы Rutoken") && m.Contains(((int)HttpStatusCode.NotFound).ToString()));
        }
    }
}
