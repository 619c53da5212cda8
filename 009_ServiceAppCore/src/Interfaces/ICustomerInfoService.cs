/*
 * Checks asynchronously which CustomerInfoType applies and maps an info type to a URL string.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface ICustomerInfoService
    {
        Task<CustomerInfoType> CheckForCustomerInfo();
        string GetCustomerInfoUrl(CustomerInfoType infoType);
    }
}
