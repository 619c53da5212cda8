// Stand-in for the Xamarin.Essentials members the field-service app calls, for a host off a device
// (the served 1.8.1 build throws NotImplementedInReferenceAssemblyException for them there):
// - AppInfo and FileSystem.CacheDirectory come from the host program and its local data folder;
// - SecureStorage keeps its values in a file only the user can read, in that folder;
// - Connectivity reads the machine's network interfaces;
// - WebAuthenticator sends the authorize request itself (to a loopback address only) and reads the
//   code from the redirect to the callback URL;
// - Launcher, Browser, Email and PhoneDialer write what they would open to standard output, the
//   clipboard's text is written there too, permissions are granted, and there is no flashlight.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        private static Assembly App => Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly;

        public static string PackageName => App.GetName().Name;

        public static string VersionString => App.GetName().Version?.ToString(3) ?? "1.0.0";
    }

    public static class FileSystem
    {
        /// <summary>The app's folder in the user's local data folder (created on first use).</summary>
        internal static string AppDataDirectory => Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), AppInfo.PackageName)).FullName;

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "cache")).FullName;
    }

    public static class SecureStorage
    {
        private static readonly object Gate = new object();

        private static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (Gate)
            {
                return Task.FromResult(Load().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value ?? throw new ArgumentNullException(nameof(value));
                Save(values);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (Gate)
            {
                var values = Load();
                var removed = values.Remove(key);
                Save(values);
                return removed;
            }
        }

        private static Dictionary<string, string> Load() => File.Exists(StorePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(StorePath))
            : new Dictionary<string, string>();

        private static void Save(Dictionary<string, string> values)
        {
            // Values are written as plain JSON text, not encrypted, whereas the library keeps them
            // in the platform's keychain or keystore. On Windows no file mode is set, so the
            // folder's own permissions apply.
            File.WriteAllText(StorePath, JsonConvert.SerializeObject(values));
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(StorePath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public enum ConnectionProfile
    {
        Unknown,
        Bluetooth,
        Cellular,
        Ethernet,
        WiFi
    }

    public static class Connectivity
    {
        private static IEnumerable<NetworkInterface> Up => NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

        /// <summary>Internet while a network interface other than the loopback is up.</summary>
        public static NetworkAccess NetworkAccess => Up.Any() ? NetworkAccess.Internet : NetworkAccess.None;

        public static IEnumerable<ConnectionProfile> ConnectionProfiles => Up.Select(n => n.NetworkInterfaceType switch
        {
            NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
            NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT => ConnectionProfile.Ethernet,
            NetworkInterfaceType.Ppp or NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
            _ => ConnectionProfile.Unknown
        }).Distinct().ToList();
    }

    public class WebAuthenticatorOptions
    {
        public Uri Url { get; set; }
        public Uri CallbackUrl { get; set; }
        public bool PrefersEphemeralWebBrowserSession { get; set; }
    }

    public class WebAuthenticatorResult
    {
        /// <summary>The query and fragment parameters of the callback URL.</summary>
        public WebAuthenticatorResult(Uri callbackUrl)
        {
            foreach (var part in new[] { callbackUrl.Query, callbackUrl.Fragment }.Where(p => p.Length > 1))
            {
                var values = HttpUtility.ParseQueryString(part.Substring(1));
                foreach (var key in values.AllKeys.Where(k => k != null))
                {
                    Properties[key] = values[key];
                }
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public static class WebAuthenticator
    {
        /// <summary>
        /// Requests the authorize URL (whose sign-in page answers at once, as after a stored sign-in)
        /// and returns the parameters of the redirect to the callback URL.
        /// </summary>
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions options)
        {
            if (!options.Url.IsLoopback)
            {
                throw new InvalidOperationException($"Only a loopback identity server is reached from here, not {options.Url.Host}");
            }
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
            using var response = await client.GetAsync(options.Url);
            var location = response.Headers.Location;
            if (location == null || !location.AbsoluteUri.StartsWith(options.CallbackUrl.AbsoluteUri.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
            {
                throw new TaskCanceledException($"The identity server did not redirect to the callback ({(int)response.StatusCode})");
            }
            return new WebAuthenticatorResult(location);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Launcher
    {
        /// <summary>
        /// Gives true for any absolute URI, whereas the library asks the platform whether some app
        /// can handle it.
        /// </summary>
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri.IsAbsoluteUri);

        /// <summary>
        /// Always reports success after writing the URI out, whereas the library's result tells
        /// whether an app opened it.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri) => Task.FromResult(Platform.Open("app", uri.AbsoluteUri));
    }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored here; in the library it chooses between an in-app browser and
        /// the external one.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Task.FromResult(Platform.Open("browser", uri.AbsoluteUri));
    }

    public class EmailMessage
    {
        public EmailMessage(string subject, string body, params string[] to)
        {
            Subject = subject;
            Body = body;
            To = to.ToList();
        }

        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message) =>
            Task.FromResult(Platform.Open("e-mail", $"to {string.Join(", ", message.To)}: {message.Subject}{Environment.NewLine}{message.Body}"));
    }

    public static class PhoneDialer
    {
        public static void Open(string number) => Platform.Open("phone", number);
    }

    public static class Clipboard
    {
        public static Task SetTextAsync(string text)
        {
            Console.WriteLine($"[clipboard] {text}");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Only Granted exists here, whereas the library's enum also has Denied, Restricted and other
    /// states, so callers' checks never see them from this stub.
    /// </summary>
    public enum PermissionStatus
    {
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public static class Flashlight
    {
        public static Task TurnOnAsync() => throw new FeatureNotSupportedException("This machine has no flashlight");

        public static Task TurnOffAsync() => throw new FeatureNotSupportedException("This machine has no flashlight");
    }

    internal static class Platform
    {
        internal static bool Open(string what, string target)
        {
            Console.WriteLine($"[open {what}] {target}");
            return true;
        }
    }
}
