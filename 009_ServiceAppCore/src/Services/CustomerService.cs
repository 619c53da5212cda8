/*
 * Sends the customer's service-app flag to the backend in an authenticated POST.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Services
{
    public class CustomerService : ICustomerService
    {
        private readonly IApiClient apiClient;

        public CustomerService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task SetServiceAppFlag(bool serviceAppFlag)
        {
            var request = new SetServiceAppFlagRequest
            {
                ServiceAppFlag = serviceAppFlag
            };

            // The response is typed as object and discarded, so only a thrown exception signals a
            // failure.
            await apiClient.PostRequestAuthenticated<object, SetServiceAppFlagRequest>("/servicecall/setserviceappflagforcustomer", request);
        }
    }
}
