using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using LiteDB;
using Microsoft.Extensions.DependencyInjection;
using Service.Sdk.Data;
using Service.Sdk.Interface;
using Service.Sdk.Interface.EventBus;
using Service.Sdk.Models;
using ServiceApp.Infrastructure;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
// The UTM module's assembly id: in the tests this assembly plays the launched UTM module.
[assembly: System.Runtime.InteropServices.Guid(UtmModuleIdentifiers.AssemblyId)]

namespace ServiceApp
{
    /// <summary>
    /// Test-side stand-in for the statics of the WPF App class that the linked files read.
    /// </summary>
    public static class App
    {
        public static ILoggerService Logger { get; set; } = new ServiceApp.Tests.TestLogger();
        public static List<PluginAssemblyData> Plugins { get; set; } = new();
        public static Guid ApplicationId { get; set; }
    }
}

namespace ServiceApp.Infrastructure
{
    /// <summary>
    /// Test-side stand-in for the WPF PluginManager: the tests give DynamicModuleProvider its loader.
    /// </summary>
    public static class PluginManager
    {
        public static List<PluginAssemblyData> LoadPluginsFromDirectory() =>
            throw new NotSupportedException("The WPF PluginManager is not in the test build.");
    }
}

namespace Wpf.Ui.Controls
{
    /// <summary>
    /// Test-side stand-in for the icon enum that PluginAssemblyData names.
    /// </summary>
    public enum SymbolRegular
    {
        TapSingle24
    }
}

namespace ServiceApp.Tests
{
    static class TestEnvironment
    {
        public static readonly string Home = Directory.CreateTempSubdirectory("serviceapp-home").FullName;

        /// <summary>
        /// ApplicationData, LocalApplicationData and the user profile follow these variables here,
        /// so every file the app keeps there goes to a temporary folder.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            Environment.SetEnvironmentVariable("HOME", Home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        }

        public static string AppData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    }

    sealed class TestLogger : ILoggerService
    {
        public ConcurrentQueue<string> Messages { get; } = new();

        public void Info(string message, LogStatuses status = LogStatuses.Info, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0) =>
            Messages.Enqueue(message);

        public void Error(string message, Exception exception, LogStatuses status = LogStatuses.Error, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0) =>
            Messages.Enqueue(message + ": " + exception?.Message);

        public void MeasureTime(string data, LogStatuses status = LogStatuses.MeasureTime, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0) =>
            Messages.Enqueue(data);
    }

