/*
 * Builds the rows of the app-information settings page and runs the action behind each one.
 * Prepare fills MenuItems once. Each MenuItem pairs a resource label with a command that first
 * logs a menu name to analytics and then navigates inside the app, opens a link or an email
 * through the launcher service, or opens the store rating page. ViewAppeared clears
 * SelectedMenuItem every time the page is shown again, so the list starts with no row selected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Navigation;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class AppInformationSettingViewModel : MvxNavigationViewModel
    {
        private readonly IAnalyticsService analyticsService;
        private readonly IAppEnvironment appInfoProvider;
        private readonly ILauncherService launcherService;
        /// <summary>
        /// Set only by Prepare, so it is null until then and a view that binds earlier sees no
        /// items.
        /// </summary>
        private IList<MenuItem> menuItems;
        /// <summary>
        /// Bound to the list's selected row; ViewAppeared resets it to null.
        /// </summary>
        private MenuItem selectedMenuItem;

        public AppInformationSettingViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IAnalyticsService analyticsService,
            IAppEnvironment appInfoProvider,
            ILauncherService launcherService)
            : base(loggerFactory, navigationService)
        {
            this.analyticsService = analyticsService;
            this.appInfoProvider = appInfoProvider;
            this.launcherService = launcherService;
        }

        public IList<MenuItem> MenuItems
        {
            get => menuItems;
            private set => SetProperty(ref menuItems, value);
        }

        public MenuItem SelectedMenuItem
        {
            get => selectedMenuItem;
            set => SetProperty(ref selectedMenuItem, value);
        }

        public override void Prepare()
        {
            MenuItems = CreateMenuItems();
        }

        public override void ViewAppeared()
        {
            // Clearing the selection when the page reappears means that coming back from a help or
            // browser page leaves no row selected. Tapping the same row again then counts as a new
            // change for SetProperty.
            SelectedMenuItem = null;
        }

        private IList<MenuItem> CreateMenuItems()
        {
            // The three fixed rows always come first, in this order: help, feedback, app
            // improvements. The help and improvements commands are synchronous and the feedback
            // command is async.
            var menuItems = new List<MenuItem>
            {
                new MenuItem(AppResources.txt_help, new MvxCommand(ShowHelpPage)),
                new MenuItem(AppResources.txt_feedback, new MvxAsyncCommand(SendFeedback)),
                new MenuItem(AppResources.txt_app_improvements, new MvxCommand(ShowUpdateInfoPage))
            };
            // The rating row is added only when the environment enables rating, and then always as
            // the fourth and last row.
            if (appInfoProvider.IsRatingEnabled)
            {
                menuItems.Add(new MenuItem(AppResources.txt_review_app, new MvxAsyncCommand(OpenRatingUrl)));
            }
            return menuItems;
        }

        private void ShowUpdateInfoPage()
        {
            analyticsService.LogOpenMenu("updateInfos");
            // Opens the app-information link through the launcher's authenticated call, not
            // through its plain OpenUri.
            launcherService.OpenUriAuthenticated(new Uri(AppSpecifics.url_mytrumpf_app_info_settings));
        }

        private void ShowHelpPage()
        {
            analyticsService.LogOpenMenu("help");
            // HelpViewModel uses this template name as the base of the HTML file it looks up, for
            // example service_app_faq_de.html for a German UI.
            NavigationService.Navigate<HelpViewModel, HelpParameter>(new HelpParameter("service_app_faq"));
        }

        private async Task SendFeedback()
        {
            analyticsService.LogOpenMenu("feedback");
            // Passes the feedback subject from resources, an empty string and the support address
            // to the launcher's email call.
            await launcherService.SendEmail(AppResources.label_subject_feedback_email, string.Empty, AppSpecifics.support_email_address);
        }

        private Task OpenRatingUrl()
        {
            // The analytics entry is logged before the rating URL is handed to the launcher. The
            // launcher's task is returned, not awaited.
            analyticsService.LogOpenMenu("rate");
            return launcherService.OpenApp(appInfoProvider.AppStoreRatingUrl);
        }
    }
}
