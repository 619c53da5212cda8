/*
 * Persists which media files are still uploading, per service call, as a single dictionary from
 * CallId to a set of file paths under one settings key. Each mutating method loads the whole
 * dictionary, changes it, and stores it back, so the stored value is the only shared state.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class UploadStatusService : IUploadStatusService
    {
        private readonly ISettingsService settingsService = null;

        public UploadStatusService(ISettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        public void MarkMediaUploadAsPending(ServiceCallMedia media)
        {
            var pendingMedia = GetPendingMediaUploads();

            // The HashSet ignores a path already marked for the same call, so marking it twice
            // stores it once.
            if (pendingMedia.TryGetValue(media.CallId, out var pendingMediaIds))
            {
                pendingMediaIds.Add(media.FilePath);
            }
            else
            {
                pendingMedia.Add(media.CallId, new HashSet<string> { media.FilePath });
            }
            
            settingsService.Store<IDictionary<string, HashSet<string>>>("PendingImageUploads", pendingMedia);
        }

        public void MarkMediaUploadAsNotPending(ServiceCallMedia media)
        {
            var pendingMedia = GetPendingMediaUploads();

            if (!pendingMedia.TryGetValue(media.CallId, out var pendingMediaIds))
            {
                return;
            }

            pendingMediaIds.Remove(media.FilePath);
            
            // Removing a call's last path also drops its key, so an emptied call leaves no entry
            // behind.
            if (!pendingMediaIds.Any())
            {
                pendingMedia.Remove(media.CallId);
            }

            settingsService.Store<IDictionary<string, HashSet<string>>>("PendingImageUploads", pendingMedia);
        }

        public IDictionary<string, HashSet<string>> GetPendingMediaUploads()
        {
            var pendingMedia = settingsService.Get<IDictionary<string, HashSet<string>>>("PendingImageUploads");
            // A missing key makes Get return null, which is replaced by a new empty dictionary, so
            // callers never receive null.
            return pendingMedia ?? new Dictionary<string, HashSet<string>>();
        }

        public bool HasPendingMediaUploads(string callId)
        {
            var pendingMedia = GetPendingMediaUploads();
            // True only when the call has a key and its set still holds at least one path.
            return pendingMedia.TryGetValue(callId, out var pendingMediaIds) && pendingMediaIds.Any();
        }

        public void ResetPendingMediaUploads()
        {
            settingsService.Delete("PendingImageUploads");
        }
    }
}
