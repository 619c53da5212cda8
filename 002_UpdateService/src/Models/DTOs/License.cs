/*
 * JSON record of one license a plugin offers: id, name and path.
 */
using Newtonsoft.Json;

namespace UpdateService.Models.DTOs
{
    public class License
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }
    }
}
