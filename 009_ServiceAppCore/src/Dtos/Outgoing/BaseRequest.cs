/*
 * Base for outgoing requests, adding the token field to their JSON.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class BaseRequest
    {
        [JsonProperty("token")]
        public string Token { get; set; }
    }
}
