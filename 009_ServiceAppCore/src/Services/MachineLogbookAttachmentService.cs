/*
 * Uploads a local file as an attachment to a machine logbook entry and downloads attachments to a
 * given path. Both methods use the authenticated file methods of the API client.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using System.Collections.Generic;

namespace ServiceApp.Core.Services
{
    public class MachineLogbookAttachmentService : IMachineLogbookAttachmentService
    {
        private readonly IFileSystem fileSystem;
        private readonly IApiClient apiClient;

        public MachineLogbookAttachmentService(
            IFileSystem fileSystem,
            IApiClient apiClient)
        {
            this.fileSystem = fileSystem;
            this.apiClient = apiClient;
        }

        public async Task UploadAttachment(int logbookId, string filePath)
        {
            // A missing file makes the method return without uploading or signalling anything.
            if (!fileSystem.FileExists(filePath))
            {
                return;
            }

            // The entry id is sent as the "EntryId" path parameter.
            var pathParams = new Dictionary<string, string>
            {
                { "EntryId", logbookId.ToString() }
            };

            await apiClient
                .UploadFileAuthenticated("/machinelogbook/addattachment", filePath, pathParams)
                .ConfigureAwait(false);

            // The local file is deleted only after the upload finishes without throwing; a failed
            // upload keeps it. Because of ConfigureAwait(false), the delete may run off the
            // caller's context.
            fileSystem.DeleteFile(filePath);
        }

        public async Task<string> DownloadAttachment(Attachment attachment, string filePath)
        {
            // Only the attachment's Id is sent, and a null attachment throws here.
            var request = new DownloadAttachmentRequest()
            {
                Id = attachment.Id
            };

            string response = await apiClient.DownloadFileAuthenticated<DownloadAttachmentRequest>(
                "/machinelogbook/downloadattachment",
                filePath,
                request);

            return response;

        }
    }
}
