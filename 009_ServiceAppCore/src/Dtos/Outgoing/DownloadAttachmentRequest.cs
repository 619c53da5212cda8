/*
 * Outgoing request identifying an attachment to download by numeric id.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class DownloadAttachmentRequest : BaseRequest
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
