/*
 * Tests PluginBackupManager in a temporary install root whose content folder is current.
 * BackupPlugins snapshots Plugins into .serviceapp-plugin-backup for a from-to version pair.
 * RestorePlugins brings it back only when started as the target version, and then removes the
 * snapshot. A legacy folder is adopted once for a version marked beforehand. A snapshot without
 * its marker makes RestorePlugins throw, and StartupRestoreDiagnostics reports that to a log
 * callback and a report file.
 */
using ServiceApp.Infrastructure;

namespace ServiceApp.Tests
{
    public class PluginBackupTests
    {
        private readonly string _root = Directory.CreateTempSubdirectory("serviceapp-install").FullName;
        private string Content => Path.Combine(_root, "current");
        private string Legacy => Path.Combine(_root, "legacy-backup");
        private string Backup => Path.Combine(_root, ".serviceapp-plugin-backup");

        private void Plugin(string folder, string name, string text)
        {
            Directory.CreateDirectory(Path.Combine(folder, name));
            File.WriteAllText(Path.Combine(folder, name, name + ".dll"), text);
        }

        /// <summary>
        /// The update replaces the content folder; the next start of the new version brings the
        /// plugins back, and the snapshot is used up.
        /// </summary>
        [Fact]
        public void PluginsSavedBeforeAnUpdateAreBackAfterIt()
        {
            Plugin(Path.Combine(Content, "Plugins"), "Utm", "utm 1");

            // The snapshot is taken for the update from 1.0.0 to 1.1.0. Deleting and recreating
            // the content folder stands for the update replacing it.
            PluginBackupManager.BackupPlugins(Content, "1.0.0", "1.1.0");
            Directory.Delete(Content, true);
            Directory.CreateDirectory(Content);
            // At 1.0.5, not the snapshot's target, nothing is restored, and the snapshot is still
            // there for the 1.1.0 start.
            PluginBackupManager.RestorePlugins(Content, "1.0.5", Legacy);
            Assert.False(Directory.Exists(Path.Combine(Content, "Plugins")));

            PluginBackupManager.RestorePlugins(Content, "1.1.0", Legacy);

            Assert.Equal("utm 1", File.ReadAllText(Path.Combine(Content, "Plugins", "Utm", "Utm.dll")));
            Assert.False(Directory.Exists(Backup));
            // No folder with the snapshot name as prefix is left behind either.
            Assert.Empty(Directory.GetDirectories(_root, ".serviceapp-plugin-backup*"));
        }

        [Fact]
        public void BackupOfAnUnrelatedUpdateIsRefused()
        {
            Plugin(Path.Combine(Content, "Plugins"), "Utm", "utm 1");
            PluginBackupManager.BackupPlugins(Content, "1.0.0", "1.1.0");

            // Equal from and to versions give an ArgumentException. A second snapshot for a
            // different update while one exists gives an IOException.
            Assert.Throws<ArgumentException>(() => PluginBackupManager.BackupPlugins(Content, "2.0.0", "2.0.0"));
            Assert.Throws<IOException>(() => PluginBackupManager.BackupPlugins(Content, "3.0.0", "3.1.0"));
        }

        [Fact]
        public void PluginsOfAnOldInstallerAreAdoptedOnceForTheMarkedVersion()
        {
            Directory.CreateDirectory(Content);
            Plugin(Legacy, "Agent", "agent");
            // The mark names version 2.0.0; the test at 618 shows the root's
            // .serviceapp-legacy-restore.json is gone after the restore.
            PluginBackupManager.MarkLegacyRestoreCandidate(Content, "2.0.0");

            PluginBackupManager.RestorePlugins(Content, "2.0.0", Legacy);

            Assert.Equal("agent", File.ReadAllText(Path.Combine(Content, "Plugins", "Agent", "Agent.dll")));
            Assert.False(Directory.Exists(Legacy));
            Assert.False(File.Exists(Path.Combine(_root, ".serviceapp-legacy-restore.json")));
        }

        /// <summary>
        /// A snapshot without its marker cannot be trusted: the start stops, and the report reaches
        /// the log and the log folder.
        /// </summary>
        [Fact]
        public void BrokenSnapshotStopsTheStartWithAReport()
        {
            Directory.CreateDirectory(Content);
            // Plugins are written straight into the snapshot folder without BackupPlugins, so it
            // has no transaction marker.
            Plugin(Path.Combine(Backup, "Plugins"), "Utm", "utm 1");
            var logged = new List<string>();

            var error = Assert.Throws<IOException>(() => PluginBackupManager.RestorePlugins(Content, "1.1.0", Legacy));
            StartupRestoreDiagnostics.Report(error, (message, _) => logged.Add(message));

            Assert.Contains("transaction marker", error.Message);
            Assert.Contains("IOException", Assert.Single(logged));
            // The report file is a StartupRestore-*.log in a Logs folder under
            // TestEnvironment.AppData.
            var report = Directory.GetFiles(Path.Combine(TestEnvironment.AppData, "PrivoRio", "Logs"), "StartupRestore-*.log");
            Assert.Contains("transaction marker", File.ReadAllText(Assert.Single(report)));
        }
    }
}
