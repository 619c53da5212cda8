/*
 * Outgoing feedback on one technical guide within a call: the call id, the guide id, free-text
 * feedback and a rating sent as a string.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class SendFeedbackRequest : BaseRequest
    {
        [JsonProperty("callId")]
        public string CallId { get; set; }
        
        [JsonProperty("technicalGuideId")]
        public int TechnicalGuideId { get; set; }
        
        [JsonProperty("feedback")]
        public string Feedback { get; set; }
        
        [JsonProperty("rating")]
        public string Rating { get; set; }
    }
}
