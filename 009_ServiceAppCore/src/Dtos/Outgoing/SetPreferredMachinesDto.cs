/*
 * Outgoing request sending the preferred machine strings, with the token.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class SetPreferredMachinesDto : BaseRequest
    {
        [JsonProperty("preferredMachines")]
        public string[] PreferredMachines { get; set; }
    }
}
