/*
 * Outgoing request fetching the mission belonging to an action log entry id.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetMissionForActionLogRequest : BaseRequest
    {
        [JsonProperty("actionLogEntryId")]
        public int ActionLogEntryId { get; set; }
    }
}
