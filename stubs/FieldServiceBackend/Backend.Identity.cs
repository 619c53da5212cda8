// Stand-in for the identity server (sign-in service): the authorization code flow with PKCE (S256),
// the token refresh and the logout; and the API's tickets, which /user/createticket (Backend.User.cs)
// makes from an access token. The browser's sign-in page is not played: the authorize request signs in
// SignInUser at once (as a browser with a stored sign-in does) and redirects to the app's callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace FieldServiceBackend
{
    public partial class Backend
    {
        private readonly Dictionary<string, (string UserId, string Challenge, string RedirectUri)> codes = new Dictionary<string, (string, string, string)>();
        private readonly Dictionary<string, (string UserId, DateTime Expiry)> accessTokens = new Dictionary<string, (string, DateTime)>();
        private readonly Dictionary<string, string> refreshTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> tickets = new Dictionary<string, string>();
        private int issued;

        /// <summary>The user the authorize request signs in (the seed's "signIn"); null: the sign-in page stays open.</summary>
        public string SignInUser
        {
            get { lock (Data) { return (string)Data["signIn"]; } }
            set { lock (Data) { Data["signIn"] = value; } }
        }

        /// <summary>Seconds an access token lives.</summary>
        private const int TokenLifetime = 3600;

        /// <summary>A stored user by id, or null.</summary>
        public JsonObject FindUser(string userId) =>
            Section("users").OfType<JsonObject>().FirstOrDefault(u => (string)u["userId"] == userId);

        private void AddIdentityRoutes()
        {
            Route("/oauth2/authorize", Authorize, authenticated: false);
            Route("/oauth2/token", Token, authenticated: false);
            Route("/oidc/logout", Logout, authenticated: false);
        }

        private Reply Authorize(Request request)
        {
            var redirectUri = request.Query["redirect_uri"];
            if (request.Query["response_type"] != "code" || request.Query["code_challenge_method"] != "S256" || string.IsNullOrEmpty(request.Query["code_challenge"]) || string.IsNullOrEmpty(redirectUri))
            {
                return Status(400, "{\"error\":\"invalid_request\"}");
            }
            if (FindUser(SignInUser) == null)
            {
                // the sign-in page: nobody signs in
                return new Reply(200, Encoding.UTF8.GetBytes("<html><body>Sign in</body></html>"), "text/html");
            }
            var code = NewValue("code");
            codes[code] = (SignInUser, request.Query["code_challenge"], redirectUri);
            return new Reply(302, Array.Empty<byte>()) { Location = $"{redirectUri}?code={Uri.EscapeDataString(code)}" };
        }

        private Reply Token(Request request)
        {
            var form = request.Form;
            string userId;
            switch (form["grant_type"])
            {
                case "authorization_code":
                    if (!codes.Remove(form["code"] ?? string.Empty, out var code) || code.RedirectUri != form["redirect_uri"] ||
                        Challenge(form["code_verifier"] ?? string.Empty) != code.Challenge)
                    {
                        return Status(400, "{\"error\":\"invalid_grant\"}");
                    }
                    userId = code.UserId;
                    break;
                case "refresh_token":
                    if (!refreshTokens.Remove(form["refresh_token"] ?? string.Empty, out userId))
                    {
                        return Status(400, "{\"error\":\"invalid_grant\"}");
                    }
                    break;
                default:
                    return Status(400, "{\"error\":\"unsupported_grant_type\"}");
            }
            return Json(NewTokens(userId));
        }

        private Reply Logout(Request request)
        {
            var userId = request.Form["id_token_hint"]?.Split('.').FirstOrDefault();
            foreach (var token in refreshTokens.Where(t => t.Value == userId).Select(t => t.Key).ToList())
            {
                refreshTokens.Remove(token);
            }
            return Status(200);
        }

        private JsonObject NewTokens(string userId)
        {
            var accessToken = NewValue("access");
            var refreshToken = NewValue("refresh");
            accessTokens[accessToken] = (userId, DateTime.UtcNow.AddSeconds(TokenLifetime));
            refreshTokens[refreshToken] = userId;
            return new JsonObject
            {
                ["access_token"] = accessToken,
                ["refresh_token"] = refreshToken,
                ["id_token"] = $"{userId}.{NewValue("id")}",
                ["token_type"] = "Bearer",
                ["scope"] = "openid offline_access",
                ["expires_in"] = TokenLifetime
            };
        }

        /// <summary>A ticket for the user of a valid access token (null when the token is unknown or expired).</summary>
        private string NewTicket(string accessToken)
        {
            if (accessToken == null || !accessTokens.TryGetValue(accessToken, out var token) || token.Expiry < DateTime.UtcNow || FindUser(token.UserId) == null)
            {
                return null;
            }
            var ticket = NewValue("ticket");
            tickets[ticket] = token.UserId;
            return ticket;
        }

        /// <summary>The user of the request's ticket: the body's token must name a ticket and agree with the Bearer header when there is one.</summary>
        private JsonObject TicketUser(Request request)
        {
            var bearer = BearerToken(request);
            var ticket = request.Headers["TbdbToken"] ?? bearer;
            if (request.Body.Length > 0 && request.Headers["TbdbToken"] == null)
            {
                ticket = (string)request.Json["token"];
                if (bearer != null && bearer != ticket)
                {
                    return null;
                }
            }
            return ticket != null && tickets.TryGetValue(ticket, out var userId) ? FindUser(userId) : null;
        }

        private static string BearerToken(Request request)
        {
            var authorization = request.Headers["Authorization"];
            return authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : null;
        }

        private string NewValue(string kind) => $"{kind}-{++issued}-{Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant()}";

        private static string Challenge(string verifier) =>
            Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
