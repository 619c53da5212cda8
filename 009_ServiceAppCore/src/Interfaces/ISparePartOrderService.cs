/*
 * Looks up the spare part order information that belongs to one order id.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;

namespace ServiceApp.Core.Interfaces
{
    public interface ISparePartOrderService
    {
        Task<SparePartInfoResponseDto> GetSparePartOrdersForOrderId(int orderId);
    }
}
