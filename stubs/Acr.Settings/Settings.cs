// Stand-in for Acr.Settings (no build for this platform here): the app's key/value settings, kept
// as JSON in settings.json in the app's folder of the user's local data folder, written on every
// change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Acr.Settings
{
    public interface ISettings
    {
        bool Contains(string key);
        T Get<T>(string key, T defaultValue = default);
        void Set<T>(string key, T value);
        bool Remove(string key);
    }

    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> Settings = new Lazy<ISettings>(() => new FileSettings(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            (Assembly.GetEntryAssembly() ?? typeof(CrossSettings).Assembly).GetName().Name, "settings.json")));

        public static ISettings Current => Settings.Value;
    }

    public class FileSettings : ISettings
    {
        private readonly string path;
        private readonly Dictionary<string, JToken> values;

        public FileSettings(string path)
        {
            this.path = path;
            values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, JToken>>(File.ReadAllText(path))
                : new Dictionary<string, JToken>();
        }

        public bool Contains(string key)
        {
            lock (values)
            {
                return values.ContainsKey(key);
            }
        }

        public T Get<T>(string key, T defaultValue = default)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var value) ? value.ToObject<T>() : defaultValue;
            }
        }

        public void Set<T>(string key, T value)
        {
            lock (values)
            {
                values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save();
            }
        }

        public bool Remove(string key)
        {
            lock (values)
            {
                var removed = values.Remove(key);
                Save();
                return removed;
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
