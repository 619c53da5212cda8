using ConsoleForms;
using MvvmCross;
using ServiceApp.Core.Interfaces;
using ServiceApp.Example;

namespace FieldService.Tests
{
    /// <summary>
    /// The app started as examples/FieldService starts it (Program.Start, then the Forms start on the
    /// console platform), against the backend stand-in, with what a former run left stored.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        /// <summary>The backend and identity stand-in (stubs/FieldServiceBackend) with the example's seed.</summary>
        public FieldServiceBackend.Backend Server => server ??= new FieldServiceBackend.Backend(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        private FieldServiceBackend.Backend server;

        /// <summary>
        /// Starts the app against Server (its web pages too): signed in as the user, as a former run
        /// left it (tokens of the identity server), or on the login page for null. Unless the app was
        /// just updated, its version's update notice counts as seen.
        /// </summary>
        public void StartOnServer(string signedInUser, bool updated = false)
        {
            Environment.SetEnvironmentVariable("ApiBaseUrl", Server.Url);
            Environment.SetEnvironmentVariable("IdentityBaseUrl", Server.Url);
            foreach (var page in new[] { "disruption", "general", "marketing" })
            {
                Environment.SetEnvironmentVariable($"url_mytrumpf_{page}_info", Server.PageUrl(page));
            }
            Environment.SetEnvironmentVariable("url_mytrumpf_app_info_update", Server.PageUrl("update"));
            var app = Program.Start();
            var keyVault = Mvx.IoCProvider.Resolve<IKeyVaultService>();
            var settings = Mvx.IoCProvider.Resolve<ISettingsService>();
            foreach (var key in new[] { "OAuthToken", "OAuthRefreshToken", "OAuthIdToken", "OAuthTokenExpiry" })
            {
                keyVault.RemoveValue(key);
            }
            settings.Store("MigrationVersion", 3);
            var user = signedInUser ?? (string)Server.FindUser(Server.SignInUser)?["userId"];
            settings.Store("LastLoggedInUserName", user);
            settings.Store($"IgnoreUpdateInfo_{user}", false);
            if (updated)
            {
                settings.Delete($"LastVersionUpdateInfoCheck_{user}");
            }
            else
            {
                settings.Store($"LastVersionUpdateInfoCheck_{user}", Mvx.IoCProvider.Resolve<IAppEnvironment>().AppVersion);
            }
            if (signedInUser != null)
            {
                var (accessToken, refreshToken, idToken) = Server.IssueTokens(signedInUser);
                keyVault.SaveValue("OAuthToken", accessToken);
                keyVault.SaveValue("OAuthRefreshToken", refreshToken);
                keyVault.SaveValue("OAuthIdToken", idToken);
                keyVault.SaveValue("OAuthTokenExpiry", DateTime.UtcNow.AddSeconds(Server.TokenLifetime).ToString("O"));
                settings.Store("LastLoggedInUserCountry", (string)Server.FindUser(signedInUser)["country"]);
            }
            ConsolePlatform.Start(app);
        }

        /// <summary>Runs the command; gives what the platform's stand-ins wrote to standard output meanwhile (what they "open").</summary>
        public static string Opened(string command)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                ConsolePlatform.Execute(command);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>The view model of the page in front, once it is one of the type; the screen is the failure message.</summary>
        public static T Shown<T>() where T : class
        {
            T shown = null;
            Xunit.Assert.True(ConsolePlatform.WaitFor(_ => (shown = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => Front(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Xamarin.Forms.Application.Current.MainPage).BindingContext as T).Result) != null, 5000), ConsolePlatform.Screen());
            return shown;
        }

        private static Xamarin.Forms.Page Front(Xamarin.Forms.Page page) => page switch
        {
            Xamarin.Forms.NavigationPage navigation => Front(navigation.CurrentPage),
            Xamarin.Forms.TabbedPage tabbed => Front(tabbed.CurrentPage),
            _ => page
        };

        /// <summary>Waits until the screen holds the text; the screen is the failure message.</summary>
        public static void WaitFor(string text) => Xunit.Assert.True(ConsolePlatform.WaitFor(s => s.Contains(text), 5000), ConsolePlatform.Screen());

        public void Dispose() => server?.Dispose();
    }
}
