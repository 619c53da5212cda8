/*
 * Lists, downloads and rates technical guides tied to a service call through the authenticated API
 * client. GetAll asks for the case's guides in the requested language, Download writes one guide's
 * file into the app cache, and SendFeedback posts the user's rating and text. Each method maps its
 * model objects onto a request with the call's CallId.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class TechnicalGuideService : ITechnicalGuideService
    {
        private readonly IApiClient apiClient;
        private readonly IFileSystem fileSystem;

        public TechnicalGuideService(IApiClient apiClient, IFileSystem fileSystem)
        {
            this.apiClient = apiClient;
            this.fileSystem = fileSystem;
        }

        public async Task<IEnumerable<TechnicalGuide>> GetAll(ServiceCall call, CultureInfo cultureInfo)
        {
            // Only the two-letter ISO language is sent, so de-DE and de-AT both send "de" and
            // receive the same guides.
            var request = new TechnicalGuideAllForCaseRequest(call.CallId, cultureInfo.TwoLetterISOLanguageName);
            return await apiClient.PostRequestAuthenticated<List<TechnicalGuide>, TechnicalGuideAllForCaseRequest>("/technicalguide/getallforcase", request);
        }

        public Task<string> Download(ServiceCall call, TechnicalGuide guide)
        {
            var filePath = Path.Combine(fileSystem.GetCachePath(), "TechnicalGuides");
            // GuardPath is applied to the directory before the file name is appended to it.
            fileSystem.GuardPath(filePath);

            // Every download targets this same fixed file name, so fetching another guide replaces
            // the previous file.
            filePath = Path.Combine(filePath, "technical_guide.html");
            
            return apiClient.DownloadFileAuthenticated<TechnicalGuideGetGuideRequest>("/technicalguide/getguidefile", filePath, new TechnicalGuideGetGuideRequest(call.CallId, guide.Id, guide.Language));
        }

        public Task SendFeedback(TechnicalGuideFeedback feedback)
        {
            // The rating is sent as the string that ToString gives for TechnicalGuideRating.
            var request = new SendFeedbackRequest
            {
                CallId = feedback.ServiceCall.CallId,
                TechnicalGuideId = feedback.TechnicalGuide.Id,
                Feedback = feedback.UserFeedback,
                Rating = feedback.TechnicalGuideRating.ToString()
            };

            return apiClient.PostRequestAuthenticated<object, SendFeedbackRequest>("/technicalguide/sendfeedback", request);
        }
    }
}
