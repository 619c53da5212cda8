/*
 * Fetches single missions from the backend, either by mission number or by action log entry, and
 * posts user feedback about a mission. Each method builds one request DTO and returns the
 * authenticated POST task directly without awaiting it.
 */
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class MissionService : IMissionService
    {
        private readonly IApiClient apiClient;

        public MissionService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public Task<Mission> GetById(string missionNumber)
        {
            var request = new GetMissionByIdRequest
            {
                MissionNumber = missionNumber
            };

            return apiClient.PostRequestAuthenticated<Mission, GetMissionByIdRequest>("/appointment/findmissionbyid", request);
        }

        public Task<Mission> GetActionLogEntry(ActionLogEntry actionLogEntry)
        {
            // Only the entry's Id is sent; a null entry throws here before any request is made.
            var request = new GetMissionForActionLogRequest { ActionLogEntryId = actionLogEntry.Id };
            return apiClient.PostRequestAuthenticated<Mission, GetMissionForActionLogRequest>("/servicecall/getmissionforactionlogentry", request);
        }

        public Task SendFeedback(MissionFeedback feedback)
        {
            // The mission is identified by SisMissionId, so feedback.Mission must not be null, and
            // the rating is sent in its string form.
            var request = new SendMissionFeedbackRequest
            {
                MissionId = feedback.Mission.SisMissionId,
                Rating = feedback.MissionRating.ToString(),
                Feedback = feedback.UserFeedback
            };

            // The response is typed as Mission but returned as a plain Task, so callers only see
            // completion or failure.
            return apiClient.PostRequestAuthenticated<Mission, SendMissionFeedbackRequest>("/appointment/sendfeedback", request);
        }
    }
}
