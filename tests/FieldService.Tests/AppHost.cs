using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.IoC;
using ServiceApp.Core;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FieldService.Tests
{
    /// <summary>
    /// The app as a platform's Setup starts it: a new container with what the platform supplies,
    /// then CoreApp's registrations; the API and identity servers are a FakeBackend on 127.0.0.1.
    /// The device's folders (settings, key vault, documents) are in a temporary home.
    /// </summary>
    public sealed class AppHost : IDisposable
    {
        [ModuleInitializer]
        internal static void UseTemporaryHome()
        {
            var home = Directory.CreateTempSubdirectory("fieldservice-").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
        }

        public AppHost()
        {
            Environment.SetEnvironmentVariable("ApiBaseUrl", Backend.Url);
            Environment.SetEnvironmentVariable("IdentityBaseUrl", Backend.Url);
            var ioc = MvxIoCProvider.Initialize();
            ioc.RegisterSingleton<ILoggerFactory>(NullLoggerFactory.Instance);
            ioc.RegisterType(typeof(ILogger<>), typeof(Logger<>));
            ioc.RegisterSingleton<IDeviceInfo>(new Platform());
            ioc.RegisterSingleton<IPlatformPushService>(new Platform());
            ioc.LazyConstructAndRegisterSingleton<IAnalyticsService, Analytics>();
            new CoreApp().Initialize();
            Ioc = ioc;
            foreach (var key in new[] { "OAuthToken", "OAuthRefreshToken", "OAuthIdToken", "OAuthTokenExpiry" })
            {
                Get<IKeyVaultService>().RemoveValue(key);
            }
        }

        public FakeBackend Backend { get; } = new FakeBackend();
        public IMvxIoCProvider Ioc { get; }

        public T Get<T>() where T : class => Ioc.Resolve<T>();

        /// <summary>Signs in as a stored sign-in leaves it: a refresh token, an access token valid for an hour.</summary>
        public void StoreSignIn()
        {
            var keyVault = Get<IKeyVaultService>();
            keyVault.SaveValue("OAuthRefreshToken", "refresh");
            keyVault.SaveValue("OAuthToken", "access-0");
            keyVault.SaveValue("OAuthTokenExpiry", DateTime.UtcNow.AddHours(1).ToString("O"));
        }

        public void Dispose() => Backend.Dispose();

        private sealed class Platform : IDeviceInfo, IPlatformPushService
        {
            public string GetCountryCode() => "DE";
            public Task RegisterForPushNotifications() => Task.CompletedTask;
            public Task UnregisterForPushNotifications() => Task.CompletedTask;
        }

        private sealed class Analytics : AnalyticsService
        {
            public Analytics(ILoggerFactory loggerFactory, IAppEnvironment appEnvironment) : base(loggerFactory, appEnvironment) { }
            protected override void Configure(bool enabled) { }
            protected override void Log(string eventName, IDictionary<string, string> parameters) { }
            protected override void SetUserIdProperty(string userId) { }
            protected override void SetMachineCountUserProperty(int count) { }
            protected override void SetMachineFilterEnabledUserProperty(bool enabled) { }
        }
    }

    /// <summary>
    /// The API and identity servers on 127.0.0.1: each route answers (status, JSON body); every
    /// request is recorded. By default a session can be made: tickets and tokens are numbered.
    /// </summary>
    public sealed class FakeBackend : IDisposable
    {
        public record Request(string Path, string Authorization, string Body);

        private readonly HttpListener listener = new HttpListener();
        private int tickets, tokens;

        public FakeBackend()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Routes["/user/createticket"] = _ => (200, $"{{\"token\":\"ticket-{Interlocked.Increment(ref tickets)}\"}}");
            Routes["/oauth2/token"] = _ => (200, $"{{\"access_token\":\"access-{Interlocked.Increment(ref tokens)}\",\"refresh_token\":\"refresh\",\"id_token\":\"id\",\"expires_in\":{TokenLifetime}}}");
            Routes["/oidc/logout"] = _ => (200, "");
            Routes["/servicecall/isserviceappavailableforcountry"] = _ => (200, "{\"isServiceAppAvailable\":true}");
            Routes["/user/getuserdetails"] = _ => (200, "{\"userId\":\"tester\",\"status\":\"Activated\",\"country\":\"US\",\"language\":\"en\"}");
            Routes["/user/getcountryconfiguration"] = _ => (200, "{\"countryCode\":\"US\",\"myValdanoType\":\"None\"}");
            Routes["/user/getpreferredmachinesactive"] = _ => (200, "{\"preferredMachinesActive\":false}");
            Routes["/user/getpreferredmachines"] = _ => (200, "{\"preferredMachines\":[]}");
            Routes["/servicecall/getproducts"] = _ => (200, "[]");
            Routes["/servicecall/getsoftware"] = _ => (200, "[]");
            Routes["/servicecall/getnotificationtypes"] = _ => (200, "[]");
            _ = Serve();
        }

        public string Url { get; }
        public int TokenLifetime { get; set; } = 3600;
        public Dictionary<string, Func<Request, (int Status, string Body)>> Routes { get; } = new();
        public List<Request> Requests { get; } = new();

        public IList<Request> To(string path)
        {
            lock (Requests)
            {
                return Requests.Where(r => r.Path == path).ToList();
            }
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                var request = new Request(context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"],
                    await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                lock (Requests)
                {
                    Requests.Add(request);
                }
                var (status, body) = Routes.TryGetValue(request.Path, out var route) ? route(request) : (404, "");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
