/*
 * Outgoing feedback for a mission: the mission id, free-text feedback and a rating, all sent as
 * strings.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class SendMissionFeedbackRequest : BaseRequest
    {
        [JsonProperty("missionId")]
        public string MissionId { get; set; }
        
        [JsonProperty("feedback")]
        public string Feedback { get; set; }
        
        [JsonProperty("rating")]
        public string Rating { get; set; }
    }
}
