/*
 * JSON shape of one downloadable build: version text, the file name DownloadFile saves it under,
 * the SHA-256 hex digest it checks the file against, its size and a minimal supported version.
 */
using Newtonsoft.Json;

namespace UpdateService.Models
{
    public class Assembling
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("file")]
        public string File { get; set; }

        [JsonProperty("sha256")]
        public string Sha256 { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("minimalSupportedVersion")]
        public string MinimalSupportedVersion { get; set; }
    }
}
