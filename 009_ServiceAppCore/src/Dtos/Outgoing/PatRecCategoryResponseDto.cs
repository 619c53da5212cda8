/*
 * Outgoing request, with the token, carrying a single material number as matNo.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class PatRecCategoryResponseDto : BaseRequest
    {
        [JsonProperty("matNo")]
        public string MatNo { get; set; }
    }
}
