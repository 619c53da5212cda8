/*
 * Posts an empty BaseRequest to the software endpoint through the authenticated API client and
 * returns the deserialized SoftwareDto sequence as received, with no caching or filtering.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Services
{
	public class SoftwareService : ISoftwareService
	{
		private readonly IApiClient apiClient;

		public SoftwareService(IApiClient apiClient)
		{
			this.apiClient = apiClient;
		}

        public async Task<IEnumerable<SoftwareDto>> GetSoftwareFromMyValdano()
        {
            var request = new BaseRequest();
            return await apiClient.PostRequestAuthenticated<IEnumerable<SoftwareDto>, BaseRequest>("/servicecall/getsoftware", request);
        }
    }
}
