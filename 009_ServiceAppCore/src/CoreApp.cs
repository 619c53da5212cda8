/*
 * Sets up the app's dependency container when MvvmCross starts it, then names the object that
 * decides the first screen. Every service, repository and helper is registered as a lazily built
 * singleton under its interface, so the first resolve builds one instance and every later resolve
 * gets that same instance. Constructor dependencies are filled from the same container. Because
 * nothing is built here, the order of the lines does not matter; a type only has to be registered
 * before something resolves it. Only the memory cache and the two platform helpers at the end are
 * built by hand-written factories instead of by constructor injection.
 */
using Acr.Settings;
using Acr.UserDialogs;
using Microsoft.Extensions.Caching.Memory;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Infrastructure.Exceptions.Handler;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Repositories;
using ServiceApp.Core.Services;

namespace ServiceApp.Core {
    /// <summary>
    /// Entry point that MvvmCross looks for in the core project; its Initialize runs once during
    /// setup, before any view model is resolved.
    /// </summary>
    public class CoreApp : MvxApplication {
        public override void Initialize() {
            // One provider is used for every registration below, so all view models and services
            // share one set of singletons.
            var iocProvider = Mvx.IoCProvider;

            // The concrete type is built on first resolve, with its constructor arguments resolved
            // from this same container.
            iocProvider.LazyConstructAndRegisterSingleton<IApiClient, ApiClient>();
            iocProvider.LazyConstructAndRegisterSingleton<IAppEnvironment, AppEnvironment>();
            iocProvider.LazyConstructAndRegisterSingleton<IApplicationOptionsRepository, ApplicationOptionsRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IApplicationOptionsService, ApplicationOptionsService>();
            iocProvider.LazyConstructAndRegisterSingleton<IAppointmentRepository, AppointmentRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IAppointmentService, AppointmentService>();
            iocProvider.LazyConstructAndRegisterSingleton<IAttachmentDownloadService, AttachmentDownloadService>();
            iocProvider.LazyConstructAndRegisterSingleton<IAuthenticationService, AuthenticationService>();
            iocProvider.LazyConstructAndRegisterSingleton<IConnectionService, ConnectionService>();
            iocProvider.LazyConstructAndRegisterSingleton<ICountrySettingsService, CountrySettingsService>();
            iocProvider.LazyConstructAndRegisterSingleton<ICultureHelper, CultureHelper>();
            iocProvider.LazyConstructAndRegisterSingleton<ICustomerInfoService, CustomerInfoService>();
            iocProvider.LazyConstructAndRegisterSingleton<ICustomerService, CustomerService>();
            iocProvider.LazyConstructAndRegisterSingleton<IDocumentService, DocumentService>();
            iocProvider.LazyConstructAndRegisterSingleton<IErrorNumberService, ErrorNumberService>();
            iocProvider.LazyConstructAndRegisterSingleton<IErrorTypesRepository, ErrorTypesRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IErrorTypesService, ErrorTypesService>();
            iocProvider.LazyConstructAndRegisterSingleton<IExceptionHandler, ExceptionHandler>();
            iocProvider.LazyConstructAndRegisterSingleton<IFileSystem, FileSystem>();
            iocProvider.LazyConstructAndRegisterSingleton<IIdentityClient, IdentityClient>();
            iocProvider.LazyConstructAndRegisterSingleton<IInputValidator, InputValidator>();
            iocProvider.LazyConstructAndRegisterSingleton<IKeyVaultService, KeyVaultService>();
            iocProvider.LazyConstructAndRegisterSingleton<ILauncherService, LauncherService>();
            // The interface is mapped to a class whose name differs from the interface's pattern;
            // resolving the interface gives that class as written.
            iocProvider.LazyConstructAndRegisterSingleton<IMachineLogbookAttachmentRepository, MachineMachineLogbookAttachmentRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachineLogbookAttachmentService, MachineLogbookAttachmentService>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachineLogbookFileSystem, MachineLogbookFileSystem>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachineLogbookRepository, MachineLogbookRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachineLogbookService, MachineLogbookService>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachineSelectionRepository, MachineSelectionRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IMachineSelectionService, MachineSelectionService>();
            iocProvider.LazyConstructAndRegisterSingleton<IMediaUploadService, MediaUploadService>();
            // A factory is used because MemoryCache takes an options object rather than injectable
            // services; default options set no size limit, and all consumers share this one cache.
            iocProvider.LazyConstructAndRegisterSingleton<IMemoryCache>(() => new MemoryCache(new MemoryCacheOptions()));
            iocProvider.LazyConstructAndRegisterSingleton<IMigrationService, MigrationService>();
            iocProvider.LazyConstructAndRegisterSingleton<IMissionService, MissionService>();
            // One messenger hub for the whole app, so messages published by one component, such as
            // the media upload view model, reach subscribers anywhere else.
            iocProvider.LazyConstructAndRegisterSingleton<IMvxMessenger, MvxMessengerHub>();
            iocProvider.LazyConstructAndRegisterSingleton<IPatternRecognitionService, PatternRecognitionService>();
            iocProvider.LazyConstructAndRegisterSingleton<IProductRepository, ProductRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IProductService, ProductService>();
            iocProvider.LazyConstructAndRegisterSingleton<IPushService, PushService>();
            iocProvider.LazyConstructAndRegisterSingleton<IServiceCallFileSystem, ServiceCallFileSystem>();
            iocProvider.LazyConstructAndRegisterSingleton<IServiceCallMediaRepository, ServiceCallMediaRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IServiceCallRepository, ServiceCallRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IServiceCallService, ServiceCallService>();
            iocProvider.LazyConstructAndRegisterSingleton<ISessionService, SessionService>();
            iocProvider.LazyConstructAndRegisterSingleton<ISettingsService, SettingsService>();
            iocProvider.LazyConstructAndRegisterSingleton<ISoftwareRepository, SoftwareRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<ISoftwareService, SoftwareService>();
            iocProvider.LazyConstructAndRegisterSingleton<ISparePartOrderService, SparePartOrderService>();
            iocProvider.LazyConstructAndRegisterSingleton<ITechnicalGuideService, TechnicalGuideService>();
            iocProvider.LazyConstructAndRegisterSingleton<IUpdateInfoService, UpdateInfoService>();
            iocProvider.LazyConstructAndRegisterSingleton<IUploadStatusService, UploadStatusService>();
            iocProvider.LazyConstructAndRegisterSingleton<IUserRolesRepository, UserRolesRepository>();
            iocProvider.LazyConstructAndRegisterSingleton<IUserService, UserService>();
            iocProvider.LazyConstructAndRegisterSingleton<IUserSettingsService, UserSettingsService>();
            iocProvider.LazyConstructAndRegisterSingleton<IVisualAssistanceLaunchService, VisualAssistanceLaunchService>();
            

            // The factory defers reading the static CrossSettings.Current until the first resolve,
            // and code that depends on ISettings gets that platform instance through the
            // container.
            iocProvider.LazyConstructAndRegisterSingleton<ISettings>(() => CrossSettings.Current);
            // The dialog singleton is wrapped in the same way, so view models receive IUserDialogs
            // by injection.
            iocProvider.LazyConstructAndRegisterSingleton<IUserDialogs>(() => UserDialogs.Instance);
            
            // Registered last, after every service it may depend on; CustomAppStart then chooses
            // the first navigation when the app launches.
            RegisterCustomAppStart<CustomAppStart>();
        }
    }
}
