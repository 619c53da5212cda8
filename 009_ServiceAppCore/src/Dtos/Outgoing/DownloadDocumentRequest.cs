/*
 * Outgoing request for a document download, sending the document id and the file name.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class DownloadDocumentRequest : BaseRequest
    {
        [JsonProperty("documentId")]
        public string DocumentId { get; set; }
        
        [JsonProperty("fileName")]
        public string FileName { get; set; }
    }
}
