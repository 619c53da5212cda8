/*
 * Application-level metrics payload written by Newtonsoft.Json under the JsonProperty names shown;
 * GetJson writes every public property as indented JSON. Most strings default to empty text and
 * InstalledModules defaults to an empty list, so they serialize as "" and [] rather than null.
 */
using Newtonsoft.Json;
using Service.Sdk.Interface;

namespace Service.Sdk.Models.Metrics;

public class AppMetrics : IMetrics
{
    [JsonProperty("computerId")]
    public Guid ComputerId { get; set; }

    /// <summary>
    /// Unlike the camelCase keys around it, this key is hyphenated; ModuleMetrics uses the same
    /// key.
    /// </summary>
    [JsonProperty("legal-person-id")]
    public Guid LegalPersonId { get; set; }

    [JsonProperty("cpuName")]
    public string CpuName { get; set; }

    [JsonProperty("totalRam")]
    public int TotalRam { get; set; }

    [JsonProperty("version")]
    public string Version { get; set; } = "1.0.0"; // по-умолчанию

    [JsonProperty("activeModulesCount")]
    public int ActiveModulesCount { get; set; }

    [JsonProperty("installedModules")]
    public List<string> InstalledModules { get; set; } = [];

    [JsonProperty("osVersion")]
    public string OsVersion { get; set; } = string.Empty;

    [JsonProperty("saControllerServiceInstalled")]
    public bool SaControllerServiceInstalled { get; set; }

    [JsonProperty("saControllerServiceRunning")]
    public bool SaControllerServiceRunning { get; set; }

    [JsonProperty("saControllerServiceStatus")]
    public string SaControllerServiceStatus { get; set; } = string.Empty;

    [JsonProperty("lastSuccessfulServiceMetricsCollection")]
    public string LastSuccessfulServiceMetricsCollection { get; set; } = string.Empty;

    [JsonProperty("lastSuccessfulMetricsSend")]
    public string LastSuccessfulMetricsSend { get; set; } = string.Empty;

    public string GetJson()
    {
        return JsonConvert.SerializeObject(this, Formatting.Indented);
    }
}
