/*
 * Incoming flag saying whether the preferred-machines setting is active.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class PreferredMachinesActiveDto
    {
        [JsonProperty("preferredMachinesActive")]
        public bool PreferredMachinesActive { get; set; }
    }
}
