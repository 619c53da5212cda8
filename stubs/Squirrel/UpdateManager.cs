// Stand-in for Squirrel (not served): the update check only. The update location is a folder or a
// URL on this machine holding a RELEASES file (lines "SHA1 {app}-{version}-full.nupkg size"); the
// releases newer than the running program are the ones to apply. A location off this machine is
// refused, so nothing is fetched from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public string SHA1 { get; set; }
        public string Filename { get; set; }
        public long Filesize { get; set; }
        public Version Version { get; set; }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; } = new List<ReleaseEntry>();
    }

    public class UpdateManager : IDisposable
    {
        private readonly string releasesText;

        private UpdateManager(string releasesText)
        {
            this.releasesText = releasesText;
        }

        public static async Task<UpdateManager> GitHubUpdateManager(string repoUrl)
        {
            if (Directory.Exists(repoUrl))
            {
                return new UpdateManager(File.ReadAllText(Path.Combine(repoUrl, "RELEASES")));
            }
            var uri = new Uri(repoUrl);
            if (!uri.IsLoopback)
            {
                throw new InvalidOperationException($"Update location {repoUrl} is not on this machine; nothing is fetched from it.");
            }
            using (var client = new HttpClient())
            {
                return new UpdateManager(await client.GetStringAsync(new Uri(repoUrl.TrimEnd('/') + "/RELEASES")));
            }
        }

        public Task<UpdateInfo> CheckForUpdate()
        {
            Version current = Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0);
            var info = new UpdateInfo();
            foreach (string line in releasesText.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                string[] parts = line.Split(' ');
                Match version = Regex.Match(parts[1], @"-(\d+(\.\d+){1,3})-(full|delta)\.nupkg$");
                if (version.Success && Version.Parse(version.Groups[1].Value) > current)
                {
                    info.ReleasesToApply.Add(new ReleaseEntry { SHA1 = parts[0], Filename = parts[1], Filesize = long.Parse(parts[2]), Version = Version.Parse(version.Groups[1].Value) });
                }
            }
            return Task.FromResult(info);
        }

        public void Dispose()
        {
        }
    }
}
