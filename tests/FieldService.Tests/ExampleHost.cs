using ConsoleForms;
using MvvmCross;
using ServiceApp.Core.Interfaces;
using ServiceApp.Example;

namespace FieldService.Tests
{
    /// <summary>
    /// The app started as examples/FieldService starts it (Program.Start, then the Forms start on the
    /// console platform), against a FakeBackend, with what a former run left stored: a sign-in and
    /// the user's country, or nothing.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        public FakeBackend Backend { get; } = new FakeBackend();

        public void Start(string signedInCountry)
        {
            Environment.SetEnvironmentVariable("ApiBaseUrl", Backend.Url);
            Environment.SetEnvironmentVariable("IdentityBaseUrl", Backend.Url);
            var app = Program.Start();
            var keyVault = Mvx.IoCProvider.Resolve<IKeyVaultService>();
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            foreach (var key in new[] { "OAuthToken", "OAuthRefreshToken", "OAuthIdToken", "OAuthTokenExpiry" })
            {
                keyVault.RemoveValue(key);
            }
            settings.Store("MigrationVersion", 3);
            if (signedInCountry != null)
            {
                keyVault.SaveValue("OAuthRefreshToken", "refresh");
                keyVault.SaveValue("OAuthToken", "access-0");
                keyVault.SaveValue("OAuthTokenExpiry", DateTime.UtcNow.AddHours(1).ToString("O"));
                settings.Store("LastLoggedInUserCountry", signedInCountry);
                Backend.Routes["/user/getuserdetails"] = _ => (200, $"{{\"userId\":\"tester\",\"status\":\"Activated\",\"country\":\"{signedInCountry}\",\"language\":\"en\"}}");
            }
            ConsolePlatform.Start(app);
        }

        /// <summary>Waits until the screen holds the text; the screen is the failure message.</summary>
        public static void WaitFor(string text) => Xunit.Assert.True(ConsolePlatform.WaitFor(s => s.Contains(text), 5000), ConsolePlatform.Screen());

        public void Dispose() => Backend.Dispose();
    }
}
