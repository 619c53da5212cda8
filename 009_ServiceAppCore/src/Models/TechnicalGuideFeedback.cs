/*
 * Bundles a service call, the guide it concerns, free-text feedback and a rating; no JSON names
 * are set.
 */
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    public class TechnicalGuideFeedback
    {
        public ServiceCall ServiceCall { get; set; }

        public TechnicalGuide TechnicalGuide { get; set; }

        public string UserFeedback { get; set; }

        public TechnicalGuideRating TechnicalGuideRating { get; set; }
    }
}
