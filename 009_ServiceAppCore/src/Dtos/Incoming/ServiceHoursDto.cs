/*
 * Incoming weekday and Saturday service window bounds, kept as strings; the JSON keys lack the Utc
 * suffix that the property names carry.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class ServiceHoursDto
    {
        [JsonProperty("MonFriStart")]
        public string MonFriStartUtc { get; set; }

        [JsonProperty("MonFriEnd")]
        public string MonFriEndUtc { get; set; }

        [JsonProperty("SatStart")]
        public string SatStartUtc { get; set; }

        [JsonProperty("SatEnd")]
        public string SatEndUtc { get; set; }
    }
}
