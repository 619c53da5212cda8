/*
 * Uploads one locally stored media file for a service call, with the call id attached as a form
 * field, and then removes the local copy.
 */
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class MediaUploadService : IMediaUploadService
    {
        private readonly IFileSystem fileSystem;
        private readonly IApiClient apiClient;

        public MediaUploadService(IFileSystem fileSystem, IApiClient apiClient)
        {
            this.fileSystem = fileSystem;
            this.apiClient = apiClient;
        }

        public async Task UploadMedia(ServiceCallMedia media)
        {
            // A missing file counts as already handled: nothing is sent and no error is raised.
            if (!fileSystem.FileExists(media.FilePath))
            { 
                return;
            }

            var dictionary = new Dictionary<string, string>
            {
                {"CallId", media.CallId}
            };
            await apiClient.UploadFileAuthenticated("/servicecall/uploadmedia", media.FilePath, dictionary).ConfigureAwait(false);
            // This runs only after the upload finishes without throwing, so a failed upload leaves
            // the file in place.
            fileSystem.DeleteFile(media.FilePath);
        }
    }
}
