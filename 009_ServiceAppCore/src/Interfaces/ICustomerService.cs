/*
 * Sets the customer's service-app flag on or off, asynchronously.
 */
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    public interface ICustomerService
    {
        Task SetServiceAppFlag(bool serviceAppFlag);
    }
}
