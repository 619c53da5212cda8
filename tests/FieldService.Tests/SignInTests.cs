using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using Xunit;

namespace FieldService.Tests
{
    public class SignInTests : IDisposable
    {
        private readonly AppHost app = new AppHost();

        public void Dispose() => app.Dispose();

        private static OAuthTokenDto Token() => new OAuthTokenDto { AccessToken = "access-0", RefreshToken = "refresh", IdToken = "id-0", ExpiresIn = 3600 };

        [Fact]
        public async Task LoginOpensTheSessionAndLogoutEndsIt()
        {
            var authentication = app.Get<IAuthenticationService>();
            Assert.False(await authentication.IsLoggedIn());

            await authentication.Login(Token());

            Assert.True(await authentication.IsLoggedIn());
            Assert.Equal("ticket-1", app.Get<ISessionService>().Session.TbdbToken);
            Assert.Equal("Bearer access-0", Assert.Single(app.Backend.To("/user/createticket")).Authorization);

            await authentication.Logout();

            Assert.False(await authentication.IsLoggedIn());
            Assert.Null(app.Get<ISessionService>().Session);
            Assert.Contains("id_token_hint=id-0", Assert.Single(app.Backend.To("/oidc/logout")).Body);
        }

        [Fact]
        public async Task RefusedTicketTellsWhyAndLeavesTheUserLoggedOut()
        {
            app.Backend.Routes["/user/createticket"] = _ => (403, "\"CLIENT_UPDATE_REQUIRED\"");
            var authentication = app.Get<IAuthenticationService>();

            var refusal = await Assert.ThrowsAsync<AuthenticationException>(() => authentication.Login(Token()));

            Assert.Equal(AuthenticationExceptionType.ClientVersionTooOld, refusal.Type);
            Assert.False(await authentication.IsLoggedIn());
        }

        [Fact]
        public async Task CountryWithoutTheServiceIsRefused()
        {
            app.Backend.Routes["/servicecall/isserviceappavailableforcountry"] = _ => (200, "{\"isServiceAppAvailable\":false}");

            var refusal = await Assert.ThrowsAsync<AuthenticationException>(() => app.Get<IAuthenticationService>().Login(Token()));

            Assert.Equal(AuthenticationExceptionType.NotAvailableForCountry, refusal.Type);
            Assert.Empty(app.Backend.To("/user/getuserdetails"));
        }

        [Fact]
        public async Task ReconnectRefreshesOnlyAnExpiredToken()
        {
            app.StoreSignIn();
            var authentication = app.Get<IAuthenticationService>();

            await authentication.Reconnect();
            Assert.Empty(app.Backend.To("/oauth2/token"));

            app.Get<IKeyVaultService>().SaveValue("OAuthTokenExpiry", DateTime.UtcNow.AddMinutes(-1).ToString("O"));
            await authentication.Reconnect();

            Assert.Single(app.Backend.To("/oauth2/token"));
            Assert.Equal("Bearer access-1", app.Backend.To("/user/createticket").Last().Authorization);
        }
    }
}
