/*
 * Runs the sign-in flows through console commands against the host's backend and its proxy. A test
 * starts the app with a signed-in user or with none, waits for screen text, and then checks the
 * screen, the authentication service's IsLoggedIn and the requests the proxy recorded per
 * endpoint. Some tests first change the backend: the sign-in user, a page's HTML or a call's
 * state. Others make the proxy end sessions or fail the next request, to reach the refusal,
 * refresh and error paths.
 */
using System.Text.Json.Nodes;
using ConsoleForms;
using MvvmCross;
using ServiceApp.Core.Interfaces;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>
    /// The sign-in jobs from the app's start on the console platform, against the backend and
    /// identity stand-ins: log in and out, a refused login, the customer-info banner, the notice of
    /// an app update, a lost session renewed, a server fault shown.
    /// </summary>
    public class SignInJobsTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Execute returns the screen text after the command, which the asserts at 239 and 275
        /// read.
        /// </summary>
        private static string Run(string command) => ConsolePlatform.Execute(command);

        /// <summary>
        /// Resolved through the MvvmCross IoC provider on each call, so it reads the service of the
        /// app the host started.
        /// </summary>
        private static Task<bool> IsLoggedIn() => Mvx.IoCProvider.Resolve<IAuthenticationService>().IsLoggedIn();

        [Fact]
        public async Task LogInOpensTheTabsWithTheCustomersMachines()
        {
            // With no user, the app starts signed out on the login page.
            app.StartOnServer(null);
            ExampleHost.WaitFor("[Login]");

            Run("tap Login");

            ExampleHost.WaitFor("tabs: *Machines*");
            Assert.Contains("Punch 5000", ConsolePlatform.Screen());
            Assert.True(await IsLoggedIn());
            // Login makes exactly one token request, with the authorization_code grant; compare
            // refresh_token at 260.
            Assert.Equal("authorization_code", Assert.Single(app.Proxy.To("/oauth2/token")).Form["grant_type"]);
        }

        [Fact]
        public async Task ARefusedLoginTellsWhyAndStaysOnTheLoginPage()
        {
            // With newcomer as the backend's sign-in user, the login ends in the User not
            // activated alert after exactly one user-details request.
            app.Server.SignInUser = "newcomer";
            app.StartOnServer(null);
            ExampleHost.WaitFor("[Login]");

            Run("tap Login");

            ExampleHost.WaitFor("User not activated");
            Run("tap OK");
            ExampleHost.WaitFor("[Login]");
            Assert.DoesNotContain("tabs:", ConsolePlatform.Screen());
            Assert.Single(app.Proxy.To("/user/getuserdetails"));
            Assert.False(await IsLoggedIn());
        }

        [Fact]
        public async Task LogOutEndsTheSessionAtTheIdentityServer()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");

            Run("tap Settings");
            Run("item Logout");

            ExampleHost.WaitFor("[Login]");
            Assert.False(await IsLoggedIn());
            var logout = Assert.Single(app.Proxy.To("/oidc/logout"));
            // Only the hint's prefix is checked: the user name and a dot.
            Assert.StartsWith("tester.", logout.Form["id_token_hint"]);
            // Logging out makes no token request.
            Assert.Empty(app.Proxy.To("/oauth2/token"));
        }

        [Fact]
        public void TheCustomerInfoBannerTellsOfTheCurrentNoticeAndOpensIt()
        {
            lock (app.Server.Data)
            {
                // The disruption page is put in place before the start, so the banner is shown on
                // the first screen. Tapping it opens the host's URL for that page.
                app.Server.Data["pages"]["disruption"] = "<html><body>Hotline down</body></html>";
            }
            app.StartOnServer(null);
            ExampleHost.WaitFor("Current disruptions");

            var opened = ExampleHost.Opened("tap Current disruptions");

            Assert.Contains(app.PageUrl("disruption"), opened);
        }

        [Fact]
        public void TheFirstStartAfterAnUpdateShowsWhatIsNewOnce()
        {
            // Started as after an update, the app opens the update page on the first tab switch.
            // Back returns to Calls. The stored LastVersionUpdateInfoCheck, equal to the app
            // version, is what the test checks to show the page once.
            app.StartOnServer("tester", updated: true);
            ExampleHost.WaitFor("tabs:");

            Run("tab Calls");

            ExampleHost.WaitFor("web: " + app.PageUrl("update"));
            Assert.StartsWith("== Calls ==", Run("back"));
            var appVersion = Mvx.IoCProvider.Resolve<IAppEnvironment>().AppVersion;
            Assert.Equal(appVersion, Mvx.IoCProvider.Resolve<IUserSettingsService>().Get<string>("LastVersionUpdateInfoCheck"));
        }

        [Fact]
        public void AnEndedSessionIsRenewedWithTheRefreshTokenAndTheRequestRetried()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            Run("tab Calls");
            ExampleHost.WaitFor("Cutting head collision");
            // The proxy ends the sessions, so the refresh must first renew the token with
            // refresh_token and then retry the request.
            app.Proxy.EndSessions();
            lock (app.Server.Data)
            {
                // Closing case 4711001 on the server makes the state line at 259 appear only if
                // the retried request reached the backend.
                app.Server.Section("calls").OfType<JsonObject>().First(c => (string)c["sisCaseId"] == "4711001")["callState"] = "CallClosed";
            }

            Run("tap Refresh");

            ExampleHost.WaitFor("Case number 4711001 | State closed");
            Assert.Equal("refresh_token", Assert.Single(app.Proxy.To("/oauth2/token")).Form["grant_type"]);
        }

        [Fact]
        public void AServerFaultIsShownAndTheListKept()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            Run("tab Calls");
            ExampleHost.WaitFor("Cutting head collision");
            // The next getcases call answers 500. The alert shows, and OK returns to the list,
            // which still holds the old entry.
            app.Proxy.FailNext("/servicecall/getcases", 500);

            Run("tap Refresh");

            ExampleHost.WaitFor("-- alert: Connection error --");
            Assert.Contains("Cutting head collision", Run("tap OK"));
        }
    }
}
