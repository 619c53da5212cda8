/*
 * Bootstraps the WPF application from a custom Main. Velopack hooks run first, then plugins are
 * restored from backup and any silent installs requested on the command line are performed. A
 * single-instance guard then admits one primary process, and plugins are loaded before the App
 * runs. OnStartup builds the generic host from core services, the services each loaded plugin
 * contributes, and the software checkers and providers. It then persists startup arguments, the
 * IsWrf flag and the application id, launches modules, replaces the bootstrap logger and shows or
 * hides the main window. Main must fill the static Plugins and _startupCmdLine before app.Run,
 * because OnStartup reads them; OnExit stops and disposes the host.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using NuGet.Versioning;
using ServiceApp.Infrastructure;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Services;
using ServiceApp.Services.Diagnostics;
using ServiceApp.Services.SoftwareServices;
using ServiceApp.Services.SoftwareServices.Checkers;
using ServiceApp.Services.SoftwareServices.Providers;
using ServiceApp.Tools;
using ServiceApp.ViewModels.Pages;
using ServiceApp.ViewModels.Windows;
using ServiceApp.Views.Pages;
using ServiceApp.Views.Windows;
using Service.Sdk;
using Service.Sdk.Data;
using Service.Sdk.Interface;
using Service.Sdk.Interface.EventBus;
using Service.Sdk.Models;
using Service.Sdk.Models.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Velopack;
using Wpf.Ui;
using Wpf.Ui.Controls;
using Wpf.Ui.DependencyInjection;
using Wpf.Ui.Tray;
using Wpf.Ui.Tray.Controls;
using MouseButton = System.Windows.Input.MouseButton;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace ServiceApp;

public partial class App
{
    /// <summary>
    /// Assigned only inside OnStartup, so Services and anything resolving through it cannot be used
    /// from Main before app.Run.
    /// </summary>
    private static IHost _host;
    public static IServiceProvider Services => _host.Services;

    /// <summary>
    /// Filled in Main by LoadAndProcessModules before app.Run; OnStartup adds every plugin's
    /// ModuleServices to the container and later launches the same list.
    /// </summary>
    public static List<PluginAssemblyData> Plugins { get; set; } = new List<PluginAssemblyData>();

    /// <summary>
    /// Starts as a BootstrapLogger so Main can log before any container exists; OnStartup replaces
    /// it with the container's ILoggerService once modules have launched.
    /// </summary>
    public static Service.Sdk.Interface.ILoggerService Logger { get; set; } = new BootstrapLogger();

    /// <summary>
    /// Created first in Main and shared by the Velopack callbacks, plugin backup restore and the
    /// installed/portable check.
    /// </summary>
    public static VelopackLocator Locator { get; set; }

    /// <summary>
    /// Used on first run to scale modules; its collected ModuleInformationEvents are published
    /// later in OnStartup once the module event publisher exists.
    /// </summary>
    public static ScaleTools ScaleTools { get; set; } = new ScaleTools();


    /// <summary>
    /// Сингл-инстанс приложения
    /// </summary>
    private static SingleInstanceManager _instanceManager;

    /// <summary>
    /// Данные о запуске приложения через коммандную строку (аргументы)
    /// </summary>
    private static StartupCommandLineArgs _startupCmdLine;

    /// <summary>
    /// Guid, полученный из базы данных или сгенерированный: идентификатор приложения. 
    /// </summary>
    public static Guid ApplicationId { get; set; }

    /// <summary>
    /// Сырка строки аргументов запуска
    /// </summary>
    private static string _startupArgsRaw = string.Empty;

    /// <summary>
    /// 64битная система?
    /// </summary>
    public static bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;

    /// <summary>
    /// Является ли устройство с признаком WRF
    /// </summary>
    public static bool IsWrf { get; set; } = false;

    /// <summary>
    /// WPF requires the UI thread to be single-threaded apartment, and this custom Main is the
    /// thread the App runs on.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
        Locator = new VelopackLocator();
        // Set by the OnFirstRun callback during Run() below and read afterwards to decide whether
        // modules get scaled.
        bool firstRun = false;

        // Auto-apply is disabled, so a downloaded update is not installed at startup; the install,
        // update and uninstall callbacks only fire when Velopack invokes the matching hook.
        VelopackApp.Build()
            .SetLocator(Locator)
            .SetAutoApplyOnStartup(false)
            .OnFirstRun(x => { firstRun = true; })
            .OnAfterInstallFastCallback(v => { SystemTools.AddToStartup(); })
            .OnAfterUpdateFastCallback(v =>
            {
                // Startup registration is repeated after each update, and the updated version is
                // handed to the backup manager so plugins can be restored for it.
                SystemTools.AddToStartup();
                PluginBackupManager.MarkLegacyRestoreCandidate(Locator, v!.ToString());
            })
            .OnBeforeUninstallFastCallback(v =>
            {
                // The cleanup helper is started before startup registration is removed.
                SystemTools.StartElevatedServiceCleanupHelper();
                SystemTools.RemoveFromStartup();
            })
            .Run();

        Logger.Info("Запуск приложения...");

        // Restore runs before anything else loads plugins; any exception is reported and the
        // process exits with code 1 instead of starting with a partial plugin set.
        if (!TryRestorePluginsBeforeStartup(
                () => PluginBackupManager.RestorePlugins(Locator),
                ex => StartupRestoreDiagnostics.Report(
                    ex,
                    (message, failure) => Logger.Error(message, failure))))
        {
            Environment.ExitCode = 1;
            return;
        }

        // Callback given to the single-instance manager: when another launch signals this process,
        // it brings the main window back on the UI thread.
        void ShowMainFromSecondInstance()
        {
            System.Windows.Application.Current?.Dispatcher?.Invoke(() =>
            {
                // Does nothing if the resolved navigation window is not a MainWindow.
                if (Services?.GetService(typeof(INavigationWindow)) is not MainWindow mainWindow) return;
                mainWindow.Show();
                // Show alone would leave a minimized window minimized, so the state is reset to
                // Normal before activating.
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Activate();
            });
        }

        if (firstRun)
        {
            // Blocks on the async scaling because Main is synchronous; the outcome only chooses
            // which message is logged.
            Logger.Info(ScaleTools.TryScaleModules().Result
                ? "Масштабирование модулей для сервисного приложения успешно завершено"
                : "Не удалось масштабировать модули для сервисного приложения");
        }

        // Runs on every start of an installed, non-portable copy, so a removed startup entry is
        // recreated.
        if (Locator.CurrentlyInstalledVersion != null && !Locator.IsPortable)
        {
            SystemTools.AddToStartup();
        }

        var cmdLine = StartupCommandLineArgs.Parse(args);
        Logger.Info("CommandLine: " + Environment.CommandLine);
        Logger.Info("Аргументы (args): " + string.Join(" ", args));

        // Captures the flag before the install attempt below can overwrite cmdLine.InstallUtm; the
        // single-instance check receives this original value.
        bool isInstallUtm = cmdLine.InstallUtm;
        _startupCmdLine = cmdLine;
        // Kept raw so OnStartup can compare it with the arguments stored from the previous start.
        _startupArgsRaw = string.Join(" ", args);
        LogStartupScenario(cmdLine);

        // Read directly through DatabaseHelper because the DI container and its repositories do
        // not exist yet.
        var appConfig = DatabaseHelper.GetAppConfig();
        // Each setting falls back to a built-in default when UpdateConfig or the value is missing.
        var updater = new ApplicationUpdater(
            appConfig.UpdateConfig?.UpdateUrl ?? "https://updates.example/updates/app/windows-service-app/",
            appConfig.UpdateConfig?.UpdateCheckInterval ?? 600_000, Logger);

        // Started before the single-instance check, so it also runs in a launch that will exit
        // below.
        updater.Start();

        // Service-only mode performs the silent install and leaves Main without creating any UI.
        if (cmdLine.IsInstallServiceOnly)
        {
            cmdLine.InstallService = !EnsureServiceInstalledSilent();
            return;
        }

        if (cmdLine.InstallUtm)
        {
            // The installer returns true on success, so the flag stays true only when installation
            // failed; startup continues either way.
            cmdLine.InstallUtm = !UtmModuleSilentInstaller.TryInstallOrUpdateUtmModule(Logger);
            if (cmdLine.InstallUtm)
            {
                Logger.Info(
                    "Установка модуля УТМ завершилась с предупреждениями или ошибкой; запуск продолжается при наличии модулей.");
            }
        }

        if (cmdLine.InstallService)
        {
            // Same negation: after a successful install InstallService becomes false.
            cmdLine.InstallService = !EnsureServiceInstalledSilent();
        }

        // Exact, case-sensitive match on a single argument; "--WRF" or "--wrf=1" do not set the
        // flag.
        IsWrf = args.Contains("--wrf");

        var instanceManager = new SingleInstanceManager();
        // A false result means another process is primary, and this launch exits without creating
        // the App.
        if (!instanceManager.TryEnterAsPrimaryInstance(isInstallUtm, ShowMainFromSecondInstance))
        {
            Logger.Info("Приложение уже запущено. Завершение нового экземпляра.");
            return;
        }

        // Stored statically so the instance can be released after app.Run returns.
        _instanceManager = instanceManager;

        var app = new App();
        app.InitializeComponent();
        // The pipe server starts only after InitializeComponent, so a later launch can reach this
        // process only once the App object exists.
        instanceManager.StartPipeServer(ShowMainFromSecondInstance);

        // init extensions
        Plugins = PluginManager.LoadAndProcessModules();

        // Blocks until the application shuts down; OnStartup and OnExit run inside this call.
        app.Run();

        // Releases the primary-instance claim so a later launch can become primary.
        _instanceManager?.Release();
    }

    /// <summary>
    /// Returns true when restore completes; any exception goes to logFailure and the method returns
    /// false, so a failure never escapes to the caller.
    /// </summary>
    internal static bool TryRestorePluginsBeforeStartup(Action restore, Action<Exception> logFailure)
    {
        try
        {
            restore();
            return true;
        }
        catch (Exception ex)
        {
            logFailure(ex);
            return false;
        }
    }

    /// <summary>
    /// Checks are ordered from most to least specific: with both InstallUtm and InstallService set,
    /// only the combined description is logged, and with neither set the normal-launch text is
    /// used.
    /// </summary>
    private static void LogStartupScenario(StartupCommandLineArgs cmdLine)
    {
        string scenario;
        if (cmdLine.InstallUtm && cmdLine.InstallService)
        {
            scenario =
                "установка модуля УТМ до загрузки плагинов, при необходимости передача роли основного экземпляра " +
                "новому процессу, затем установка и запуск службы SAControllerService";
        }
        else if (cmdLine.InstallUtm)
        {
            scenario =
                "установка модуля УТМ до загрузки плагинов и основной экземпляр (при необходимости — завершение предыдущего экземпляра)";
        }
        else if (cmdLine.InstallService)
        {
            scenario =
                "только установка или проверка службы SAControllerService без смены основного экземпляра приложения " +
                "(при уже запущенном ServiceApp новый процесс завершится после операции)";
        }
        else
        {
            scenario = "обычный запуск пользовательского приложения";
        }

        Logger.Info("Выбранный сценарий запуска: " + scenario);
    }

    /// <summary>
    /// Compares the current start with the values saved last time and then always overwrites them.
    /// For example, stored "--minimized" against current "" logs a change, and the next start
    /// compares against "".
    /// </summary>
    private static void PersistAndCheckStartupArgumentsInDataBase(
        IAppConfigRepository configRepository,
        StartupCommandLineArgs cmdLine,
        string currentRawArgs)
    {
        var appConfig = configRepository.Load();
        // Ordinal comparison, so a stored null and a current empty string count as a change.
        bool changed =
            !string.Equals(appConfig.LastStartupArgsRaw, currentRawArgs, StringComparison.Ordinal) ||
            appConfig.LastStartupInstallUtm != cmdLine.InstallUtm ||
            appConfig.LastStartupInstallService != cmdLine.InstallService;

        if (changed)
        {
            Logger.Info(
                $"Аргументы запуска изменились относительно прошлого старта. " +
                $"Было: '{appConfig.LastStartupArgsRaw}', installutm={appConfig.LastStartupInstallUtm}, installservice={appConfig.LastStartupInstallService}. " +
                $"Стало: '{currentRawArgs}', installutm={cmdLine.InstallUtm}, installservice={cmdLine.InstallService}.");
        }
        else
        {
            Logger.Info("Аргументы запуска совпадают с предыдущим стартом.");
        }

        appConfig.LastStartupArgsRaw = currentRawArgs;
        appConfig.LastStartupInstallUtm = cmdLine.InstallUtm;
        appConfig.LastStartupInstallService = cmdLine.InstallService;
        configRepository.Save(appConfig);
    }

    /// <summary>
    /// Builds the controller service by hand with a null third argument because it runs from Main,
    /// before the host and its container exist.
    /// </summary>
    private static bool EnsureServiceInstalledSilent()
    {
        Logger.Info("Установка или проверка службы SAControllerService (тихий режим, без UI)...");

        var systemControllerService =
            new ServiceSystemControllerService(new ServiceSystemControllerChecker(), Logger, null);

        // Blocks on the async call; GetAwaiter().GetResult() rethrows the original exception
        // rather than wrapping it in an AggregateException.
        var result = systemControllerService.EnsureInstalledAndRunningSilentAsync().GetAwaiter().GetResult();

        Logger.Info(
            result
                ? "Служба SAControllerService: операция завершена успешно."
                : "Служба SAControllerService: операция завершена с ошибкой.");

        // True means installed and running; Main negates this to decide whether the install flag
        // stays set.
        return result;
    }

    /// <summary>
    /// Runs inside app.Run after Main has loaded plugins and stored the command line.
    /// </summary>
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        // Handlers are attached first so failures while building the host are also logged.
        SetupExceptionsHandlers();

        _host = Host.CreateDefaultBuilder()
            .ConfigureServices((context, services) =>
            {
                services.AddSingleton<IConfiguration>(context.Configuration);

                services.AddSingleton<ISentryService, SentryService>();

                var dbPath = DatabaseHelper.GetDbPath();
                services.AddSingleton<IDatabaseService>(
                    new DatabaseService($"Filename={dbPath};Connection=shared"));
                services.AddSingleton<IDatabaseManager, DatabaseManager>();

                // Config and metrics live in separate named collections of the same database.
                services.AddSingleton<IDatabaseRepository<AppConfig>>(sp =>
                    sp.GetRequiredService<IDatabaseManager>().GetRepository<AppConfig>("serviceapp_config"));
                services.AddSingleton<IAppConfigRepository, AppConfigRepository>();

                services.AddSingleton<IDatabaseRepository<AppMetrics>>(sp =>
                    sp.GetRequiredService<IDatabaseManager>().GetRepository<AppMetrics>("serviceapp_metrics"));
                services.AddSingleton<IAppMetricRepository, AppMetricRepository>();

                services.AddSingleton<IApplicationParamsManager, ApplicationParamsManager>();

                services.AddNavigationViewPageProvider();
                services.AddHostedService<ApplicationHostService>();

                // Регистрируем ModulesUpdateService и как конкретный класс, и как интерфейс
                services.AddSingleton<ModulesUpdateService>();
                // The interface and the hosted-service registrations both resolve the concrete
                // singleton, so the host runs the same instance other services receive; a plain
                // AddHostedService would construct a second one.
                services.AddSingleton<IModulesUpdateService>(sp =>
                    sp.GetRequiredService<ModulesUpdateService>());
                services.AddHostedService<ModulesUpdateService>(sp =>
                    sp.GetRequiredService<ModulesUpdateService>());

                services.AddSingleton<IThemeService, ThemeService>();
                services.AddSingleton<ITaskBarService, TaskBarService>();
                services.AddSingleton<INavigationService, NavigationService>();
                services.AddSingleton<ISnackbarService, SnackbarService>();

                // Main window with navigation
                services.AddSingleton<INavigationWindow, MainWindow>();
                services.AddSingleton<MainWindowViewModel>();

                // Tray services
                services.AddSingleton<INotifyIconService, NotifyIconService>();

                services.AddSingleton<DefaultPageViewModel>();
                services.AddSingleton<DefaultPage>();

                services.AddSingleton<IPluginConfigPathResolver, PluginConfigPathResolver>();
                services.AddSingleton<IFileSystem, DefaultFileSystem>();
                services.AddSingleton<ISystemInfoProvider, SystemInfoProvider>();
                services.AddSingleton<IServiceStatusProvider, ServiceStatusProvider>();
                services.AddSingleton<IMetricsSnapshotProvider, MetricsSnapshotProvider>();
                services.AddSingleton<IUtmDiagnosticsClient, UtmDiagnosticsClient>();
                services.AddSingleton<IDiagnosticsExportService, DiagnosticsExportService>();

                services.AddSingleton<IPluginsDataService, PluginsDataService>();
                services.AddSingleton<ModuleEventBus>();
                // Publisher and subscriber resolve to one ModuleEventBus, so events published
                // through one interface reach handlers registered through the other.
                services.AddSingleton<IModuleEventPublisher>(sp => sp.GetRequiredService<ModuleEventBus>());
                services.AddSingleton<IModuleEventSubscriber>(sp => sp.GetRequiredService<ModuleEventBus>());
                services.AddSingleton<IServiceAppIdProvider, StubServiceAppIdProvider>();
                services.AddSingleton<LegalEntityRegistryService>();
                // Same pattern: the hosted service is the registered singleton, not a new
                // instance.
                services.AddHostedService(sp => sp.GetRequiredService<LegalEntityRegistryService>());

                services.AddSingleton<ILoggerService, LoggerService>();

                services.AddSingleton<IOverlayService, OverlayService>();
                services.AddSingleton<IContentDialogService, ContentDialogService>();
                services.AddSingleton<ServiceHub>();
                services.AddSingleton<IServiceSystemManager, ServiceSystemManager>();

                services.AddHttpClient<IMetricsService, MetricsService>();

                services.AddSingleton<IServiceAppMetricsManager, ServiceAppMetricsManager>();

                // Adds every service descriptor contributed by each loaded plugin; this is why
                // Plugins must be loaded in Main before app.Run.
                foreach (var module in Plugins.SelectMany(x => x.ModuleServices))
                {
                    services.Add(module);
                }

                services.AddSingleton<IServiceAppPluginService, PluginService>();
                services.AddSingleton<IRutokenService, RutokenService>();
                services.AddSingleton<Interfaces.ICryptoProLicenseStore, CryptoProLicenseStore>();
                services.AddSingleton<Interfaces.ICryptoProRegistryReader, CryptoProRegistryReader>();
                services.AddSingleton<Interfaces.ICryptoProService, CryptoProService>();
                services.AddSingleton<ISabyService, SabyService>();

                services.AddSingleton<IikoFrontChecker>();
                services.AddSingleton<CryptoProCspChecker>();
                services.AddSingleton<CryptoProBrowserPluginChecker>();
                services.AddSingleton<SabyPluginChecker>();
                services.AddSingleton<RutokenDriverChecker>();
                services.AddSingleton<IikoMarkingPluginsChecker>();
                services.AddSingleton<ServiceSystemControllerChecker>();

                services.AddSingleton<IServiceSystemControllerService, ServiceSystemControllerService>();

                // All providers are registered under the same interface, so consumers resolving
                // IEnumerable<ISoftwareProvider> receive every one in this order.
                services.AddSingleton<ISoftwareProvider, IikoFrontProvider>();
                services.AddSingleton<ISoftwareProvider, CryptoProProvider>();
                services.AddSingleton<ISoftwareProvider, CryptoProBrowserPluginProvider>();
                services.AddSingleton<ISoftwareProvider, SabyPluginProvider>();
                services.AddSingleton<ISoftwareProvider, RutokenDriverProvider>();
                services.AddSingleton<ISoftwareProvider, IikoMarkingPluginsProvider>();
                services.AddSingleton<ISoftwareProvider, ServiceSystemControllerProvider>();
                services.AddSingleton<ISoftwareCenter, SoftwareCenter>();

                services.AddSingleton<ISoftwareNotifyService, SoftwareNotifyService>();

                services.AddSingleton<IDynamicModuleProvider, DynamicModuleProvider>();

                // Регистрируем ServiceControllerMetricsCollector как singleton для сохранения состояния активных устройств
                services.AddSingleton<ServiceControllerMetricsCollector>();

            }).Build();

        // Exposed statically for code that cannot take constructor dependencies; set before
        // anything below resolves services.
        ServiceLocator.Current = _host.Services;

        var configRepository = _host.Services.GetRequiredService<IAppConfigRepository>();
        // Runs before modules launch and records this start's arguments for the next comparison.
        PersistAndCheckStartupArgumentsInDataBase(configRepository, _startupCmdLine, _startupArgsRaw);
        InitWrfFlagInDataBase(configRepository);

        var metricRepository = _host.Services.GetRequiredService<IAppMetricRepository>();
        // Must run before the static metrics are loaded further down, so the object saved there
        // already carries the application id.
        GetOrCreateApplicationId(metricRepository);

        try
        {
            // Modules need an initialized ModuleContext before they launch; a failure is logged
            // and rethrown, which propagates out of this async handler and stops startup.
            ModuleContext.Initialize(_host.Services);

            // init extensions
            PluginManager.LaunchModules(Plugins);
        }
        catch (Exception exception)
        {
            Logger.Error("Произошла ошибка при инициализации ModuleContext или модулей", exception);
            throw;
        }

        var interceptingLogger = _host.Services.GetRequiredService<ILoggerService>();

        // The bootstrap logger is pointed at the container's logger only after modules launched;
        // from here the static Logger is that service.
        BootstrapLogger.Initialize(interceptingLogger);
        Logger = interceptingLogger;

        // Replays events gathered during first-run scaling now that the module event publisher
        // exists.
        ScaleTools.ModuleInformationEvents.ForEach(x =>
            ModuleContext.EventPublisher.Publish<ModuleInformationEvent>(x)
        );

        await _host.StartAsync();

        // The result is discarded; resolving forces the ServiceHub singleton to be constructed
        // after the host has started.
        _host.Services.GetRequiredService<ServiceHub>();

        var window = _host.Services.GetRequiredService<INavigationWindow>() as MainWindow;
        // Reads the process's own arguments, whose first entry is the executable path;
        // "--minimized" must match exactly.
        var args = Environment.GetCommandLineArgs();

        if (window != null)
        {
            if (args.Contains("--minimized"))
            {
                Logger.Info(
                    "Приложение запущено с аргументом --minimized. Окно не показывается, сворачивается в трей.");
                // The window is created by the container but kept hidden, leaving only the tray
                // icon.
                window.Hide();
            }
            else
            {
                window.Show();
            }
        }

        var staticMetrics = metricRepository.Load();
        GetServiceAppStaticMetrics(staticMetrics, metricRepository);

        var metricsManager = Services.GetRequiredService<IServiceAppMetricsManager>();
        metricsManager.StartCollectingMetrics();

        // The checker's run is awaited before the database availability check.
        await Services.GetRequiredService<IikoFrontChecker>().Check();

        CheckDatabaseAvailable();
    }

    /// <summary>
    /// Only warns: on failure a caution snackbar shows for three seconds and startup is not
    /// stopped.
    /// </summary>
    private static void CheckDatabaseAvailable()
    {
        var dbPath = DatabaseHelper.GetDbPath();
        var isAvailable = LiteDbChecker.CheckDatabaseAvailable(dbPath, Logger);

        if (!isAvailable)
        {
            Services.GetRequiredService<ISnackbarService>().Show(
                "Файл базы данных недоступен или занят другим процессом", "Предупреждение",
                Wpf.Ui.Controls.ControlAppearance.Caution, null, TimeSpan.FromSeconds(3));
        }
    }

    /// <summary>
    /// Overwrites the stored CPU name, RAM and OS version with current values and saves on every
    /// start. If GetTotalRamGb returns a fractional value, Convert.ToInt32 rounds to the nearest
    /// integer with ties to even, so 7.5 becomes 8 and 8.5 becomes 8.
    /// </summary>
    private static void GetServiceAppStaticMetrics(AppMetrics metrics, IAppMetricRepository metricRepository)
    {
        var cpu = SystemInfoHelper.GetCpuName();

        if (string.IsNullOrEmpty(metrics.CpuName) || metrics.CpuName != cpu)
        {
            metrics.CpuName = cpu;
        }

        var ram = Convert.ToInt32(SystemInfoHelper.GetTotalRamGb());

        if (metrics.TotalRam <= 0 || metrics.TotalRam != ram)
        {
            metrics.TotalRam = ram;
        }

        var osVersion = Environment.OSVersion.ToString();

        if (string.IsNullOrEmpty(metrics.OsVersionInfo) || metrics.OsVersionInfo != osVersion)
        {
            metrics.OsVersionInfo = osVersion;
        }

        // Saved unconditionally, even when nothing changed.
        metricRepository.Save(metrics);
    }

    /// <summary>
    /// The flag is sticky: once stored as true it is never cleared, even when a later start omits
    /// --wrf; the static IsWrf still reflects only the current arguments.
    /// </summary>
    private static void InitWrfFlagInDataBase(IAppConfigRepository configRepository)
    {
        var appConfig = configRepository.Load();

        // проверка, что флаг --wrf не был установлен ранее
        if (appConfig.IsWrf)
        {
            Logger.Info("Признак IsWrf уже был установлен в true, конфиг приложения не будет изменен.");
            return;
        }

        if (IsWrf)
        {
            appConfig.IsWrf = true;
            configRepository.Save(appConfig);
            Logger.Info("Признак IsWrf установлен в true и сохранён в конфиг приложения.");
        }
    }

    /// <summary>
    /// Guid.Empty marks an unset id; the first start generates and saves one, and every later start
    /// reuses the stored value.
    /// </summary>
    private static void GetOrCreateApplicationId(IAppMetricRepository metricsRepository)
    {
        // проверка, существует ли в базе данных наш гуид
        var metrics = metricsRepository.Load();

        // Если имеется - то присваеваем
        if (metrics.ApplicationId != Guid.Empty)
        {
            ApplicationId = metrics.ApplicationId;
            Logger.Info($"Получен ApplicationId = {ApplicationId}");
            return;
        }

        // Если нет - создаем новый guid и сохраняем его в базе данных
        ApplicationId = Guid.NewGuid();
        metrics.ApplicationId = ApplicationId;
        metricsRepository.Save(metrics);
        Logger.Info($"Сгенерирован ApplicationId = {ApplicationId}");
    }

    /// <summary>
    /// _host stays null if startup failed before the host was built; in that case only the exit
    /// code is logged.
    /// </summary>
    private async void OnExit(object sender, ExitEventArgs e)
    {
        Logger.Info($"Приложение завершает работу с кодом {Environment.ExitCode}");

        if (_host != null)
        {
            // The host is stopped first so hosted services get their shutdown before it is
            // disposed.
            await _host.StopAsync();
            _host.Dispose();
        }
    }

    /// <summary>
    /// These handlers log but cannot keep the process alive after an AppDomain unhandled exception;
    /// only the task handler marks its exception as observed.
    /// </summary>
    private void SetupExceptionsHandlers()
    {
        // 1) AppDomain.UnhandledException — ловит исключения в основных потоках AppDomain
        AppDomain.CurrentDomain.UnhandledException += (s, ex) =>
        {
            if (ex.ExceptionObject is Exception x)
            {
                Logger.Error("Необработанное исключение в AppDomain", x);
            }
            else
            {
                // A thrown object that is not an Exception is logged through its string form with
                // an empty placeholder exception.
                Logger.Error($"Необработанное исключение (non-Exception) в AppDomain: {ex.ExceptionObject}",
                    new Exception());
            }
        };

        // 2) TaskScheduler.UnobservedTaskException — ловит исключения из задач, не наблюдаемых
        System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (s, ex) =>
        {
            try
            {
                if (ex.Exception is AggregateException aex)
                {
                    Logger.Error("Необработанное исключение в задаче (AggregateException)", aex);
                    // Flatten unwraps nested AggregateExceptions so each leaf failure is logged on
                    // its own.
                    foreach (var inner in aex.Flatten().InnerExceptions)
                    {
                        Logger.Error("Inner exception необработанного task", inner);
                    }
                }
                else
                {
                    Logger.Error("Необработанное исключение в задаче", ex.Exception);
                }
            }
            catch (Exception logEx)
            {
                // A failure while logging is caught so the handler still reaches SetObserved.
                Logger.Error("Ошибка при логировании UnobservedTaskException", logEx);
            }

            // Отмечаем как обработанное (предотвращает тихое завершение процесса на некоторых версиях .NET)
            ex.SetObserved();
        };
    }

    /// <summary>
    /// Handles exceptions thrown on the UI dispatcher, including ones rethrown from async void
    /// handlers such as OnStartup.
    /// </summary>
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        Logger.Error("Необработанное исключение в UI-потоке", e.Exception);
        // Пометить как обработанное, чтобы приложение не завершилось
        e.Handled = true;
    }
}
