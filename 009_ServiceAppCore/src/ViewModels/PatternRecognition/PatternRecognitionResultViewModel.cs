/*
 * Shows the results of an image search: spare parts ranked by score, matching categories, and the
 * scanned image. ViewAppearing rebuilds both lists from the searcher service's categories, offers
 * and offer scores. It does so when no list exists yet, a crop was requested, the search was
 * filtered, or the user has not navigated onward. Every forward navigation sets navigated, so
 * returning from a detail screen keeps the current lists. After the lists are set, a background
 * task asks which material numbers are used on the equipment and fills in
 * IsCurrentEquipmentMatching. Retake and SelectImage restart the scanner and subscribe to
 * ScanFinishedMessage; the handler unsubscribes and then either opens a new result screen or
 * reruns ViewAppearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Acr.UserDialogs;
using ServiceApp.Core.Models.Attributes;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.Resources;
using Xamarin.Essentials;

namespace ServiceApp.Core.ViewModels.PatternRecognition
{
    [RemoveFromNavigationStack(typeof(PatRecScanTipsViewModel), onlyRemoveWhenLast: false)]
    public class PatternRecognitionResultViewModel : MvxNavigationViewModel<PatRecParameter>
    {
        private readonly IExceptionHandler exceptionHandler;
        private readonly IPatternRecognitionService patternRecognitionService;
        private readonly IUserDialogs dialogs;
        private readonly IMvxMessenger messenger;
        private readonly INyrisSearcherService searcherService;
        private readonly IAnalyticsService analyticsService;
        private readonly ILauncherService launcherService;

        /// <summary>
        /// cropping is true from SelectImage until the next reload, which it forces. navigated is
        /// set by SelectCategory, SelectArticle and AddImageToServiceCall, and is cleared by a
        /// reload and by Retake.
        /// </summary>
        private bool cropping;
        private bool navigated;
        private PatRecParameter patRecParameter;
        private bool showIndicator;
        private bool feedbackEnabled;
        /// <summary>
        /// Holds the one current ScanFinishedMessage subscription; Retake and SelectImage each
        /// overwrite it.
        /// </summary>
        private MvxSubscriptionToken scanFinishedToken;
        /// <summary>
        /// This reads patRecParameter, so it requires Prepare to have run.
        /// </summary>
        public bool HasServiceCall => patRecParameter.ServiceCall != null;

        public bool ShowIndicator { get => showIndicator; set => SetProperty(ref showIndicator, value); }

        /// <summary>
        /// True both before the first load (null) and when a load returned no items.
        /// </summary>
        public bool IsSpareInfoForMatNosEmpty => SpareInfoForMatNos == null || !SpareInfoForMatNos.Any();

        private IEnumerable<Infoformatnos> spareInfoForMatNos;
        public IEnumerable<Infoformatnos> SpareInfoForMatNos
        {
            get => spareInfoForMatNos;
            set
            {
                // The callback runs only when the value actually changed, keeping
                // IsSpareInfoForMatNosEmpty in step with the list.
                SetProperty(ref spareInfoForMatNos, value, () => RaisePropertyChanged(nameof(IsSpareInfoForMatNosEmpty)));
            }
        }

        public bool IsCategoriesEmpty => Categories == null || !Categories.Any();

        private IEnumerable<PatRecCategory> categories;
        public IEnumerable<PatRecCategory> Categories
        {
            get => categories;
            set
            {
                SetProperty(ref categories, value, () => RaisePropertyChanged(nameof(IsCategoriesEmpty)));
            }
        }

        private string imagePath;
        public string ImagePath { get => imagePath; set => SetProperty(ref imagePath, value); }

        public bool FeedbackEnabled { get => feedbackEnabled; set => SetProperty(ref feedbackEnabled, value); }

        private IMvxCommand<Infoformatnos> selectArticleCommand;
        /// <summary>
        /// Each command is created lazily once with ??=, so bindings keep receiving the same
        /// instance.
        /// </summary>
        public IMvxCommand<Infoformatnos> SelectArticleCommand => selectArticleCommand ??= new MvxAsyncCommand<Infoformatnos>(SelectArticle);

        private IMvxCommand addImageToServiceCallCommand;
        public IMvxCommand AddImageToServiceCallCommand => addImageToServiceCallCommand ??= new MvxAsyncCommand(AddImageToServiceCall);

        private IMvxCommand retakeCommand;
        public IMvxCommand RetakeCommand => retakeCommand ??= new MvxCommand(Retake);

        private IMvxAsyncCommand<int> selectCategoryCommand;
        public IMvxAsyncCommand<int> SelectCategoryCommand => selectCategoryCommand ??= new MvxAsyncCommand<int>(SelectCategory);

        private IMvxCommand imageCommand;
        public IMvxCommand ImageCommand => imageCommand ??= new MvxCommand(SelectImage);

        private IMvxCommand openFeedbackCommand;
        public IMvxCommand OpenFeedbackCommand => openFeedbackCommand ??= new MvxAsyncCommand(OpenFeedback);

        public PatternRecognitionResultViewModel(ILoggerFactory loggerFactory,
                                                 IMvxNavigationService navigationService,
                                                 IExceptionHandler exceptionHandler,
                                                 IPatternRecognitionService patternRecognitionService,
                                                 IUserDialogs dialogs,
                                                 IMvxMessenger messenger,
                                                 INyrisSearcherService searcherService,
                                                 IAnalyticsService analyticsService,
                                                 ILauncherService launcherService) : base(loggerFactory, navigationService)
        {
            this.exceptionHandler = exceptionHandler;
            this.patternRecognitionService = patternRecognitionService;
            this.dialogs = dialogs;
            this.messenger = messenger;
            this.searcherService = searcherService;
            this.analyticsService = analyticsService;
            this.launcherService = launcherService;
        }

        public override void Prepare(PatRecParameter parameter)
        {
            base.Prepare();
            this.patRecParameter = parameter;
        }

        public override async Task Initialize()
        {
            // Feedback support is queried once per instance, not on every appearance.
            FeedbackEnabled = await patternRecognitionService.IsFeedbackSupported();
        }

        public override async void ViewAppearing()
        {
            ImagePath = searcherService.ImagePath;
            // Example: after SelectArticle and a return, the list is non-null, cropping is false,
            // the search is not filtered and navigated is true. Every condition is false, so the
            // lists are kept. On the first appearance the list is null, so a reload happens.
            if (SpareInfoForMatNos == null || cropping || searcherService.IsFiltered || !navigated)
            {
                ShowIndicator = true;
                dialogs.ShowLoading(AppResources.alert_loading_title);
                // The flags are reset before any await, so the next appearance reloads only if
                // something sets them again.
                navigated = false;
                searcherService.IsFiltered = false;
                cropping = false;
                // Results are gathered into local lists and assigned to the bound properties only
                // after both fetches.
                var categoryList = new List<PatRecCategory>();
                var spareInfoList = new List<Infoformatnos>();
                if (searcherService.Categories?.Count > 0)
                {
                    await exceptionHandler.HandleFunction(async () =>
                    {
                        var categoryResult = await patternRecognitionService.GetLocalizedCategories(searcherService.Categories);
                        categoryList.AddRange(categoryResult);
                    });
                }

                if (searcherService.Offers?.Count > 0)
                {
                    await exceptionHandler.HandleFunction(async () =>
                    {
                        var spareInfoForMatNos = (await patternRecognitionService.GetSparesInfoForMatNos(searcherService.Offers)).ToList();
                        // Scores are sorted highest first. Find returns the first match, so when
                        // one MatNo has several scores, the highest is used.
                        var offersScore = (searcherService.OffersScores ?? Enumerable.Empty<OffersScore>()).OrderByDescending(e => e.Score).ToList();
                        foreach (var spareInfoForMatNo in spareInfoForMatNos)
                        {
                            // Scores are scaled by 100, so 0.87 becomes 87. Offers with no score
                            // entry get float.MinValue and sort last.
                            spareInfoForMatNo.Score = offersScore.Find(e => e.MatNo == spareInfoForMatNo.MatNo)?.Score * 100 ?? float.MinValue;
                        }
                        spareInfoList.AddRange(spareInfoForMatNos.OrderByDescending(e => e.Score));
                    });

                }

                Categories = categoryList;
                SpareInfoForMatNos = spareInfoList;

                if (SpareInfoForMatNos.Any())
                {
                    // This call is discarded, not awaited. The loading dialog closes before the
                    // usage results arrive, and the matching flags are set on the listed items
                    // afterwards.
                    _ = exceptionHandler.HandleFunction(async () =>
                    {
                        // Only items whose matching is still unknown are requested, so values
                        // already resolved are not fetched again.
                        var matNos = SpareInfoForMatNos.Where(spareInfo => !spareInfo.IsCurrentEquipmentMatching.HasValue).Select(spareInfo => spareInfo.MatNo).ToList();
                        if (matNos.Any())
                        {
                            analyticsService.LogEvent(AnalyticsConstants.Events.PatternRecognition.RecognizedObject);
                            // The result is keyed by MaterialNumber; a duplicate number in the
                            // response would make ToDictionary throw.
                            var matMatches = (await patternRecognitionService.GetMaterialUsage(matNos, patRecParameter.EquipmentNumber)).ToDictionary(dto => dto.MaterialNumber);
                            foreach (var spareInfoForMatNo in SpareInfoForMatNos.Where(spareInfo => !spareInfo.IsCurrentEquipmentMatching.HasValue))
                            {
                                // Items missing from the response are set to false rather than
                                // left null, so they are not requested again.
                                spareInfoForMatNo.IsCurrentEquipmentMatching = matMatches.TryGetValue(spareInfoForMatNo.MatNo, out var matMatch) && matMatch.IsUsed;
                            }
                        }
                    }, (ApiException exception) =>
                    {
                        // ApiException is handled here by walking to the innermost exception and
                        // logging only its message as a warning.
                        Exception innerException = exception;
                        while (innerException?.InnerException != null)
                        {
                            innerException = innerException.InnerException;
                        }

                        Log.LogWarning(innerException?.Message);
                        return System.Threading.Tasks.Task.CompletedTask;
                    });
                }

                dialogs.HideLoading();
                ShowIndicator = false;
            }
        }

        /// <summary>
        /// With a service call this screen closes first; either way a fresh result screen opens
        /// once the scan finishes.
        /// </summary>
        private void Retake()
        {
            navigated = false;
            cropping = false;
            // cropping was just set to false, so the scanner restarts without cropping.
            searcherService.StartNyris(cropping);
            if (HasServiceCall)
            {
                NavigationService.Close(this);
                analyticsService.LogEvent(AnalyticsConstants.Events.PatternRecognition.Canceled);
            }
            // The subscription is made even after Close, and its handler still runs on this
            // instance.
            scanFinishedToken = messenger.Subscribe<ScanFinishedMessage>(ResultNavigation);
        }

        private async void ResultNavigation(ScanFinishedMessage obj)
        {
            // Unsubscribing first means one finished scan causes only one navigation.
            if (scanFinishedToken != null) messenger.Unsubscribe<ScanFinishedMessage>(scanFinishedToken);
            // The new result screen reuses the same parameter, so equipment and service-call
            // context carry over.
            await NavigationService.Navigate<PatternRecognitionResultViewModel, PatRecParameter>(patRecParameter);
        }

        private async Task SelectCategory(int categoryId)
        {
            // Set before loading, so returning from the category screen keeps the current lists.
            navigated = true;
            dialogs.ShowLoading(AppResources.alert_loading_title);
            await exceptionHandler.HandleFunction(async () =>
            {
                List<Infoformatnos> infoformatnosForCategory = (await patternRecognitionService.GetMatNosForCategoryId(categoryId)).ToList();
                foreach (var spareInfo in infoformatnosForCategory)
                {
                    // Copies scores from the main result list onto the category items by MatNo.
                    // Category items that are not in that list keep the score the service
                    // returned.
                    foreach (var s in spareInfoForMatNos)
                    {
                        if (spareInfo.MatNo == s.MatNo) spareInfo.Score = s.Score;
                    }
                }
                // Only the 15 highest-scoring items are passed on.
                infoformatnosForCategory = infoformatnosForCategory.OrderByDescending(e => e.Score).Take(15).ToList();
                // The loading dialog is hidden inside the handler, before navigating.
                dialogs.HideLoading();
                var parameter = new CategoryProductsStateInfos(patRecParameter, infoformatnosForCategory, imagePath);
                await NavigationService.Navigate<CategoryProductsViewModel, CategoryProductsStateInfos>(parameter);
            });

        }

        private async Task SelectArticle(Infoformatnos item)
        {
            navigated = true;
            analyticsService.LogEvent(AnalyticsConstants.Events.PatternRecognition.Selected, new Dictionary<string, string> { { AnalyticsConstants.Parameters.PatternRecognition.MaterialNumber, item.MatNo } });
            var parameter = new SinglePatRecStateInfos(patRecParameter, item, imagePath);
            await NavigationService.Navigate<PatRecProductDetailViewModel, SinglePatRecStateInfos>(parameter);
        }

        private async Task AddImageToServiceCall()
        {
            navigated = true;
            // Sends the current image path to subscribers of
            // PatternRecognitionArticleSelectedMessage before this screen closes.
            messenger.Publish(new PatternRecognitionArticleSelectedMessage(this,
                                                                           new PatternRecognitionResult
                                                                           {
                                                                               ImagePath = ImagePath
                                                                           }));
            await NavigationService.Close(this);
        }

        private void SelectImage()
        {
            // Besides being passed to StartNyris, cropping = true forces a reload on the next
            // ViewAppearing.
            cropping = true;
            searcherService.StartNyris(cropping);
            scanFinishedToken = messenger.Subscribe<ScanFinishedMessage>(Cropping);
        }

        private void Cropping(ScanFinishedMessage message)
        {
            // This screen stays open, so ViewAppearing is called directly to rebuild the lists;
            // cropping is still true, so the reload condition holds.
            ViewAppearing();
            if (scanFinishedToken != null) messenger.Unsubscribe<ScanFinishedMessage>(scanFinishedToken);
        }

        private async Task OpenFeedback()
        {
            // FeedbackUrl must be an absolute URI string, because the Uri constructor throws
            // otherwise.
            var uri = new Uri(patternRecognitionService.FeedbackUrl);
            await launcherService.OpenUri(uri);
        }
    }
}
