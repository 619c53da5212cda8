using System.Collections.ObjectModel;
using Newtonsoft.Json.Linq;

namespace ServiceApp.Models;

/// <summary>
/// Модель плагина
/// </summary>
public class PluginData
{
    /// <summary>
    /// Идентификатор плагина
    /// </summary>
    public string AssemblyId { get; set; }

    /// <summary>
    /// Имя плагина
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Версия плагина
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// Дата обновления плагина
    /// </summary>
    public string UpdateDateTime { get; set; }

    /// <summary>
    /// Настройки плагина
    /// </summary>
    public ObservableCollection<JsonEntry> Settings { get; set; } = new();

    /// <summary>
    /// Путь к логу плагина
    /// </summary>
    public string LogDirectoryPath { get; set; }

    /// <summary>
    /// Загружает настройки плагина из JSON строки
    /// </summary>
    /// <param name="json">JSON настройки</param>
    public void LoadSettingsFromJson(string json)
    {
        // Existing entries are cleared first, so blank JSON leaves the collection empty instead of
        // keeping stale values.
        Settings.Clear();
        if (string.IsNullOrWhiteSpace(json)) return;

        // Invalid JSON throws here after the clear, leaving Settings empty.
        JObject obj = JObject.Parse(json);
        foreach (JProperty prop in obj.Properties())
        {
            // Only scalar top-level values become editable entries; nested arrays and objects are
            // skipped, so saving these entries alone would lose them.
            if (prop.Value.Type == JTokenType.Array || prop.Value.Type == JTokenType.Object) continue;
            Settings.Add(new JsonEntry
            {
                Key = prop.Name,
                Value = prop.Value.ToString()
            });
        }
    }
}
