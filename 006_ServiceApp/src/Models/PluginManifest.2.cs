using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServiceApp.Models;

/// <summary>
/// manifest.json внутри пакета плагина (.intmodpl).
/// </summary>
public class PluginManifest
{
    [JsonProperty("Name")]
    public string Name { get; set; }

    [JsonProperty("Version")]
    public string Version { get; set; }

    [JsonProperty("Description")]
    public string Description { get; set; }

    /// <summary>
    /// The JSON key contains a dot, so it cannot map by property name and needs this explicit
    /// attribute.
    /// </summary>
    [JsonProperty("Iiko5.8CompatibleVersion")]
    public List<string> Iiko58CompatibleVersion { get; set; }

    [JsonProperty("EntryTypeName")]
    public string EntryTypeName { get; set; }

    [JsonProperty("FileName")]
    public string FileName { get; set; }

    /// <summary>
    /// Only the first loaded module whose manifest sets this flag becomes the main page; later ones
    /// are demoted during loading.
    /// </summary>
    [JsonProperty("IsMainPage")]
    public bool IsMainPage { get; set; }

    [JsonProperty("PageIconName")]
    public string PageIconName { get; set; }

    /// <summary>Нижняя граница sa_core: обязательная версия sa_core. Null — не учитывать.</summary>
    [JsonProperty("MinSaCoreVersion")]
    public string MinSaCoreVersion { get; set; }

    /// <summary>Верхняя граница sa_core: не выше указанной версии. Null — не учитывать.</summary>
    [JsonProperty("MaxSaCoreVersion")]
    public string MaxSaCoreVersion { get; set; }
}
