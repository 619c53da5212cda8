using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceApp.Core.ViewModels.Settings
{
    public class SettingsViewModel : MvxNavigationViewModel
    {
        private readonly IAppEnvironment appInfoProvider;
        private readonly IAuthenticationService authenticationService;
        private readonly ISessionService sessionService;
        private readonly ICountrySettingsService countrySettingsService;
        private readonly IAnalyticsService analyticsService;
        private readonly IUserDialogs userDialogs;
        private IList<MenuItem> menuItems;
        private MenuItem selectedMenuItem;

        public IList<MenuItem> MenuItems
        {
            get => this.menuItems;
            private set => this.SetProperty(ref this.menuItems, value);
        }

        public MenuItem SelectedMenuItem
        {
            get => this.selectedMenuItem;
            set => this.SetProperty(ref this.selectedMenuItem, value);
        }

        public string AppVersion => this.appInfoProvider.AppVersionLabel;

        /// <summary>
        /// The year is read from the device clock each time the property is read.
        /// </summary>
        public string Copyright => $"© {DateTime.Now.Year} VALDANO";

        public SettingsViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IAppEnvironment appInfoProvider,
            IAuthenticationService authenticationService,
            ISessionService sessionService,
            ICountrySettingsService countrySettingsService,
            IAnalyticsService analyticsService,
            IUserDialogs userDialogs) : base(loggerFactory, navigationService)
        {
            this.appInfoProvider = appInfoProvider;
            this.authenticationService = authenticationService;
            this.sessionService = sessionService;
            this.countrySettingsService = countrySettingsService;
            this.analyticsService = analyticsService;
            this.userDialogs = userDialogs;
        }

        public override void Prepare()
        {
            this.MenuItems = CreateMenuItems();
        }

        public override void ViewAppeared()
        {
            this.SelectedMenuItem = null;
        }

        /// <summary>
        /// The base order is account, user settings, machine selection, app information, legal
        /// information, logout. A language entry is inserted at index 1, right after account, when
        /// the session service check passes or the country settings include AllowChangingLanguage.
        /// </summary>
        private IList<MenuItem> CreateMenuItems()
        {
            var items = new List<MenuItem>
            {
                new MenuItem(AppResources.txt_account, new MvxCommand(this.ShowUserDetailsPage)),
                new MenuItem(AppResources.txt_user_settings, new MvxCommand(this.ShowUserSettingsPage)),
                new MenuItem(AppResources.txt_machine_selection, new MvxCommand(this.ShowMachineSelectionPage)),
                new MenuItem(AppResources.txt_app_information, new MvxCommand(this.ShowAppInformationPage)),
                new MenuItem(AppResources.txt_legal_information, new MvxCommand(this.ShowLegalInformationPage)),
                new MenuItem(AppResources.button_logout, new MvxAsyncCommand(this.Logout)),
            };

            if (this.sessionService.IsMyValdanoInternational() ||
                this.countrySettingsService.HasFunction(CountryFunctions.AllowChangingLanguage))
            {
                items.Insert(1, new MenuItem(AppResources.txt_language, new MvxCommand(this.ShowLanguageSelectionPage)));
            }

            return items;
        }

        /// <summary>
        /// Navigate is not awaited, so the analytics entry is logged as soon as navigation starts.
        /// The other Show methods follow the same pattern.
        /// </summary>
        private void ShowUserDetailsPage()
        {
            this.NavigationService.Navigate<UserDetailsViewModel>();
            this.analyticsService.LogOpenMenu("account");
        }

        private void ShowUserSettingsPage()
        {
            this.NavigationService.Navigate<UserSettingsViewModel>();
            this.analyticsService.LogOpenMenu("user_settings");
        }

        private void ShowMachineSelectionPage()
        {
            this.NavigationService.Navigate<MachineSelectionViewModel>();
            this.analyticsService.LogOpenMenu("machine_selection");
        }

        private void ShowLanguageSelectionPage()
        {
            this.NavigationService.Navigate<LanguageSelectionViewModel>();
            this.analyticsService.LogOpenMenu("language");
        }

        private void ShowLegalInformationPage()
        {
            this.NavigationService.Navigate<LegalInformationViewModel>();
            this.analyticsService.LogOpenMenu("legal");
        }

        private void ShowAppInformationPage()
        {
            this.NavigationService.Navigate<AppInformationSettingViewModel>();
            this.analyticsService.LogOpenMenu("app_info");
        }

        /// <summary>
        /// The loading dialog must be hidden before navigating; it is also hidden if Logout throws,
        /// in which case navigation does not happen.
        /// </summary>
        private async Task Logout()
        {
            this.userDialogs.ShowLoading(AppResources.alert_loading_title);
            try
            {
                await this.authenticationService.Logout();
                // Logged only if the logout call completed without throwing.
                this.analyticsService.LogEvent(AnalyticsConstants.Events.Logout);
            }
            finally
            {
                this.userDialogs.HideLoading();
            }
            // This line runs only after a successful logout, and the "logout" menu entry is logged
            // once navigation has completed.
            await this.NavigationService.Navigate<LoginViewModel>();
            this.analyticsService.LogOpenMenu("logout");
        }
    }
}
