/*
 * Fetches the application topic options by posting an empty base request to the service-call
 * endpoint through the authenticated API client, and returns the response array as it comes back.
 */
using System;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Services
{
    public class ApplicationOptionsService : IApplicationOptionsService
    {
        private readonly IApiClient apiClient;
        public ApplicationOptionsService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<ApplicationOptionsResponseDto[]> GetApplicationOptions()
        {
            return await apiClient.PostRequestAuthenticated<ApplicationOptionsResponseDto[], BaseRequest>("/servicecall/getapplicationtopicoptions", new BaseRequest());
        }
    }
}
