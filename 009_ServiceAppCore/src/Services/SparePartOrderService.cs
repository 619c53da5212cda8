/*
 * Looks up spare part information for a single order. The order id is wrapped in a
 * GetSparePartOrderRequest and posted through the authenticated API client, and the response DTO
 * is returned as received without caching.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Services
{
    public class SparePartOrderService : ISparePartOrderService
    {
        private readonly IApiClient apiClient = null;

        public SparePartOrderService(IApiClient apiClient)
        {
            this.apiClient = apiClient;
        }

        public async Task<SparePartInfoResponseDto> GetSparePartOrdersForOrderId(int orderId)
        {
            var request = new GetSparePartOrderRequest
            {
                OrderId = orderId
            };
            return await apiClient.PostRequestAuthenticated<SparePartInfoResponseDto, GetSparePartOrderRequest>("/sparepartorder/getsparepartorder", request);
        }
    }
}
