/*
 * Pairs a language with a description, both read from JSON fields of the same name.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Models
{
    public class TechnicalGuideDescription
    {
        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
