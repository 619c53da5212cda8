/*
 * Outgoing request adding error entries to the call given by callId; the error list is left out of
 * the JSON when null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class AddErrorNumbersRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("hmiErrorsWithInfo", NullValueHandling = NullValueHandling.Ignore)]
        public IList<ErrorNumberRequest> HmiErrorsWithInfo { get; set; }
    }
}
