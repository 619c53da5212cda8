/*
 * Incoming category id and name; it also inherits the token field from the outgoing BaseRequest
 * type.
 */
using Newtonsoft.Json;
using ServiceApp.Core.Dtos.Outgoing;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class PatRecCategoryDto : BaseRequest
    {
        [JsonProperty("categoryId")] public int PatRecCategoryId { get; set; }

        [JsonProperty("category")] public string PatRecCategory { get; set; }
    }
}
