/*
 * Outgoing request asking for a call back on a call id, carrying a description and the contact to
 * reach.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class CreateCallBackRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("description")]
        public string Description { get; set; }
        
        [JsonProperty("callBackContact")]
        public CallBackContact CallBackContact { get; set; }
    }
}
