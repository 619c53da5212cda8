/*
 * Outgoing request for one technical guide of a call in a given language. The constructor fills
 * the call id, guide id and language. The inherited token is not set there and stays null until
 * assigned.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class TechnicalGuideGetGuideRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("technicalGuideId")]
        public int TechnicalGuideId { get; set; }
        
        [JsonProperty("language")]
        public string Language { get; set; }

        public TechnicalGuideGetGuideRequest(string callId, int technicalGuideId, string language)
        {
            CallId = callId;
            TechnicalGuideId = technicalGuideId;
            Language = language;
        }
    }
}
