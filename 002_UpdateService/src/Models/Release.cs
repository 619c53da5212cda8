/*
 * JSON release listing: "latest" maps to the single newest build and "versions" to every listed
 * build.
 */
using Newtonsoft.Json;

namespace UpdateService.Models
{
    public class Release
    {
        [JsonProperty("latest")]
        public Assembling Assembling { get; set; }

        [JsonProperty("versions")]
        public List<Assembling> Assemblies { get; set; }
    }

    
}
