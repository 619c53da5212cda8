/*
 * Reads an application's settings from its appsettings.json and <ApplicationName>.dll.config into
 * one flat string dictionary, and later writes such a dictionary into the same two files inside
 * another folder. GetConfig turns each top-level JSON value into a string with GetTokenAsString.
 * WriteToConfig turns strings back into the type each key already has in the target JSON through
 * TryConvertValue, so values survive the round trip, e.g. true becomes "True" and back. Both
 * methods take file and folder names from applicationInfo.ApplicationName and report any failure
 * as an UpdaterException with FileManagementError.
 */
using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UpdateService.Exceptions;
using UpdateService.Models;
using UpdateService.Models.Enums;
using Formatting = Newtonsoft.Json.Formatting;

namespace UpdateService.UpdateManager.Helper;

public class ConfigManager(ApplicationInfo applicationInfo)
{
    public Dictionary<string, string> GetConfig()
    {
        try
        {
            Dictionary<string, string> config = new();
            // The JSON file is read before the .config file, so a key found in both ends up with
            // the .config value: the JSON loop adds keys and the XML loop assigns by indexer.
            List<string> configPath =
            [
                Path.Combine(applicationInfo.PathToApplicationFolder, "appsettings.json"),
                Path.Combine(applicationInfo.PathToApplicationFolder, applicationInfo.ApplicationName + ".dll.config")
            ];

            foreach (var filePath in configPath)
            {
                if (!File.Exists(filePath))
                    continue;

                string ext = Path.GetExtension(filePath).ToLower();
                var content = File.ReadAllText(filePath);

                switch (ext)
                {
                    case ".json":
                        var root = JObject.Parse(content);
                        // Only top-level properties are taken; a nested object or array becomes
                        // one compact JSON string.
                        foreach (JProperty prop in root.Properties()) config.Add(prop.Name, GetTokenAsString(prop.Value));

                        break;

                    case ".config":
                        XDocument doc = XDocument.Load(filePath);
                        // Every element named setting anywhere in the document is collected,
                        // whatever its parent section, if it has a name attribute and a value
                        // child; two settings with the same name make ToDictionary throw, which
                        // surfaces as the UpdaterException below.
                        Dictionary<string, string> settings = doc.Descendants()
                            .Where(x => x.Name.LocalName == "setting")
                            .Where(x => x.Attribute("name") != null && x.Element("value") != null)
                            .ToDictionary(
                                x => x.Attribute("name")!.Value,
                                x => x.Element("value")!.Value
                            );

                        foreach (KeyValuePair<string, string> kv in settings) config[kv.Key] = kv.Value;

                        break;
                }
            }

            return config;
        }
        catch (Exception e)
        {
            throw new UpdaterException($"Error while get config of {applicationInfo.ApplicationName}: {e}", ResponseStatus.FileManagementError, e);
        }
    }

