/*
 * Per-module metrics payload using the same computerId and legal-person-id keys as AppMetrics;
 * GetJson writes it as indented JSON.
 */
using Newtonsoft.Json;
using Service.Sdk.Interface;

namespace Service.Sdk.Models.Metrics;

public class ModuleMetrics : IMetrics
{
    [JsonProperty("computerId")]
    public Guid ComputerId { get; set; }

    [JsonProperty("legal-person-id")]
    public Guid LegalPersonId { get; set; }
    
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("assemblyId")]
    public string AssemblyId { get; set; } = string.Empty;

    [JsonProperty("version")]
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Each entry is an open key-value map whose object values Newtonsoft serializes according to
    /// their runtime types.
    /// </summary>
    [JsonProperty("params")]
    public List<Dictionary<string, object>> Params { get; set; } = [];

    public string GetJson()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}
