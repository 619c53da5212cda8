/*
 * Outgoing request listing the technical guides for a call in a preferred language; the
 * constructor sets both values, and the token is assigned afterwards through its setter.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class TechnicalGuideAllForCaseRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("preferredLanguage")]
        public string PreferredLanguage { get; set; }

        public TechnicalGuideAllForCaseRequest(string callId, string preferredLanguage)
        {
            CallId = callId;
            PreferredLanguage = preferredLanguage;
        }
    }
}
