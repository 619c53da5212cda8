/*
 * Service-call store with refresh and local persistence: stored list or a single call by id,
 * refresh always or only when empty, and reset. It also gives unread message and per-product
 * active call counts, and offers local store, load by guid, delete and unsent listing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IServiceCallRepository
    {
        IList<ServiceCall> GetStored();
        ServiceCall GetStored(string callId);
        Task Refresh();
        Task RefreshIfEmpty();
        void Reset();

        void DeleteMediaOfClosedServiceCalls();
        int GetNumberOfUnreadMessages();
        int GetNumberOfActiveCallsForProduct(Product product);

        void RefreshLocal();

        void DeleteLocal(ServiceCall serviceCall, bool deleteMedia);

        IEnumerable<ServiceCall> GetUnsent();

        bool StoreLocal(ServiceCall serviceCall);

        ServiceCall LoadLocal(string guid);
    }
}
