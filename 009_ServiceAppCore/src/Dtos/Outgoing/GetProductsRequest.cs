/*
 * Internal request for products, with a flag to filter sub-equipments.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    internal class GetProductsRequest : BaseRequest
    {
        [JsonProperty("filterSubEquipments")]
        public bool FilterSubEquipments { get; set; }
    }
}
