/*
 * Runs the Updater against a local PluginFeed and a temporary plugin folder. Each test builds a
 * release zip, publishes the repository index, the release list and the zip through Publish, and
 * may first put an older install into the folder. It then checks the folder's files. The assembly
 * Guid attribute gives this test assembly the id that the feed lists. All tests share one
 * temporary AppData folder, and each test gets its own feed and plugin folder, which are removed
 * in Dispose.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using UpdateService.Exceptions;
using UpdateService.Models;
using UpdateService.Models.Enums;
using UpdateService.UpdateManager;
using Xunit;

[assembly: System.Runtime.InteropServices.Guid("3b1d7a52-6c2e-4f0b-9a7d-1e5c2f4b8a90")]

namespace UpdateService.Tests
{
    public class UpdaterTests : IDisposable
    {
        const string AssemblyId = "3b1d7a52-6c2e-4f0b-9a7d-1e5c2f4b8a90";
        const string Name = "Demo.Plugin";

        /// <summary>
        /// Static field initializers run before the static constructor body, so this folder already
        /// exists when it is put into the environment.
        /// </summary>
        static readonly string AppData = Directory.CreateTempSubdirectory("appdata").FullName;

        static UpdaterTests()
        {
            // ApplicationData on this machine follows XDG_CONFIG_HOME: the updater keeps its
            // downloads, old versions and log there.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh feed and an empty
        /// plugin folder.
        /// </summary>
        private readonly PluginFeed feed = new PluginFeed();
        private readonly string pluginFolder = Directory.CreateTempSubdirectory("plugin").FullName;

        public void Dispose()
        {
            feed.Dispose();
            Directory.Delete(pluginFolder, true);
        }

        static byte[] Zip(Dictionary<string, string> files)
        {
            var stream = new MemoryStream();
            // leaveOpen true keeps the stream usable after the archive is disposed. Disposing the
            // archive writes the zip's central directory, so ToArray has to come after this block.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var file in files)
                {
                    // Every entry sits under a folder named after the plugin, for example
                    // Demo.Plugin/appsettings.json.
                    using var writer = new StreamWriter(zip.CreateEntry($"{Name}/{file.Key}").Open());
                    writer.Write(file.Value);
                }
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Builds an application config with a single applicationSettings value, Mode, so a test
        /// can tell whose value survived an update.
        /// </summary>
        static string Settings(string mode) =>
            $"<configuration><applicationSettings><{Name}.Properties.Settings><setting name=\"Mode\" serializeAs=\"String\"><value>{mode}</value></setting>" +
            $"</{Name}.Properties.Settings></applicationSettings></configuration>";

        /// <summary>
        /// Publishes version 2.0.0 of the plugin under the licences basic (1) and pro (2); only
        /// the pro releases exist, with the zip's hash or another.
        /// </summary>
        void Publish(byte[] zip, string sha256)
        {
            feed.Files["repository.json"] = Encoding.UTF8.GetBytes(
                $"{{\"plugins\":[{{\"assemblyId\":\"{AssemblyId}\",\"name\":\"{Name}\",\"licenses\":[{{\"id\":\"1\",\"path\":\"basic\"}},{{\"id\":\"2\",\"path\":\"pro\"}}]}}]}}");
            // Only the pro path gets a release list, so a request for the basic list would get 404
            // from the feed.
            feed.Files[$"{Name}/pro/releases.json"] = Encoding.UTF8.GetBytes(
                $"{{\"versions\":[{{\"version\":\"2.0.0\",\"file\":\"{Name}-2.0.0.zip\",\"sha256\":\"{sha256}\",\"minimalSupportedVersion\":\"1.0.0\"}}]}}");
            feed.Files[$"{Name}/pro/{Name}-2.0.0.zip"] = zip;
        }

        /// <summary>
        /// The release's settings differ from the old install's: Url and Timeout carry new
        /// defaults, and NewKey exists only here.
        /// </summary>
        static byte[] NewRelease() => Zip(new Dictionary<string, string>
        {
            [Name + ".dll"] = "new build",
            ["appsettings.json"] = "{\"Url\":\"http://127.0.0.1/default\",\"Timeout\":5,\"NewKey\":\"x\"}",
            [Name + ".dll.config"] = Settings("default"),
        });

        /// <summary>
        /// Version 1.0.0.0 of the plugin: this test assembly under the plugin's name, carrying
        /// the plugin's assembly id, with its settings and the manifest naming licence 2.
        /// </summary>
        void InstallOldVersion()
        {
            File.Copy(typeof(UpdaterTests).Assembly.Location, Path.Combine(pluginFolder, Name + ".dll"));
            File.WriteAllText(Path.Combine(pluginFolder, "appsettings.json"), "{\"Url\":\"http://127.0.0.1/custom\",\"Timeout\":30}");
            File.WriteAllText(Path.Combine(pluginFolder, Name + ".dll.config"), Settings("custom"));
            File.WriteAllText(Path.Combine(pluginFolder, "Manifest.xml"), "<Manifest><LicenseModuleId>2</LicenseModuleId></Manifest>");
        }

        [Fact]
        public async Task PluginIsInstalledIntoAnEmptyFolder()
        {
            byte[] zip = NewRelease();
            // Lower-case hex of the zip's real SHA-256. The second test passes the upper-case form
            // that Convert.ToHexString returns.
            Publish(zip, Convert.ToHexString(SHA256.HashData(zip)).ToLower());
            // The licence path pro is given directly and the folder is empty, so no manifest is
            // involved.
            var info = new ApplicationInfo(pluginFolder, feed.BaseUrl, Name, "pro", AssemblyId, new Version(1, 5));

            Response<Assembling> response = await new Updater().InstallCurrentVersion(info, new Version(2, 0, 0));

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal("new build", File.ReadAllText(Path.Combine(pluginFolder, Name + ".dll")));
            // Timeout 5 comes from the release itself, because there were no old settings to keep.
            Assert.Equal(5, (int)JObject.Parse(File.ReadAllText(Path.Combine(pluginFolder, "appsettings.json")))["Timeout"]);
        }

        [Fact]
        public async Task UpdateTakesTheManifestLicenceKeepsTheSettingsAndMovesTheOldFilesAside()
        {
            InstallOldVersion();
            byte[] zip = NewRelease();
            Publish(zip, Convert.ToHexString(SHA256.HashData(zip)));
            // No licence path is given here. The manifest's LicenseModuleId 2 matches the licence
            // with id 2 in repository.json, whose path is pro, and the request check below shows
            // that this list was fetched.
            var info = new ApplicationInfo(pluginFolder, feed.BaseUrl, Name, new Version(1, 5));

            Response<Assembling> response = await new Updater().CheckForUpdates(info);

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Contains($"{Name}/pro/releases.json", feed.Requests);
            Assert.Equal("new build", File.ReadAllText(Path.Combine(pluginFolder, Name + ".dll")));
            JObject settings = JObject.Parse(File.ReadAllText(Path.Combine(pluginFolder, "appsettings.json")));
            // Url and Timeout keep the old install's values, while NewKey, present only in the
            // release, is added.
            Assert.Equal("http://127.0.0.1/custom", (string)settings["Url"]);
            Assert.Equal(30, (int)settings["Timeout"]);
            Assert.Equal("x", (string)settings["NewKey"]);
            Assert.Equal("custom", XDocument.Load(Path.Combine(pluginFolder, Name + ".dll.config")).Descendants("value").Single().Value);
            string old = Path.Combine(AppData, "PrivoRio", "OldVersionLibs", Name, $"{Name}-1.0.0.0");
            Assert.True(File.Exists(Path.Combine(old, "Manifest.xml")));
            Assert.Equal("{\"Url\":\"http://127.0.0.1/custom\",\"Timeout\":30}", File.ReadAllText(Path.Combine(old, "appsettings.json")));
        }

        [Fact]
        public async Task DownloadWithAnotherHashIsRefusedAndTheOldFilesAreBack()
        {
            InstallOldVersion();
            // Sixty-four zeros never equal the zip's real hash, so the download has to be refused.
            Publish(NewRelease(), new string('0', 64));
            var info = new ApplicationInfo(pluginFolder, feed.BaseUrl, Name, new Version(1, 5));

            var error = await Assert.ThrowsAsync<UpdaterException>(() => new Updater().CheckForUpdates(info));

            // ToString includes inner exceptions and their messages, so the expected text may come
            // from any of them.
            Assert.Contains("File hash mismatch", error.ToString());
            Assert.Equal("{\"Url\":\"http://127.0.0.1/custom\",\"Timeout\":30}", File.ReadAllText(Path.Combine(pluginFolder, "appsettings.json")));
            // The old dll is a copy of this test assembly, so its bytes differ from the text "new
            // build".
            Assert.NotEqual("new build", File.ReadAllText(Path.Combine(pluginFolder, Name + ".dll")));
        }
    }
}
