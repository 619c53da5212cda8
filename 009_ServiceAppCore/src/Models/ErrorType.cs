/*
 * Maps the JSON "LabelKey" field onto Title, next to the numeric Id.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Models
{
    public class ErrorType
    {
        [JsonProperty("Id")]
        public int Id { get; set; }

        [JsonProperty("LabelKey")]
        public string Title { get; set; }
    }
}
