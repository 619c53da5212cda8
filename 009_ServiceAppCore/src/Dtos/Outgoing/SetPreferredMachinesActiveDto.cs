/*
 * Outgoing toggle for preferred machines; the JSON key is active.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class SetPreferredMachinesActiveDto : BaseRequest
    {
        [JsonProperty("active")]
        public bool PreferredMachinesActive { get; set; }
    }
}
