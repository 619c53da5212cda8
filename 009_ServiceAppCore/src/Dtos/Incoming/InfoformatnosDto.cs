/*
 * Incoming JSON record pairing a material number with its description and sales unit.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class InfoformatnosDto
    {
        [JsonProperty("matNo")]
        public string MatNo { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("salesUnit")]
        public string SalesUnit { get; set; }
    }
}
