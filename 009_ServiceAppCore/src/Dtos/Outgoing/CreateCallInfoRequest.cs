/*
 * Outgoing request sending a description for the call identified by callId.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class CreateCallInfoRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
