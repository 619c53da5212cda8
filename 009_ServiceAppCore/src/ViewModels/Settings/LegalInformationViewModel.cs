/*
 * Shows the legal section of settings as three menu rows, privacy policy, license info and legal
 * notice, and runs the action behind each row. Prepare builds MenuItems and ViewAppeared clears
 * the selection. The privacy row chooses between an external browser and an in-app page depending
 * on the environment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Essentials;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class LegalInformationViewModel : MvxNavigationViewModel
    {
        private readonly IAppEnvironment appEnvironment;
        private readonly ILauncherService launcherService;
        /// <summary>
        /// Set only by Prepare; null before that.
        /// </summary>
        private IList<MenuItem> menuItems;
        /// <summary>
        /// Reset to null in ViewAppeared, so no row stays selected after the user returns to the
        /// page.
        /// </summary>
        private MenuItem selectedMenuItem;

        public LegalInformationViewModel(ILoggerFactory loggerFactory, IMvxNavigationService navigationService,
                                         IAppEnvironment appEnvironment, ILauncherService launcherService)
            : base(loggerFactory, navigationService)
        {
            this.appEnvironment = appEnvironment;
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
            SelectedMenuItem = null;
        }

        private IList<MenuItem> CreateMenuItems()
        {
            // The list has no conditional entries, so it always holds exactly these three rows in
            // this order.
            var menuItems = new List<MenuItem>
            {
                new MenuItem(AppResources.txt_privacy_policy, new MvxAsyncCommand(ShowPrivacyPolicy)),
                new MenuItem(AppResources.txt_license_info, new MvxCommand(ShowLicenseInfo)),
                new MenuItem(AppResources.txt_legal_notice, new MvxCommand(ShowLegalNotice))
            };
            return menuItems;
        }

        private void ShowLegalNotice()
        {
            // Both the legal notice and the license info view models are reached without a
            // parameter and load their own content.
            NavigationService.Navigate<LegalNoticeViewModel>();
        }

        private void ShowLicenseInfo()
        {
            NavigationService.Navigate<LicenseInfoViewModel>();
        }

        private Task ShowPrivacyPolicy()
        {
            // Outside China, the policy link opens in the system-preferred browser. In China, the
            // app navigates to its own PrivacyPolicyViewModel with a parameter built from null.
            if (!appEnvironment.IsChina)
            {
                return launcherService.OpenUri(new Uri(AppSpecifics.url_mytrumpf_privacy_policy), BrowserLaunchMode.SystemPreferred);
            }

            return NavigationService.Navigate<PrivacyPolicyViewModel, PrivacyPolicyParameter>(new PrivacyPolicyParameter(null));
        }
    }
}
