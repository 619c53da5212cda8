/*
 * Outgoing request for a shop link; MatNo is sent as materialNumber.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class PatRecGetShopUrlRequestDto : BaseRequest
    {
        [JsonProperty("materialNumber")]
        public string MatNo { get; set; }
    }
}
