/*
 * Update settings with camelCase JSON names. The check interval is in milliseconds, so the default
 * of 600000 is ten minutes.
 */
using Newtonsoft.Json;

namespace ServiceApp.Models;

public class UpdateConfig
{
    public const int DefaultUpdateCheckInterval = 600000; // 10 минут

    [JsonProperty("updateCheckInterval")]
    public int UpdateCheckInterval { get; set; } = DefaultUpdateCheckInterval;

    [JsonProperty("updateUrl")]
    public string UpdateUrl { get; set; } = "https://cdn.example/updates/app/windows-service-app/";
}
