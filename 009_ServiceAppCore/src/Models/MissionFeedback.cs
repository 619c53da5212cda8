using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    /// <summary>A rating and free-text feedback on a mission.</summary>
    public class MissionFeedback
    {
        public Mission Mission { get; set; }
        public MissionRating MissionRating { get; set; }
        public string UserFeedback { get; set; }
    }
}
