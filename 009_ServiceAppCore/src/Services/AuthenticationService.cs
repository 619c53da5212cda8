/*
 * Manages the app's OAuth sign-in state. It keeps the access, refresh and id tokens plus the
 * expiry time in the key vault under four fixed keys, and opens the API session from the stored
 * access token. Login stores the tokens and then opens the session. Reconnect refreshes the tokens
 * when they have expired or when forced, reopens the session, and retries once with a forced
 * refresh after a non-success status. Logout unregisters push, clears the session and the tokens,
 * then calls the identity provider.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Services
{
    public class AuthenticationService : IAuthenticationService
    {
        private readonly IIdentityClient identityClient;
        private readonly IKeyVaultService keyVaultService;
        private readonly IPushService pushService;
        private readonly ISessionService sessionService;
        private readonly IAnalyticsService analyticsService;
        private readonly ILogger<AuthenticationService> logger;

        public AuthenticationService(
            IIdentityClient identityClient,
            IKeyVaultService keyVaultService,
            IPushService pushService,
            ISessionService sessionService,
            IAnalyticsService analyticsService,
            ILogger<AuthenticationService> logger)
        {
            this.identityClient = identityClient;
            this.keyVaultService = keyVaultService;
            this.pushService = pushService;
            this.sessionService = sessionService;
            this.analyticsService = analyticsService;
            this.logger = logger;
        }

        /// <summary>
        /// Stores the tokens before opening the session because InitializeApiSession reads the
        /// access token back from the key vault. If the API rejects the session, every stored token
        /// is removed again, so IsLoggedIn stays false. A refused user (not activated, a country
        /// without the app) ends the session too.
        /// </summary>
        public async Task Login(OAuthTokenDto oAuthToken)
        {
            try
            {
                StoreToken(oAuthToken);

                await InitializeApiSession();

                // Push registration is started on the thread pool and not awaited, so Login
                // returns without waiting for it and an exception from it never reaches the catch
                // blocks below.
                _ = Task.Run(pushService.RegisterForPushNotifications);

                analyticsService.LogEvent(AnalyticsConstants.Events.Login);
            }
            catch (ApiException e)
            {
                // Tokens are removed for every ApiException, including ones that are rethrown
                // unchanged, so a failed login leaves no refresh token behind.
                RemoveToken();

                if (e.Type != ApiExceptionType.StatusCodeWasNotSuccess)
                {
                    throw;
                }

                // Only a non-success HTTP status is turned into an AuthenticationException, with
                // its type derived from the ApiException. This new exception goes straight to the
                // caller, because the AuthenticationException handler below only sees exceptions
                // thrown inside the try block.
                throw new AuthenticationException(AuthenticationException.FetchAuthenticationExceptionTypeFromApiException(e));
            }
            catch (AuthenticationException)
            {
                // Here the session is destroyed as well as the tokens before the exception is
                // rethrown unchanged.
                sessionService.DestroySession();
                RemoveToken();
                throw;
            }
        }

        public async Task Logout()
        {
            // Unregistering happens first, while the session and tokens still exist, and is
            // skipped when no refresh token is stored.
            if (await IsLoggedIn())
            {
                await pushService.UnregisterForPushNotifications();
            }

            // The id token is read before RemoveToken deletes it, because the identity logout
            // below needs it.
            string idToken = await keyVaultService.GetValue("OAuthIdToken");

            sessionService.DestroySession();
            RemoveToken();

            // The identity logout runs last, after the local session and tokens are already
            // cleared.
            await Task.Run(() => LogoutIdToken(idToken));
        }

        /// <summary>
        /// Catches every exception, logs it and reports it to App Center Crashes instead of
        /// rethrowing, so Logout finishes even when this call fails.
        /// </summary>
        private async Task LogoutIdToken(string idToken)
        {
            try
            {
                await identityClient.LogoutRequest(idToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error when logging out id token");
                Crashes.TrackError(e);
            }
        }

        public async Task Reconnect(bool force = false)
        {
            // Only checks that a refresh token is stored; whether the access token is still
            // unexpired is decided in TryRefreshOAuthToken.
            if (!await IsLoggedIn())
            {
                throw new SessionInvalidException();
            }

            try
            {
                // Without force, a still-valid access token is reused and only the session is
                // recreated.
                await TryRefreshOAuthToken(force);

                await InitializeApiSession();
            }
            catch (ApiException apiException)
            {
                // Other ApiException types pass through unchanged, and so does any non-API
                // exception such as SessionInvalidException from the refresh step; unlike Login,
                // Reconnect leaves the stored tokens in place.
                if (apiException.Type != ApiExceptionType.StatusCodeWasNotSuccess)
                {
                    throw;
                }

                // Recursion goes one level deep at most. The first call, with force false, can
                // fail while the token still looks valid; the retry passes force true, so a fresh
                // token is fetched, and a second non-success status ends here.
                if (force)
                {
                    // this is already a retry - login failed
                    throw new AuthenticationException(AuthenticationException.FetchAuthenticationExceptionTypeFromApiException(apiException));
                }

                // retrying with a force refresh
                await Reconnect(true);
            }
        }

        /// <summary>
        /// Takes the token from the key vault rather than as a parameter, so it uses whatever
        /// StoreToken last wrote.
        /// </summary>
        private async Task InitializeApiSession()
        {
            string oauthToken = await keyVaultService.GetValue("OAuthToken");
            await sessionService.CreateSession(oauthToken);
        }

        /// <summary>
        /// Looks only at whether the refresh token is present, not at the expiry, so an expired
        /// token still counts as logged in until Logout or a failed Login removes it.
        /// </summary>
        public Task<bool> IsLoggedIn()
        {
            return keyVaultService.HasValue("OAuthRefreshToken");
        }

        private async Task TryRefreshOAuthToken(bool force)
        {
            // Returns early only when the stored expiry lies in the future and no refresh is
            // forced.
            if (await StoredTokenIsValid() && !force)
            {
                return;
            }

            string refreshToken = null;

            if (await keyVaultService.HasValue("OAuthRefreshToken"))
            {
                refreshToken = await keyVaultService.GetValue("OAuthRefreshToken");
            }

            // A missing refresh token ends in SessionInvalidException without any call to the
            // identity client.
            if (refreshToken == null)
            {
                throw new SessionInvalidException();
            }

            OAuthTokenDto oAuthToken = await identityClient.RefreshTokenRequest(refreshToken);

            // The response replaces all four stored values, including the id token that Logout
            // later sends.
            StoreToken(oAuthToken);
        }

        private async Task<bool> StoredTokenIsValid()
        {
            string tokenExpiry = await keyVaultService.GetValue("OAuthTokenExpiry");

            // A missing or empty expiry counts as expired, which makes the caller refresh.
            if (string.IsNullOrEmpty(tokenExpiry))
            {
                return false;
            }

            // RoundtripKind keeps the kind that the "O" string records, and ParseExact throws
            // FormatException for any other layout.
            DateTime expiry = DateTime.ParseExact(tokenExpiry,
                "O",
                CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind);

            // DateTime comparison uses ticks only and does not convert between UTC and local
            // kinds.
            return DateTime.UtcNow < expiry;
        }

        private void StoreToken(OAuthTokenDto token)
        {
            keyVaultService.SaveValue("OAuthToken", token.AccessToken);
            keyVaultService.SaveValue("OAuthRefreshToken", token.RefreshToken);
            keyVaultService.SaveValue("OAuthIdToken", token.IdToken);
            // Saved in the round-trip "O" format that StoredTokenIsValid parses back.
            keyVaultService.SaveValue("OAuthTokenExpiry", token.Expires.ToString("O"));
        }

        private void RemoveToken()
        {
            // Removing the refresh token is what makes IsLoggedIn return false.
            keyVaultService.RemoveValue("OAuthToken");
            keyVaultService.RemoveValue("OAuthRefreshToken");
            keyVaultService.RemoveValue("OAuthIdToken");
            keyVaultService.RemoveValue("OAuthTokenExpiry");
        }
    }
}
