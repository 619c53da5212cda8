/*
 * Outgoing authentication body whose two read-only fields are fixed by the constructor and
 * serialized as apiVersion and clientType.
 */
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Outgoing
{
    public class AuthenticateUserRequest
    {
        [JsonProperty("apiVersion")]
        public string ApiVersion { get; }
        
        [JsonProperty("clientType")]
        public string ClientType { get; }

        public AuthenticateUserRequest()
        {
            ApiVersion = "4.18";
            ClientType = "ServiceApp";
        }
    }
}
