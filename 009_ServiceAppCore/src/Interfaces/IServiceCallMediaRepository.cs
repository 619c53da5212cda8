/*
 * Service-call media management: deletes local media of given calls or of calls named as
 * non-existing, and lists pending media for one call or for many while skipping given call states.
 * It also resolves chat attachment file paths and cleans up a call's attachments.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface IServiceCallMediaRepository
    {
        void DeleteLocalMediaOfServiceCalls(ICollection<ServiceCall> serviceCalls);

        void DeleteMediaOfNonExistingServiceCalls(ICollection<ServiceCall> serviceCalls);

        ICollection<ServiceCallMedia> GetPendingMedia(ServiceCall serviceCall);

        ICollection<ServiceCallMedia> GetPendingMedia(ICollection<ServiceCall> serviceCall, ICollection<ServiceCallState> callStatesToIgnore);

        Task<string> GetChatAttachmentFilePath(ServiceCall serviceCall, ActionLogEntry actionLogEntry);

        void CleanupAttachments(ServiceCall serviceCall);
    }
}
