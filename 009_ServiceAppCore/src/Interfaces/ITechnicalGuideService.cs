using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Technical guides linked to a call: the list, the document, and feedback on a guide.
    /// </summary>
    public interface ITechnicalGuideService
    {
        Task<IEnumerable<TechnicalGuide>> GetAll(ServiceCall call, CultureInfo cultureInfo);
        Task<string> Download(ServiceCall call, TechnicalGuide guide);
        Task SendFeedback(TechnicalGuideFeedback feedback);
    }
}
