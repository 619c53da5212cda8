/*
 * Backs the app's platform calls with one local data folder. The constructor creates the folder
 * and loads the preferences from a JSON file in it, once. After that, reads use only the in-memory
 * dictionary, while every save updates it and rewrites the whole file. Database and download paths
 * are built under the folder. UI work is handed to Device, so the Forms platform services must be
 * set up before those calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ServiceApp.Core.Common;
using SharedUtils;
using Xamarin.Forms;

namespace ServiceApp.Example
{
    /// <summary>
    /// The platform part of the Service Tool on this machine, in place of the Android platform
    /// service: the databases and downloads live in a data folder, the preferences in a file
    /// there, and UI work runs on the Forms platform's main thread.
    /// </summary>
    public class ConsolePlatformService : PlatformServiceBase
    {
        private readonly string _dataFolder;
        private readonly string _preferencesFile;
        private readonly Dictionary<string, object> _preferences;

        public ConsolePlatformService(string dataFolder)
        {
            // An absolute path is needed because GetGifDirectory turns the folder into a file URI,
            // and a relative path cannot form an absolute Uri.
            _dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(_dataFolder);
            _preferencesFile = Path.Combine(_dataFolder, Constants.LOCAL_DB + ".preferences.json");
            // Newtonsoft reads untyped JSON values back as long, bool or string rather than the
            // saved types, which is why the getters go through Convert.
            _preferences = File.Exists(_preferencesFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(_preferencesFile))
                : new Dictionary<string, object>();
        }

        public override string VersionCode() => Assembly.GetEntryAssembly()?.GetName().Version?.Build.ToString() ?? "1";
        public override string VersionName() => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";
        public override int GetThreadId() => Environment.CurrentManagedThreadId;
        public override string GetGifDirectory() => new Uri(_dataFolder + Path.DirectorySeparatorChar).AbsoluteUri;
        public override string GetDBLocalPath(string filename) => Path.Combine(_dataFolder, filename);
        public override string GetApplicationDBPath() => GetDBLocalPath(Constants.APP_DB);
        public override string GetImagePath(string imageName) => string.Empty;

        public override string GetLocalDownloadPath(string model, string filename, string filetype)
        {
            string folder = Path.Combine(_dataFolder, Constants.Downloads, filetype);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, filename);
            // Clears any earlier download at this path so the caller starts from no file;
            // File.Delete does not throw when the file is absent.
            File.Delete(path);
            return path;
        }

        public override void DeleteLocalFiles()
        {
            string downloads = Path.Combine(_dataFolder, Constants.Downloads);
            if (Directory.Exists(downloads))
            {
                // Recursive delete, then recreate, so the downloads folder exists and is empty
                // afterwards whether or not it was there before.
                Directory.Delete(downloads, true);
            }
            Directory.CreateDirectory(downloads);
        }

        public override void InvokeOnMainThread(Action method) => Device.BeginInvokeOnMainThread(method);
        public override Task InvokeOnMainThread(Func<Task> method) => Device.InvokeOnMainThreadAsync(method);

        public override void SaveStringPreference(string key, string value) => SavePreference(key, value);
        public override void SaveIntPreference(string key, int value) => SavePreference(key, value);
        public override void SaveBoolPreference(string key, bool value) => SavePreference(key, value);
        /// <summary>
        /// A missing key gives "", 0 or false from these getters.
        /// </summary>
        public override string GetStringPreference(string key) => _preferences.TryGetValue(key, out object v) ? Convert.ToString(v) : "";
        public override int GetIntPreference(string key) => _preferences.TryGetValue(key, out object v) ? Convert.ToInt32(v) : 0;
        public override bool GetBoolPreference(string key) => _preferences.TryGetValue(key, out object v) && Convert.ToBoolean(v);

        private void SavePreference(string key, object value)
        {
            // The lock keeps concurrent saves from interleaving their dictionary changes and file
            // writes.
            lock (_preferences)
            {
                _preferences[key] = value;
                File.WriteAllText(_preferencesFile, JsonConvert.SerializeObject(_preferences));
            }
        }

        public override void Restart()
        {
        }

        /// <summary>
        /// US formatting (month/day/year, 12-hour time) whatever the machine's culture.
        /// </summary>
        public override string GetGlobalDate() => string.Format(new CultureInfo("en-US"), "{0}", DateTime.Now);
        public override int GetSettingsFileTimeout() => 20000;
    }
}
