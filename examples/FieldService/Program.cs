/*
 * Builds the IoC container, wires the Forms console app into MvvmCross, and hands the App to
 * ConsolePlatform.Run. Start follows a fixed order: platform init, logging, platform services, the
 * App and presenter, the navigation service, then CoreApp. The app-start handler resolves
 * CoreApp's registrations only when the Forms App starts.
 */
using ConsoleForms;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Forms.Presenters;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using ServiceApp.Core;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Platform;
using Xamarin.Forms;

namespace ServiceApp.Example
{
    /// <summary>
    /// The platform Setup's part: the Forms platform, the platform services, the presenter and the
    /// navigation service, CoreApp's registrations, and its CustomAppStart run when the Forms
    /// application starts on the console platform. The backend and identity server are read from
    /// the environment variables ApiBaseUrl and IdentityBaseUrl (Configs).
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            ConsolePlatform.Run(Start());
        }

        public static App Start()
        {
            ConsolePlatform.Init();
            var ioc = MvxIoCProvider.Initialize();
            // Only Warning and above are logged. A LogToStandardErrorThreshold of Trace sends
            // every console message to standard error.
            ioc.RegisterSingleton<ILoggerFactory>(LoggerFactory.Create(logging => logging
                .SetMinimumLevel(LogLevel.Warning)
                .AddConsole(console => console.LogToStandardErrorThreshold = LogLevel.Trace)));
            ioc.RegisterType(typeof(ILogger<>), typeof(Logger<>));

            // Lazy registrations are constructed on first resolve, so their dependencies only need
            // to be registered by then.
            ioc.LazyConstructAndRegisterSingleton<IAnalyticsService, LogAnalyticsService>();
            ioc.LazyConstructAndRegisterSingleton<IBadgeCountService, BadgeCountService>();
            ioc.LazyConstructAndRegisterSingleton<INyrisSearcherService, NyrisSearcherService>();
            ioc.LazyConstructAndRegisterSingleton<IMediaCapture, MediaCapture>();
            ioc.LazyConstructAndRegisterSingleton<IMediaUploader, MediaUploader>();
            ioc.LazyConstructAndRegisterSingleton<IContactCapture, ContactCapture>();
            ioc.LazyConstructAndRegisterSingleton<IOpenAttachmentService, OpenAttachmentService>();
            ioc.LazyConstructAndRegisterSingleton<IPlatformPushService, PlatformPushService>();
            ioc.LazyConstructAndRegisterSingleton<IDeviceInfo, DeviceInfo>();
            ioc.LazyConstructAndRegisterSingleton<IMvxResourceLoader, ResourceLoader>();

            // The App is created on the main thread, and Start blocks on .Result until it exists.
            var app = Device.InvokeOnMainThreadAsync(() => new App()).Result;
            var presenter = new FormsViewPresenter(app);
            // The page presenter takes the outer presenter, so it is assigned after construction.
            // The same instance is then registered under both presenter interfaces.
            presenter.FormsPagePresenter = new CustomFormsPagePresenter(presenter);
            ioc.RegisterSingleton<IMvxViewPresenter>(presenter);
            ioc.RegisterSingleton<IMvxFormsViewPresenter>(presenter);
            ioc.LazyConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();

            var coreApp = new CoreApp();
            ioc.RegisterSingleton<IMvxApplication>(coreApp);
            coreApp.Initialize();
            // IMvxAppStart is resolved only when Start fires, which is after coreApp.Initialize
            // has run.
            app.Start += async (sender, e) => await ioc.Resolve<IMvxAppStart>().StartAsync();
            return app;
        }
    }
}
