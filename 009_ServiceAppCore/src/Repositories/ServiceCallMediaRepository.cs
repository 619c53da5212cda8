/*
 * Manages the files kept on the device for service calls. It finds the pending media under each
 * call and deletes media, either for given calls or for stored directories whose call no longer
 * exists. It also caches chat attachments per action log entry. All disk access goes through the
 * file system abstraction, and the download service is used only when no cached attachment file
 * exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Repositories
{
    public class ServiceCallMediaRepository : IServiceCallMediaRepository
    {
        private readonly IServiceCallFileSystem fileSystem;
        private readonly IAttachmentDownloadService attachmentDownloadService;

        public ServiceCallMediaRepository(IServiceCallFileSystem fileSystem, IAttachmentDownloadService attachmentDownloadService)
        {
            this.fileSystem = fileSystem;
            this.attachmentDownloadService = attachmentDownloadService;
        }

        /// <summary>
        /// Only files that GetPendingMedia accepts as valid media are deleted; other files in the
        /// call's folders stay.
        /// </summary>
        public void DeleteLocalMediaOfServiceCalls(ICollection<ServiceCall> serviceCalls)
        {
            foreach (var serviceCallMedia in GetPendingMedia(serviceCalls))
            {
                fileSystem.DeleteFile(serviceCallMedia.FilePath);
            }
        }

        /// <summary>
        /// Each stored path is matched by its last segment against the CallIds, so a stored folder
        /// ending in "123" is kept only if a call with CallId "123" is in the list. An empty list
        /// deletes every stored path.
        /// </summary>
        public void DeleteMediaOfNonExistingServiceCalls(ICollection<ServiceCall> serviceCalls)
        {
            var serviceCallsIds = serviceCalls.Select(s => s.CallId).ToList();
            foreach (var filePath in fileSystem.GetStoredServiceCalls())
            {
                var fileName = Path.GetFileName(filePath);
                if (!serviceCallsIds.Contains(fileName))
                {
                    fileSystem.DeleteFile(filePath);
                }
            }
        }

        public ICollection<ServiceCallMedia> GetPendingMedia(ServiceCall serviceCall)
        {
            return GetPendingMedia(new[] { serviceCall });
        }

        /// <summary>
        /// When callStatesToIgnore is null, the conditional yields null, which is not true, so
        /// every call is included.
        /// </summary>
        public ICollection<ServiceCallMedia> GetPendingMedia(ICollection<ServiceCall> serviceCalls, ICollection<ServiceCallState> callStatesToIgnore = null)
        {
            var pendingMedia = new List<ServiceCallMedia>();
            foreach (var serviceCall in serviceCalls
                .Where(s => callStatesToIgnore?.Contains(s.State) != true))
            {
                pendingMedia.AddRange(GetPendingServiceCallMedia(serviceCall));
            }

            return pendingMedia;
        }

        /// <summary>
        /// Files for which ServiceCallMedia reports IsValid false are skipped instead of being
        /// returned.
        /// </summary>
        private IEnumerable<ServiceCallMedia> GetPendingServiceCallMedia(ServiceCall serviceCall)
        {
            var pendingMedia = new List<ServiceCallMedia>();
            var files = fileSystem.GetPendingMedia(serviceCall.CallId);
            foreach (var file in files)
            {
                var media = new ServiceCallMedia(file);
                if (media.IsValid)
                {
                    pendingMedia.Add(media);
                }
            }

            return pendingMedia;
        }

        public async Task<string> GetChatAttachmentFilePath(ServiceCall serviceCall, ActionLogEntry actionLogEntry)
        {
            // The cache folder is keyed by call and by action log entry, so each chat attachment
            // gets its own directory.
            var directory = Path.Combine(fileSystem.GetServiceCallCachePath(serviceCall.CallId), actionLogEntry.Id.ToString());

            if (fileSystem.DirectoryExists(directory))
            {
                string[] files = fileSystem.GetFiles(directory);
                // Any file already in that directory counts as the cached attachment and is
                // returned without downloading.
                if (files.Length > 0)
                {
                    return files[0];
                }
            }
            fileSystem.GuardPath(directory);

            // A fresh GUID name keeps a new download apart from other files; the path returned is
            // whatever the download service gives back.
            var filePath = Path.Combine(directory, Guid.NewGuid().ToString());
            return await attachmentDownloadService.DownloadAttachment(actionLogEntry, filePath);
        }

        /// <summary>
        /// Removes the whole per-call cache folder, together with every cached attachment of that
        /// call.
        /// </summary>
        public void CleanupAttachments(ServiceCall serviceCall)
        {
            var directory = fileSystem.GetServiceCallCachePath(serviceCall.CallId);
            if (fileSystem.DirectoryExists(directory))
            {
                fileSystem.DeleteDirectory(directory);
            }
        }
    }
}
