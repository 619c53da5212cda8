/*
 * Same JSON shape as the action-log mission request: one actionLogEntryId field plus the token.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetMissionRequest : BaseRequest
    {
        [JsonProperty("actionLogEntryId")]
        public int ActionLogEntryId { get; set; }
    }
}
