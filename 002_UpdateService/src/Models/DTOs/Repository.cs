/*
 * Root JSON object of the repository listing, holding the plugins array.
 */
using Newtonsoft.Json;

namespace UpdateService.Models.DTOs
{
    public class Repository
    {
        [JsonProperty("plugins")]
        public List<Plugin> Plugins { get; set; }
    }
}
