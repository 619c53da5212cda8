using System.Runtime.CompilerServices;
using ConsoleForms;
using MvvmCross;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Interfaces;
using ServiceApp.Example;
using TestHelpers;
using Xamarin.Essentials;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FieldService.Tests
{
    /// <summary>
    /// The app started as examples/FieldService starts it (Program.Start, then the Forms start on the
    /// console platform), against the backend stand-in, with what a former run left stored. The
    /// device's folders (settings, key vault, documents) are in a temporary home.
    /// </summary>
    public sealed class ExampleHost : IDisposable
    {
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            var home = Directory.CreateTempSubdirectory("fieldservice-").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
        }

        /// <summary>The backend and identity stand-in (stubs/FieldServiceBackend) with the example's seed.</summary>
        public FieldServiceBackend.Backend Server => server ??= new FieldServiceBackend.Backend(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        /// <summary>The app's way to Server, which records what the app asks.</summary>
        public BackendProxy Proxy => proxy ??= new BackendProxy(Server.Url);

        private FieldServiceBackend.Backend server;
        private BackendProxy proxy;

        /// <summary>
        /// Starts the app against Server (its web pages too): signed in as the user, as a former run
        /// left it (tokens of the identity server), or on the login page for null. Unless the app was
        /// just updated, its version's update notice counts as seen.
        /// </summary>
        public void StartOnServer(string signedInUser, bool updated = false) => ConsolePlatform.Start(Prepare(signedInUser, updated));

        /// <summary>All of StartOnServer but the start of the Forms app: its services, for the tests of what the jobs rest on.</summary>
        public ServiceApp.Core.App Prepare(string signedInUser, bool updated = false)
        {
            Environment.SetEnvironmentVariable("ApiBaseUrl", Proxy.Url);
            Environment.SetEnvironmentVariable("IdentityBaseUrl", Proxy.Url);
            foreach (var page in new[] { "disruption", "general", "marketing" })
            {
                Environment.SetEnvironmentVariable($"url_mytrumpf_{page}_info", PageUrl(page));
            }
            Environment.SetEnvironmentVariable("url_mytrumpf_app_info_update", PageUrl("update"));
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
                var token = SignIn(signedInUser);
                keyVault.SaveValue("OAuthToken", token.AccessToken);
                keyVault.SaveValue("OAuthRefreshToken", token.RefreshToken);
                keyVault.SaveValue("OAuthIdToken", token.IdToken);
                keyVault.SaveValue("OAuthTokenExpiry", token.Expires.ToString("O"));
                settings.Store("LastLoggedInUserCountry", (string)Server.FindUser(signedInUser)["country"]);
                lock (Proxy.Requests)
                {
                    Proxy.Requests.Clear();
                }
            }
            return app;
        }

        /// <summary>The identity server's tokens for the user, by the code flow that the login page runs.</summary>
        public OAuthTokenDto SignIn(string user)
        {
            Server.SignInUser = user;
            var identity = Get<IIdentityClient>();
            var verifier = identity.GenerateVerificationCode();
            var redirect = WebAuthenticator.AuthenticateAsync(new WebAuthenticatorOptions { Url = identity.CodeRequestUrl(verifier, "tests"), CallbackUrl = new Uri("com.valdano.serviceapp://authorize") }).Result;
            return identity.TokenRequest(redirect.Properties["code"], verifier, "tests").Result;
        }

        /// <summary>The address of one of Server's web pages (customer information, update notes).</summary>
        public string PageUrl(string name) => $"{Proxy.Url}info/{name}";

        public T Get<T>() where T : class => Mvx.IoCProvider.Resolve<T>();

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
            Xunit.Assert.True(Poll.Until(() => (shown = Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => Front(Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.LastOrDefault() ?? Xamarin.Forms.Application.Current.MainPage).BindingContext as T).Result) != null, 5000), ConsolePlatform.Screen());
            return shown;
        }

        private static Xamarin.Forms.Page Front(Xamarin.Forms.Page page) => page switch
        {
            Xamarin.Forms.NavigationPage navigation => Front(navigation.CurrentPage),
            Xamarin.Forms.TabbedPage tabbed => Front(tabbed.CurrentPage),
            _ => page
        };

        /// <summary>Waits until the screen holds the text; the screen is the failure message.</summary>
        public static void WaitFor(string text) => Xunit.Assert.True(Poll.Until(() => ConsolePlatform.Screen().Contains(text), 5000), ConsolePlatform.Screen());

        public void Dispose()
        {
            proxy?.Dispose();
            server?.Dispose();
        }
    }
}
