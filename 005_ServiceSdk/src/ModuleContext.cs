/*
 * Process-wide static access point for SDK services, built once from an IServiceProvider.
 * Initialize must run before any static property is read, or Instance throws
 * InvalidOperationException. The publisher, subscriber, metrics service and service-system manager
 * are resolved eagerly with GetRequiredService, so a missing registration makes Initialize fail.
 * The database, Sentry, logger and params services are resolved lazily through GetService on first
 * access to their properties.
 */
using Microsoft.Extensions.DependencyInjection;
using Service.Sdk.Interface;
using Service.Sdk.Interface.EventBus;

namespace Service.Sdk;

public sealed class ModuleContext
{
    private readonly IServiceProvider services;

    private readonly Lazy<IDatabaseService> database;
    
    private readonly Lazy<ISentryService> sentryService;
    
    private readonly Lazy<ILoggerService> loggerService;
    
    private readonly IModuleEventPublisher eventPublisher;
    
    private readonly IModuleEventSubscriber eventSubscriber;
    
    private readonly IMetricsService metricsService;
    
    private readonly IServiceSystemManager serviceSystemManager;
    
    private readonly Lazy<IApplicationParamsManager> paramsManager;
    
    /// <summary>
    /// The single live context, swapped in atomically by Initialize and cleared by Uninitialize.
    /// </summary>
    private static ModuleContext? instance;

    private ModuleContext(IServiceProvider services)
    {
        this.services = services ?? throw new ArgumentNullException(nameof(services));
        this.database = this.CreateLazyFor<IDatabaseService>();
        this.sentryService = this.CreateLazyFor<ISentryService>();
        this.loggerService = this.CreateLazyFor<ILoggerService>();
        this.eventPublisher = services.GetRequiredService<IModuleEventPublisher>();
        this.eventSubscriber = services.GetRequiredService<IModuleEventSubscriber>();
        this.metricsService = services.GetRequiredService<IMetricsService>();
        this.serviceSystemManager = services.GetRequiredService<IServiceSystemManager>();
        this.paramsManager = this.CreateLazyFor<IApplicationParamsManager>();
    }

    /// <summary>
    /// GetService returns null for an unregistered type, so the matching static property then
    /// yields null instead of throwing; Lazy caches an exception thrown by the factory and rethrows
    /// it on every later access.
    /// </summary>
    private Lazy<T> CreateLazyFor<T>() where T : class
    {
        // With LazyThreadSafetyMode.ExecutionAndPublication, the first access resolves the service once under a lock.
        return new Lazy<T>(() => (T)this.services.GetService(typeof(T))!, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    [PublicAPI]
    public static void Initialize(IServiceProvider services)
    {
        // The context is built before the check, so a second call still resolves the eager
        // services, then throws and discards the new context.
        var c = new ModuleContext(services);
        if (Interlocked.CompareExchange(ref instance, c, null) != null) 
            throw new InvalidOperationException("ModuleContext is already initialized.");
    }
    
    [PublicAPI]
    public static void Uninitialize() => instance = null;
    
    [PublicAPI]
    public static IDatabaseService Database => Instance.database.Value;
    
    [PublicAPI]
    public static ISentryService SentryService => Instance.sentryService.Value;
    
    [PublicAPI]
    public static ILoggerService Logger => Instance.loggerService.Value;
    
    [PublicAPI]
    public static IModuleEventPublisher EventPublisher => Instance.eventPublisher;
    
    [PublicAPI]
    public static IModuleEventSubscriber EventSubscriber => Instance.eventSubscriber;
    
    [PublicAPI]
    public static IMetricsService MetricsService => Instance.metricsService;
    
    [PublicAPI]
    public static IApplicationParamsManager ApplicationParamsManager => Instance.paramsManager.Value;
    
    [PublicAPI]
    public static IServiceSystemManager ServiceSystemManager => Instance.serviceSystemManager;

    private static ModuleContext Instance => instance ?? throw new InvalidOperationException("ModuleContext is not initialized.");
}
