/*
 * Incoming OAuth token response using the standard snake_case field names. The constructor stamps
 * Issued with the current UTC time, so Issued marks when the object was created or deserialized,
 * and Expires is Issued plus expires_in seconds; for example, 3600 gives one hour after that
 * moment.
 */
using System;
using Newtonsoft.Json;

namespace ServiceApp.Core.Dtos.Incoming
{
    public class OAuthTokenDto
    {
        [JsonProperty("id_token")]
        public string IdToken { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonIgnore]
        public DateTime Issued { get; }

        [JsonIgnore]
        public DateTime Expires => Issued.AddSeconds(ExpiresIn);

        public OAuthTokenDto()
        {
            Issued = DateTime.UtcNow;
        }
    }
}
