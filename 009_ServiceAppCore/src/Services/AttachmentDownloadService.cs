/*
 * Requests the document tied to an action log entry. Only the entry's Id goes into the request,
 * and the target file path goes to the API client's authenticated download. The string that the
 * download yields is returned to the caller unchanged.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class AttachmentDownloadService : IAttachmentDownloadService
    {
        private readonly IApiClient apiClient;

        public AttachmentDownloadService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<string> DownloadAttachment(ActionLogEntry actionLogEntry, string filePath)
        {
            var request = new GetDocumentForActionLogEntryRequest
            {
                ActionLogEntryId = actionLogEntry.Id
            };

            return await apiClient.DownloadFileAuthenticated("/servicecall/getdocumentforactionlogentry", filePath,
                                                             request);
        }
    }
}
