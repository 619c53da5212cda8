/*
 * Loads the error types for a country in an authenticated POST. The country string goes into the
 * request constructor as given, and the list is returned unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class ErrorTypesService : IErrorTypesService
    {
        private readonly IApiClient apiClient;

        public ErrorTypesService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<IEnumerable<ErrorType>> GetAll(string country)
        {
            IEnumerable<ErrorType> response = await apiClient
                .PostRequestAuthenticated<IEnumerable<ErrorType>, BaseRequest>(
                    "/servicecall/getnotificationtypes",
                    new GetErrorTypesRequest(country));

            return response;
        }
    }
}
