/*
 * JSON model of a file attachment with its id, file name, size and MIME type, each bound to an
 * explicit camel-case key.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Models
{
    public class Attachment
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        
        [JsonProperty("fileSize")]
        public int FileSize { get; set; }
        
        [JsonProperty("mimeType")]
        public string MimeType { get; set; }
    }
}
