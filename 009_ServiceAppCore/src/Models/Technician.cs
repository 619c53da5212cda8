/*
 * Holds technician data read from JSON; NameText shows the name, or a resource text when the name
 * is null or empty.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Models
{
    public class Technician
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("organization")]
        public string Organization { get; set; }

        [JsonProperty("department")]
        public string Department { get; set; }

        [JsonIgnore]
        public string NameText => string.IsNullOrEmpty(Name) ? AppResources.txt_no_mission_technician : Name;
    }
}
