/*
 * JSON entry for one repository plugin. The assemblyId key maps to Id, and missing licenses or
 * config arrays leave those lists null.
 */
using Newtonsoft.Json;

namespace UpdateService.Models.DTOs
{
    public class Plugin
    {
        [JsonProperty("assemblyId")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("licenses")]
        public List<License>? Licenses { get; set; }

        [JsonProperty("config")]
        public List<Config>? Config { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }
}
