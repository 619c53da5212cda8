/*
 * JSON description of one plugin setting: internal name, display name, type as text, and a default
 * value that may be absent.
 */
using Newtonsoft.Json;

namespace UpdateService.Models.DTOs
{
    public class Config
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("default")]
        public string? DefaultValue { get; set; }
    }
}
