/*
 * Controls what happens when the MvvmCross app starts. ApplicationStartup does synchronous setup
 * (culture, a reset of pending media uploads and screen logging) before handing over to the base
 * startup. NavigateToFirstViewModel then runs any pending migration before choosing between the
 * signed-in root screen and the login screen.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Infrastructure.Hints;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.ViewModels;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.Infrastructure
{
    public class CustomAppStart: MvxAppStart
    {
        private readonly IAuthenticationService authenticationService;
        private readonly ICultureHelper cultureHelper;
        private readonly IUploadStatusService uploadStatusService;
        private readonly IAnalyticsService analyticsService;
        private readonly IMigrationService migrationService;

        public CustomAppStart(IMvxApplication application, IMvxNavigationService navigationService, ICultureHelper cultureHelper,
            IAuthenticationService authenticationService, IUploadStatusService uploadStatusService,
            IAnalyticsService analyticsService, IMigrationService migrationService) : base(application, navigationService)
        {
            this.cultureHelper = cultureHelper;
            this.authenticationService = authenticationService;
            this.uploadStatusService = uploadStatusService;
            this.analyticsService = analyticsService;
            this.migrationService = migrationService;
        }

        protected override Task<object> ApplicationStartup(object hint = null)
        {
            AdjustCultureToMyValdano();
            ResetPendingMediaUploads();
            SetupAnalytics();
            
            // The DidNavigate handler is attached before this call, so navigations that follow are
            // logged.
            return base.ApplicationStartup(hint);
        }

        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            // Migration is awaited before the login check and before any screen opens.
            if (migrationService.NeedsMigration)
            {
                await migrationService.Migrate();
            }

            if (await authenticationService.IsLoggedIn())
            {
                // A push-notification hint passes its CallId on to the root screen; any other
                // hint, or none, gives a parameter holding null.
                var parameter = new CustomerInfoParameter(hint is OpenedPushHint openedPushHint ? openedPushHint.CallId : null);
                await NavigationService.Navigate<RootViewModel, CustomerInfoParameter>(parameter);
            }
            else
            {
                await NavigationService.Navigate<LoginViewModel>();
            }
        }

        private void AdjustCultureToMyValdano()
        {
            var culture = cultureHelper.GetUserCulture();
            cultureHelper.SetCulture(culture);
        }

        private void ResetPendingMediaUploads()
        {
            uploadStatusService.ResetPendingMediaUploads();
        }

        private void SetupAnalytics()
        {
            // Each call adds another handler; the sender is ignored and every navigated view model
            // is logged.
            NavigationService.DidNavigate += (__, args) => analyticsService.LogScreen(args.ViewModel);
        }
    }
}
