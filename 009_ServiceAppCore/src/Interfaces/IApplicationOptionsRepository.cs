/*
 * Application options store: read the cached array, refresh always or only when empty, and reset.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IApplicationOptionsRepository
    {
        ApplicationOption[] GetStored();
        Task Refresh();
        Task RefreshIfEmpty();
        void Reset();
    }
}
