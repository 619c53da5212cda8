/*
 * Outgoing request changing an action log entry's type, sending the new type as a string.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class UpdateActionLogEntryRequest : BaseRequest
    {
        [JsonProperty("actionLogEntryId")]
        public int ActionLogEntryId { get; set; }

        [JsonProperty("newType")]
        public string NewType { get; set; }
    }
}
