/*
 * Incoming string array read from the preferredMachines JSON field.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class PreferredMachinesDto
    {
        [JsonProperty("preferredMachines")]
        public string[] PreferredMachines { get; set; }
    }
}