    /// <summary>
    /// The app's config in a LiteDB file of its own, as the app keeps it.
    /// </summary>
    sealed class ConfigStore
    {
        public ConfigStore(Action<AppConfig> configure = null)
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory("serviceapp-db").FullName, "entity.db");
            Database = new DatabaseService($"Filename={path};Connection=shared");
            Repository = new AppConfigRepository(
                new DatabaseManager(Database).GetRepository<AppConfig>("serviceapp_config"), Database);
            var config = new AppConfig();
            configure?.Invoke(config);
            Repository.Save(config);
        }

        public DatabaseService Database { get; }
        public AppConfigRepository Repository { get; }
    }

    /// <summary>
    /// The file system with the user profile, and so the Downloads folder, in a folder of the test's
    /// own and a free space the test sets.
    /// </summary>
    sealed class TestFileSystem : IFileSystem
    {
        private readonly DefaultFileSystem _files = new();

        public string Profile { get; } = Directory.CreateTempSubdirectory("serviceapp-profile").FullName;
        public long FreeSpace { get; set; } = 10L * 1024 * 1024 * 1024;

        public string GetFolderPath(Environment.SpecialFolder folder) =>
            folder == Environment.SpecialFolder.UserProfile ? Profile : _files.GetFolderPath(folder);
        public long GetAvailableFreeSpace(string driveName) => FreeSpace;
        public long GetDriveTotalSize(string driveName) => 2 * FreeSpace;
        public long GetFileLength(string path) => _files.GetFileLength(path);
        public ZipArchive CreateZipArchive(string path) => _files.CreateZipArchive(path);
        public void AddFileToZipArchive(ZipArchive archive, string sourceFilePath, string entryName) => _files.AddFileToZipArchive(archive, sourceFilePath, entryName);
        public void DeleteFile(string path) => _files.DeleteFile(path);
        public void DeleteDirectory(string path, bool recursive) => _files.DeleteDirectory(path, recursive);
        public void WriteAllText(string path, string content, Encoding encoding) => _files.WriteAllText(path, content, encoding);
        public Task WriteAllTextAsync(string path, string content, Encoding encoding, CancellationToken cancellationToken = default) => _files.WriteAllTextAsync(path, content, encoding, cancellationToken);
        public void Copy(string sourceFilePath, string destinationFilePath, bool overwrite) => _files.Copy(sourceFilePath, destinationFilePath, overwrite);
        public bool FileExists(string path) => _files.FileExists(path);
        public bool DirectoryExists(string path) => _files.DirectoryExists(path);
        public void CreateDirectory(string path) => _files.CreateDirectory(path);
        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) => _files.EnumerateFiles(path, searchPattern, searchOption);
        public IEnumerable<string> EnumerateDirectories(string path) => _files.EnumerateDirectories(path);
        public DateTime GetLastWriteTimeUtc(string path) => _files.GetLastWriteTimeUtc(path);
        public DateTime GetLastWriteTime(string path) => _files.GetLastWriteTime(path);
    }

    /// <summary>
    /// Sends every request of the client to the given server on 127.0.0.1 instead of the placeholder
    /// host the code names, keeping the path.
    /// </summary>
    sealed class LoopbackHandler(Uri server) : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.RequestUri = new Uri(server, request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, cancellationToken);
        }
    }

    sealed class LoopbackClientFactory(Uri server) : IHttpClientFactory
    {
        public HttpClient CreateClient(string name) => new(new LoopbackHandler(server));
    }

    /// <summary>
    /// A server on 127.0.0.1 that answers 200 and keeps each request's method, path, authorization
    /// and body.
    /// </summary>
    sealed class RecordingServer : IDisposable
    {
        private readonly TestHelpers.LoopbackServer _server;

        public ConcurrentQueue<(string Method, string Path, string Authorization, string Body)> Requests { get; } = new();
        public Uri BaseUri => new(_server.Url);

        public RecordingServer()
        {
            _server = new TestHelpers.LoopbackServer(ServeAsync);
        }

        private async Task ServeAsync(HttpListenerContext context)
        {
            using var reader = new StreamReader(context.Request.InputStream);
            Requests.Enqueue((context.Request.HttpMethod, context.Request.Url!.AbsolutePath,
                context.Request.Headers["Authorization"], await reader.ReadToEndAsync()));
        }

        public void Dispose() => _server.Dispose();
    }

    /// <summary>
    /// The app's shared services as App.OnStartup wires them for ModuleContext: one event bus, the
    /// hub with its secret in the config, the service-system manager over it and the metrics sender.
    /// </summary>
    static class SharedContext
    {
        private static readonly Lazy<(ModuleEventBus Bus, ServiceHub Hub, ServiceSystemManager Manager)> Instance = new(() =>
        {
            var logger = new TestLogger();
            var config = new ConfigStore(c => c.ServiceSystemHubSecret = c.ServiceSystemAuthToken = "hub-secret-for-tests-0123456789");
            var bus = new ModuleEventBus();
            var hub = new ServiceHub(logger, config.Repository);
            var manager = new ServiceSystemManager(logger, hub);
            var services = new ServiceCollection()
                .AddSingleton<IModuleEventPublisher>(bus)
                .AddSingleton<IModuleEventSubscriber>(bus)
                .AddSingleton<IServiceSystemManager>(manager)
                .AddSingleton<IMetricsService>(new MetricsService(new HttpClient(), logger,
                    new ServiceControllerMetricsCollector(new ServiceApp.Services.SoftwareServices.Checkers.ServiceSystemControllerChecker(), logger)))
                .BuildServiceProvider();
            Service.Sdk.ModuleContext.Initialize(services);
            return (bus, hub, manager);
        });

        public static ModuleEventBus Bus => Instance.Value.Bus;
        public static ServiceHub Hub => Instance.Value.Hub;
        public static ServiceSystemManager Manager => Instance.Value.Manager;
    }
}
