/*
 * Holds a technical guide and its available languages as mapped from JSON; FilePath is excluded
 * from JSON and is set locally.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ServiceApp.Core.Models
{
    public class TechnicalGuide
    {
        [JsonProperty("technicalGuideId")]
        public int Id { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }

        [JsonProperty("availableLanguages")]
        public IList<string> AvailableLanguages { get; set; }

        [JsonIgnore]
        public string FilePath { get; set; }
    }
}
