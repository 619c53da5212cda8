/*
 * Recursive option tree from JSON: each node has a nullable id, a name and child nodes of the same
 * type.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class ApplicationOptionsResponseDto
    {
        [JsonProperty("id")]
        public int? Id { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }
        
        [JsonProperty("children")]
        public ApplicationOptionsResponseDto[] Children { get; set; }
    }
}