    /// <summary>
    /// Merges config into the two files found under path/ApplicationName, skipping every key in
    /// ExceptConfigurationFields so those keep the values shipped in the new files; does nothing
    /// when that folder does not exist.
    /// </summary>
    internal void WriteToConfig(Dictionary<string, string> config, string path)
    {
        try
        {
            var pathToConfigFolder = Path.Combine(path, applicationInfo.ApplicationName);
            if (!Directory.Exists(pathToConfigFolder)) return;

            List<string> configPath =
            [
                Path.Combine(pathToConfigFolder, "appsettings.json"),
                Path.Combine(pathToConfigFolder, applicationInfo.ApplicationName + ".dll.config")
            ];

            foreach (var configFilePath in configPath)
            {
                if (!File.Exists(configFilePath)) continue;

                string ext = Path.GetExtension(configFilePath).ToLower();
                var content = File.ReadAllText(configFilePath);

                switch (ext)
                {
                    case ".json":
                        // Values come back as Newtonsoft's own types, e.g. whole numbers as long,
                        // booleans as bool and nested objects as JObject, and that runtime type is
                        // the target TryConvertValue converts to.
                        var jsonDict =
                            JsonConvert.DeserializeObject<Dictionary<string, object?>>(content) ?? new Dictionary<string, object?>();
                        foreach (KeyValuePair<string, string> kv in config)
                            if (jsonDict.ContainsKey(kv.Key) && !applicationInfo.ExceptConfigurationFields.Contains(kv.Key))
                            {
                                // An existing key keeps its JSON type: an old value 5 (a long)
                                // with the new string "7" falls through to Convert.ChangeType and
                                // is written as the number 7, while keys absent from the new file
                                // are added as plain strings.
                                var typedValue = jsonDict[kv.Key];
                                object? convertedValue = TryConvertValue(kv.Value, typedValue?.GetType());
                                jsonDict[kv.Key] = convertedValue;
                            }
                            else if (!applicationInfo.ExceptConfigurationFields.Contains(kv.Key))
                            {
                                jsonDict[kv.Key] = kv.Value;
                            }

                        var updatedJson = JsonConvert.SerializeObject(jsonDict, Formatting.Indented);
                        File.WriteAllText(configFilePath, updatedJson);
                        break;

                    case ".config":
                        XDocument xml = XDocument.Load(configFilePath);
                        var configuration = xml.Element("configuration");
                        // return rather than break ends the whole method; the .config path is last
                        // in the list, so no other file is skipped.
                        if (configuration == null) return;

                        // Unlike GetConfig, only settings under
                        // applicationSettings/<ApplicationName>.Properties.Settings are touched,
                        // and settings missing from the new file are never added.
                        var applicationSettings = configuration.Element("applicationSettings")
                            ?.Element(applicationInfo.ApplicationName + ".Properties.Settings")
                            ?.Elements("setting");

                        if (applicationSettings == null) return;

                        foreach (XElement? setting in applicationSettings)
                        {
                            var nameAttr = setting.Attribute("name")?.Value;
                            if (string.IsNullOrWhiteSpace(nameAttr)) continue;

                            // For a name not in config, FirstOrDefault yields a default pair with
                            // null key and value, which the next check skips.
                            KeyValuePair<string, string> kv = config.FirstOrDefault(x => x.Key.Equals(nameAttr));
                            if (string.IsNullOrWhiteSpace(kv.Key) && string.IsNullOrWhiteSpace(kv.Value)) continue;
                            if (applicationInfo.ExceptConfigurationFields.Contains(kv.Key)) continue;

                            XElement? valueEl = setting.Element("value");
                            if (valueEl != null)
                                valueEl.Value = kv.Value;
                            else
                                setting.Add(new XElement("value", kv.Value));
                        }

                        xml.Save(configFilePath);
                        break;
                }
            }
        }
        catch (Exception e)
        {
            throw new UpdaterException($"Error while write config: {e}", ResponseStatus.FileManagementError, e);
        }
    }

    /// <summary>
    /// Produces a string TryConvertValue can parse back: booleans become "True" or "False", floats
    /// use the invariant culture so 1.5 stays "1.5", dates use the round-trip "o" format and null
    /// becomes the text null.
    /// </summary>
    private string GetTokenAsString(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.String:
                return token.Value<string>()!;

            case JTokenType.Integer:
                return token.Value<int>().ToString();

            case JTokenType.Float:
                return token.Value<double>().ToString(CultureInfo.InvariantCulture);

            case JTokenType.Boolean:
                return token.Value<bool>().ToString();

            case JTokenType.Null:
                return "null";

            case JTokenType.Date:
                return token.Value<DateTime>().ToString("o");

            case JTokenType.Array:
            case JTokenType.Object:
                return token.ToString(Formatting.None);
            default:
                return token.ToString();
        }
    }

    /// <summary>
    /// Any parse failure, or a null target type, returns the original string unchanged, so the
    /// value is written as text instead of aborting the merge.
    /// </summary>
    private object? TryConvertValue(string stringValue, Type? targetType)
    {
        try
        {
            if (targetType == typeof(bool))
                return bool.Parse(stringValue);
            if (targetType == typeof(int))
                return int.Parse(stringValue);
            if (targetType == typeof(DateTime))
                return DateTime.Parse(stringValue);
            if (targetType == typeof(TimeSpan))
                return TimeSpan.Parse(stringValue);
            if (targetType == typeof(Uri))
                return new Uri(stringValue);
            if (targetType != null && typeof(JToken).IsAssignableFrom(targetType))
                return JToken.Parse(stringValue);

            return Convert.ChangeType(stringValue, targetType!, CultureInfo.InvariantCulture);
        }
        catch
        {
            return stringValue;
        }
    }
}
