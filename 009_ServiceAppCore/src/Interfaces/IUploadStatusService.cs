using System.Collections.Generic;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Media uploads that are still running, per call id.
    /// </summary>
    public interface IUploadStatusService
    {
        void MarkMediaUploadAsPending(ServiceCallMedia media);
        void MarkMediaUploadAsNotPending(ServiceCallMedia media);
        IDictionary<string, HashSet<string>> GetPendingMediaUploads();
        bool HasPendingMediaUploads(string callId);
        void ResetPendingMediaUploads();
    }
}
