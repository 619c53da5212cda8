/*
 * Lets the user choose an affected product by name and then open the shop or start a
 * pattern-recognition camera scan for that product. Refresh loads products if needed and fills the
 * name list. Setting AffectedProductName looks up all stored products with that name, and a single
 * match becomes AffectedProductByName automatically. Country settings decide whether the shop and
 * pattern recognition are shown. Starting recognition subscribes to ScanFinishedMessage before the
 * scan or tips page begins, and the handler unsubscribes and navigates to results for the chosen
 * product's number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.PatternRecognition;
using ServiceApp.Core.ViewModels.Settings;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    public class OrderViewModel : MvvmCross.ViewModels.MvxNavigationViewModel, ITabbedPage
    {
        #region Constructor

        private readonly IAppEnvironment appEnvironment;
        private readonly ILauncherService launcherService;
        private readonly IAnalyticsService analyticsService;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IProductRepository productRepo;
        private readonly ICountrySettingsService countrySettingsService;
        private readonly IUserDialogs userDialogs;
        private readonly IUserSettingsService userSettingsService;
        private readonly INyrisSearcherService nyrisSearcherService;
        private readonly IMediaCapture mediaCapture;
        private readonly IMvxMessenger messenger;
        /// <summary>
        /// Holds the one active scan-finished subscription; it is replaced each time a scan starts
        /// and released when the message arrives.
        /// </summary>
        private MvxSubscriptionToken scanFinishedToken;

        public OrderViewModel(
            ILoggerFactory logFactory,
            IMvxNavigationService navigationService,
            IAppEnvironment appEnvironment,
            ILauncherService launcherService,
            IAnalyticsService analyticsService,
            IProductRepository productRepo,
            IMachineSelectionRepository machineSelectionRepo,
            ICountrySettingsService countrySettingsService,
            IUserDialogs userDialogs,
            INyrisSearcherService nyrisSearcherService,
            IUserSettingsService userSettingsService,
            IMvxMessenger messenger,
            IMediaCapture mediaCapture)
            : base(logFactory, navigationService)
        {
            this.analyticsService = analyticsService;
            this.appEnvironment = appEnvironment;
            this.analyticsService = analyticsService;
            this.launcherService = launcherService;
            this.productRepo = productRepo;
            this.machineSelectionRepo = machineSelectionRepo;
            this.countrySettingsService = countrySettingsService;
            this.userDialogs = userDialogs;
            this.nyrisSearcherService = nyrisSearcherService;
            this.userSettingsService = userSettingsService;
            this.messenger = messenger;
            this.mediaCapture = mediaCapture;
        }
        #endregion

        private bool isSelected;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (SetProperty(ref isSelected, value))
                {
                    RaisePropertyChanged(nameof(CurrentIcon));
                }
            }
        }

        IList<string> availableProductNames;

        public IList<string> AvailableProductNames
        {
            get { return availableProductNames; }
            set { SetProperty(ref availableProductNames, value); }
        }

        string affectedProductName;
        public string AffectedProductName
        {
            get => affectedProductName;
            set
            {
                // The SetProperty result is ignored, so the product lookup below runs on every
                // set, even when the name is unchanged.
                SetProperty(ref affectedProductName, value);

                // Our product data can be ambigous, i.e. it can have multiple products with the same name. We need to allow the user to select which specific product he needs (from his available products).
                AvailableProductsByName = productRepo.GetStoredProductsByName(value);
            }
        }

        /// <summary>
        /// Hidden if either the global function or the order-tab-specific function disables pattern
        /// recognition.
        /// </summary>
        public bool PatternRecognitionVisible =>
            !countrySettingsService.HasFunction(CountryFunctions.DisablePatternRecognition) &&
            !countrySettingsService.HasFunction(CountryFunctions.DisableOrderTabPatternRecognition);

        public bool ShopVisible => countrySettingsService.HasFunction(CountryFunctions.EnableShop);

        public bool ShopAndPatternRecognitionVisible => ShopVisible && PatternRecognitionVisible;

        /// <summary>
        /// Also requires a resolved product, because ScanFinished reads its ProductNumber; the
        /// order-tab-specific flag only affects visibility and is not checked here.
        /// </summary>
        public bool IsPatternRecognitionEnabled => AffectedProductByName != null &&
            !countrySettingsService.HasFunction(CountryFunctions.DisablePatternRecognition);

        IList<Product> availableProductsByName;
        private Product affectedProductByName;

        public IList<Product> AvailableProductsByName
        {
            get => availableProductsByName;
            set
            {
                SetProperty(ref availableProductsByName, value);
                // Exactly one match is chosen automatically; zero or several matches clear the
                // choice. For example, a name shared by two products leaves the choice null until
                // the user picks one.
                AffectedProductByName = value.Count == 1 ? value.First() : null;
                RaisePropertyChanged(nameof(IsAffectedProductsAvailable));
            }
        }

        public Product AffectedProductByName
        {
            get => affectedProductByName;
            set
            {
                // The update runs on a background task, so the setter returns before the field
                // changes, and the change notifications are raised from that task.
                Task.Run(async () =>
                {
                    // When only one product has the name, it overrides the passed value. For
                    // example, with list [P], setting null still leaves P selected.
                    Product newProd = AvailableProductsByName.Count == 1 ? AvailableProductsByName.First() : value;

                    if (SetProperty(ref affectedProductByName, newProd))
                    {
                        await RaisePropertyChanged(nameof(IsPatternRecognitionEnabled));
                        await RaisePropertyChanged(nameof(IsAffectedProductsAvailable));
                    }
                });
            }
        }

        /// <summary>
        /// With a null list the comparison is false, so a missing list counts as no products
        /// available.
        /// </summary>
        public bool IsAffectedProductsAvailable => AvailableProductsByName?.Count > 0;

        public string CurrentIcon
        {
            get { return isSelected ? "TabOrderSelected" : "TabOrder"; }
        }

        public IMvxAsyncCommand OpenSettingsCommand => new MvxAsyncCommand(OpenSettingsPage);

        public IMvxAsyncCommand OpenShopCommand => new MvxAsyncCommand(OpenShop);
        public IMvxCommand StartPatternRecognitionCommand => new MvxCommand(StartPatternRecognition);

        /// <summary>
        /// Used in View to call LogScreen to communicate with AnalyticsService.
        /// </summary>
        public void LogPageTransition()
        {
            analyticsService.LogScreen(this);
        }

        public Task Refresh()
        {
            return InitializePickers();
        }

        Task OpenSettingsPage()
        {
            return NavigationService.Navigate<SettingsViewModel>();
        }

        /// <summary>
        /// Only the name list is reloaded; the current name and product choice are left as they
        /// are.
        /// </summary>
        async Task InitializePickers()
        {
            var isMachineSelectionEnabled = machineSelectionRepo.IsMachineSelectionEnabled;

            await productRepo.RefreshProductsIfEmpty(isMachineSelectionEnabled);

            AvailableProductNames = productRepo.GetStoredProductNames();
        }

        /// <summary>
        /// Opens the environment's shop address through the launcher's authenticated open.
        /// </summary>
        Task OpenShop() => launcherService.OpenUriAuthenticated(appEnvironment.ShopUrl);

        void StartPatternRecognition()
        {
            // Without a camera the user gets an alert and nothing else happens; the alert is not
            // awaited, so the method returns at once.
            if (!mediaCapture.HasCamera())
            {
                userDialogs.AlertAsync(AppResources.alert_no_camera_description, AppResources.alert_info_title, AppResources.alert_option_ok);
                return;
            }

            // Needs both a name and a resolved product; otherwise the command does nothing.
            if (IsPatternRecognitionEnabled && AffectedProductName != null)
            {
                // The earlier subscription is released first, so repeated starts leave only one
                // handler to navigate.
                UnsubscribeScanFinished();
                scanFinishedToken = messenger.Subscribe<ScanFinishedMessage>(ScanFinished);

                // The stored user setting decides whether the scan starts right away or the tips
                // page is shown first; the subscription is in place in both cases.
                if (userSettingsService.Get<bool>("SkipPatternRecognitionTipsPage"))
                {
                    nyrisSearcherService.StartNyris(false);
                    return;
                }
                NavigationService.Navigate<PatRecScanTipsViewModel>();
            }
        }

        void UnsubscribeScanFinished()
        {
            // Unsubscribes only when a token exists, so calling this before any scan is harmless.
            if (scanFinishedToken != null)
            {
                messenger.Unsubscribe<ScanFinishedMessage>(scanFinishedToken);
            }
        }

        private void ScanFinished(ScanFinishedMessage message)
        {
            // Released first, so one finished scan leads to one navigation.
            UnsubscribeScanFinished();

            // Uses the product chosen when the message arrives, so AffectedProductByName must
            // still be set at that point.
            var param = new PatRecParameter(AffectedProductByName.ProductNumber);
            NavigationService.Navigate<PatternRecognitionResultViewModel, PatRecParameter>(param);
        }
    }
}
