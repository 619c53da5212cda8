/*
 * Shows the detail page for one product picked by pattern recognition and offers the actions on
 * it: returning it to a service call, opening the shop link, listing more products of its category
 * and opening feedback. Prepare takes the parameter, product and image path from the navigation
 * state, and every command and HasServiceCall depends on them, so Prepare must run first.
 * Initialize then sets the feedback flag and, only where the country enables the shop, starts the
 * shop-link lookup without waiting for it. SendOrder reads ShopUrl only while HasShopUrl is true.
 */
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Presenters.Hints;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.PatternRecognition;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using System.Linq;
using System.Web;

namespace ServiceApp.Core.ViewModels.PatternRecognition
{
    public class PatRecProductDetailViewModel : MvxNavigationViewModel<SinglePatRecStateInfos>
    {
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserDialogs dialogs;
        private readonly IPatternRecognitionService patternRecognitionService;
        private readonly IMvxMessenger messenger;
        private readonly ILauncherService launcherService;
        private readonly ICountrySettingsService countrySettingsService;
        private readonly IAnalyticsService analyticsService;

        /// <summary>
        /// Reads the parameter stored by Prepare, so it can only be evaluated after Prepare has
        /// run.
        /// </summary>
        public bool HasServiceCall => patRecParameter.ServiceCall != null;
        public Infoformatnos Article { get; private set; }

        private IMvxAsyncCommand sendOrderCommand;
        private IMvxAsyncCommand showMoreFromCategory;
        private IMvxCommand addToServiceCallCommand;
        public IMvxAsyncCommand ShowMoreFromCategoryCommand => showMoreFromCategory ??= new MvxAsyncCommand(ShowMoreFromCategory);
        public IMvxAsyncCommand SendOrderCommand => sendOrderCommand ??= new MvxAsyncCommand(SendOrder);
        public IMvxCommand AddToServiceCallCommand => addToServiceCallCommand ??= new MvxCommand(AddToServiceCall);

        public Uri ShopUrl { get; set; }

        /// <summary>
        /// Bound flag for the shop action; SendOrder does nothing while it is false.
        /// </summary>
        private bool hasShopUrl;
        public bool HasShopUrl
        {
            get => hasShopUrl;
            set => SetProperty(ref hasShopUrl, value);
        }

        private string imagePath;

        private PatRecParameter patRecParameter;

        private IMvxCommand openFeedbackCommand;
        private bool feedbackEnabled;

        public IMvxCommand OpenFeedbackCommand => openFeedbackCommand ??= new MvxAsyncCommand(OpenFeedback);

        public bool FeedbackEnabled
        {
            get => feedbackEnabled;
            set => SetProperty(ref feedbackEnabled, value);
        }

        public PatRecProductDetailViewModel(ILoggerFactory loggerFactory,
                                            IMvxNavigationService navigationService,
                                            IExceptionHandler exceptionHandler,
                                            IMvxMessenger messenger,
                                            IUserDialogs dialogs,
                                            IPatternRecognitionService patternRecognitionService,
                                            ICountrySettingsService countrySettingsService,
                                            ILauncherService launcherService,
                                            IAnalyticsService analyticsService)
            : base(loggerFactory, navigationService)
        {
            this.exceptionHandler = exceptionHandler;
            this.dialogs = dialogs;
            this.messenger = messenger;
            this.patternRecognitionService = patternRecognitionService;
            this.countrySettingsService = countrySettingsService;
            this.launcherService = launcherService;
            this.analyticsService = analyticsService;
        }


        /// <summary>
        /// Copies the three navigation values into fields; the commands below read them later and
        /// never refresh them.
        /// </summary>
        public override void Prepare(SinglePatRecStateInfos parameter)
		{
            this.patRecParameter = parameter.Parameter;
            this.Article = parameter.Product;
            this.imagePath = parameter.ImagePath;
        }

        public override async Task Initialize()
        {
            // Awaited before the shop check, so the feedback flag is set even when the country has
            // no shop.
            FeedbackEnabled = await patternRecognitionService.IsFeedbackSupported();

            if (!countrySettingsService.HasFunction(CountryFunctions.EnableShop))
            {
                HasShopUrl = false;
                return;
            }

            // The result is discarded, so Initialize returns without waiting for the link.
            // HasShopUrl becomes true only after ShopUrl has been assigned, so a view that reacts
            // to the flag finds the URL already set. An ApiException leaves the flag false.
            _ = exceptionHandler.HandleFunction(async () =>
            {
                ShopUrl = await patternRecognitionService.GetLinkForMatNo(Article.MatNo);
                HasShopUrl = true;
            }, (ApiException exception) =>
            {
                HasShopUrl = false;
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Publishes the chosen article and the scan image path to subscribers, then pops the
        /// navigation stack back to the call-creation page.
        /// </summary>
        private void AddToServiceCall()
        {
            messenger.Publish(new PatternRecognitionArticleSelectedMessage(this, new PatternRecognitionResult { Article = this.Article, ImagePath = imagePath }));
            NavigationService.ChangePresentation(new MvxPopPresentationHint(typeof(CreateCallViewModel), true));
        }

        /// <summary>
        /// Opens the shop link, adding a SelectedMachine query parameter when an equipment number
        /// is known. For example, a shop URL with query "x=1" and equipment number "123" becomes
        /// "x=1&amp;SelectedMachine=123". Existing parameters are kept, and the indexer replaces
        /// any SelectedMachine value already in the query.
        /// </summary>
        private async Task SendOrder()
        {
            if (!HasShopUrl)
            {
                return;
            }

            UriBuilder uriBuilder = new UriBuilder(ShopUrl);
            if (!string.IsNullOrEmpty(patRecParameter.EquipmentNumber))
            {
                NameValueCollection query = HttpUtility.ParseQueryString(uriBuilder.Query);
                query["SelectedMachine"] = patRecParameter.EquipmentNumber;
                uriBuilder.Query = query.ToString();
            }
            // Logs the shop event before the launch, so it is recorded whether or not the launch
            // succeeds.
            analyticsService.LogEvent(AnalyticsConstants.Events.PatternRecognition.OpenShop);
            await launcherService.OpenUriAuthenticated(uriBuilder.Uri);
        }

        /// <summary>
        /// Fetches the category of this product through the exception handler while a loading
        /// dialog is shown.
        /// </summary>
        private async Task ShowMoreFromCategory()
        {
            dialogs.ShowLoading(AppResources.alert_loading_title);
            await exceptionHandler.HandleFunction(async () =>
            {
                var products = await patternRecognitionService.GetCategoryForMatNo(Article.MatNo);
                // Keeps at most the first 15 products; a shorter list is passed on whole.
                products = products.Take(15).ToList();
                // Hides the loading dialog before navigating, so it does not stay over the
                // category page.
                dialogs.HideLoading();
                var stateInfos = new CategoryProductsStateInfos(patRecParameter, products, imagePath);
                await this.NavigationService.Navigate<CategoryProductsViewModel, CategoryProductsStateInfos>(stateInfos);
            });
        }

        /// <summary>
        /// Opens the feedback address from the service in the plain launcher, not the authenticated
        /// one that SendOrder uses.
        /// </summary>
        private async Task OpenFeedback()
        {
            var uri = new Uri(patternRecognitionService.FeedbackUrl);
            await launcherService.OpenUri(uri);
        }
    }
}
