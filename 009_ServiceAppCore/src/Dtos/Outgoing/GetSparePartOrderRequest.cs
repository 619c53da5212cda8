/*
 * Outgoing request fetching one spare part order by its numeric orderId.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class GetSparePartOrderRequest : BaseRequest
    {
        [JsonProperty("orderId")]
        public int OrderId { get; set; }
    }
}
