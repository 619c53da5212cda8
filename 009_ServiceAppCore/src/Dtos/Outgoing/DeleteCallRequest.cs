/*
 * Outgoing request naming the call to delete by its callId.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class DeleteCallRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
    }
}
