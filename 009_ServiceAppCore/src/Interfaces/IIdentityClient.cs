/*
 * OAuth code-flow client that generates a verification code and builds the authorization URI from
 * a challenge and device id. It exchanges code and verifier for tokens, refreshes tokens, and logs
 * out with an ID token.
 */
using System;
using System.Threading.Tasks;
using ServiceApp.Core.Dtos.Incoming;

namespace ServiceApp.Core.Interfaces
{
    public interface IIdentityClient
    {
        string GenerateVerificationCode();
        Uri CodeRequestUrl(string challenge, string deviceId);
        Task<OAuthTokenDto> TokenRequest(string code, string verifier, string deviceId);
        Task<OAuthTokenDto> RefreshTokenRequest(string refreshToken);
        Task LogoutRequest(string idToken);
    }
}
