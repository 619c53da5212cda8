/*
 * Outgoing request fetching the document linked to one action log entry id.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetDocumentForActionLogEntryRequest : BaseRequest
    {
        [JsonProperty("actionLogEntryId")]
        public int ActionLogEntryId { get; set; }
    }
}
