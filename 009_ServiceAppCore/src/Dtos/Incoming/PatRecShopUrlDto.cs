/*
 * Reads the JSON productDetailPage field into Link, the shop URL.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class PatRecShopUrlDto
    {
        [JsonProperty("productDetailPage")]
        public string Link { get; set; }
    }
}
