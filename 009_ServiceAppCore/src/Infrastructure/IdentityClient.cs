/*
 * Talks to the identity server over one HttpClient that each instance builds from IdentityBaseUrl.
 * A sign-in takes steps in order: GenerateVerificationCode makes a secret, CodeRequestUrl turns it
 * into the browser URL, and TokenRequest later exchanges the returned code plus that same verifier
 * for tokens. RefreshTokenRequest and LogoutRequest come afterwards. Every POST passes through
 * EnsureSuccess, so a non-success status surfaces as an ApiException that carries the status and
 * the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Infrastructure
{
    /// <summary>
    /// Sign-in at the identity server (IAppEnvironment.IdentityBaseUrl): the authorization code
    /// flow with PKCE (S256), the token refresh and the logout.
    /// </summary>
    public class IdentityClient : IIdentityClient
    {
        private const string Scope = "openid offline_access";

        private readonly IAppEnvironment appEnvironment;
        private readonly HttpClient client;

        public IdentityClient(IAppEnvironment appEnvironment)
        {
            this.appEnvironment = appEnvironment;
            client = new HttpClient { BaseAddress = new Uri(appEnvironment.IdentityBaseUrl) };
        }

        /// <summary>A new PKCE code verifier: 64 characters of Constants.OAuthCodeVerificationCharacters.</summary>
        public string GenerateVerificationCode()
        {
            var characters = Constants.OAuthCodeVerificationCharacters;
            // Each of the 64 characters is drawn on its own with the cryptographic
            // RandomNumberGenerator, which stays within the 43 to 128 characters that PKCE allows;
            // the caller must keep the verifier until TokenRequest.
            return new string(Enumerable.Range(0, 64).Select(_ => characters[RandomNumberGenerator.GetInt32(characters.Length)]).ToArray());
        }

        /// <summary>The authorize URL for the code verifier; it carries the verifier's S256 challenge.</summary>
        public Uri CodeRequestUrl(string codeVerifier, string deviceId)
        {
            // The server recomputes this hash from the code_verifier sent in TokenRequest, so both
            // values must come from the same string.
            var challenge = UrlHelper.EncodeBase64(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier)));
            // Each value is escaped with EscapeDataString and a null becomes empty, so a null
            // deviceId yields "device_id=" rather than an exception.
            var query = string.Join("&", new Dictionary<string, string>
            {
                ["response_type"] = "code",
                ["client_id"] = appEnvironment.ClientId,
                ["redirect_uri"] = Constants.Urls.OAuthRedirectUrl,
                ["scope"] = Scope,
                ["code_challenge"] = challenge,
                ["code_challenge_method"] = "S256",
                ["device_id"] = deviceId
            }.Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value ?? string.Empty)}"));
            return new Uri(client.BaseAddress, $"{Constants.Request.OAuth2.Authorize}?{query}");
        }

        public Task<OAuthTokenDto> TokenRequest(string code, string verifier, string deviceId) => RequestToken(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code",
            ["code"] = code,
            ["code_verifier"] = verifier,
            ["redirect_uri"] = Constants.Urls.OAuthRedirectUrl,
            ["device_id"] = deviceId
        });

        public Task<OAuthTokenDto> RefreshTokenRequest(string refreshToken) => RequestToken(new Dictionary<string, string>
        {
            ["grant_type"] = "refresh_token",
            ["refresh_token"] = refreshToken
        });

        public async Task LogoutRequest(string idToken)
        {
            using (var response = await client.PostAsync(Constants.Request.OAuth2.Logout, new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["id_token_hint"] = idToken,
                ["client_id"] = appEnvironment.ClientId
            })))
            {
                await EnsureSuccess(response);
            }
        }

        private async Task<OAuthTokenDto> RequestToken(Dictionary<string, string> form)
        {
            // Added here so that both token grants carry the client id; this writes into the
            // caller's dictionary, which each caller builds fresh.
            form["client_id"] = appEnvironment.ClientId;
            using (var response = await client.PostAsync(Constants.Request.OAuth2.Token, new FormUrlEncodedContent(form)))
            {
                await EnsureSuccess(response);
                // The body is read before the using block disposes the response.
                return JsonConvert.DeserializeObject<OAuthTokenDto>(await response.Content.ReadAsStringAsync());
            }
        }

        private static async Task EnsureSuccess(HttpResponseMessage response)
        {
            // Any status outside 200 to 299 throws an ApiException of type StatusCodeWasNotSuccess
            // with the response text, which ExceptionHandler shows as a connection error unless
            // the caller handles it.
            if (!response.IsSuccessStatusCode)
            {
                throw new ApiException(ApiExceptionType.StatusCodeWasNotSuccess, response.StatusCode, await response.Content.ReadAsStringAsync());
            }
        }
    }
}
