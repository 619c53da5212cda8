/*
 * Shows a list of articles passed in by navigation and lets the user narrow it with a search text,
 * open an article's detail page, or open a feedback link. Prepare copies the parameters into an
 * unfiltered source list (allArticles) and a bound, displayed list (Articles). Initialize then
 * asks the pattern recognition service whether each article is used on the current equipment.
 * MvvmCross calls Prepare before Initialize, so both lists and the parameter exist by the time
 * Initialize runs. Every later filter pass rebuilds Articles from allArticles.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Essentials;

namespace ServiceApp.Core.ViewModels.PatternRecognition
{
    public class CategoryProductsViewModel
        : MvxNavigationViewModel<CategoryProductsStateInfos, Infoformatnos>
    {
        private readonly IPatternRecognitionService patternRecognitionService;
        private readonly IExceptionHandler exceptionHandler;
        private readonly ILauncherService launcherService;

        private PatRecParameter parameter;
        private string imagePath;
        /// <summary>
        /// Filtering always starts from this full list, so clearing the search text brings every
        /// article back.
        /// </summary>
        private IEnumerable<Infoformatnos> allArticles;
        private MvxObservableCollection<Infoformatnos> articles;
        public MvxObservableCollection<Infoformatnos> Articles
        {
            get => articles;
            set => SetProperty(ref articles, value);
        }

        private string productSearchText;
        public string ProductSearchText
        {
            get => productSearchText;
            set => SetProperty(ref productSearchText, value);
        }

        private bool feedbackEnabled;
        public bool FeedbackEnabled
        {
            get => feedbackEnabled;
            set => SetProperty(ref feedbackEnabled, value);
        }

        public CategoryProductsViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IPatternRecognitionService patternRecognitionService,
            IExceptionHandler exceptionHandler,
            ILauncherService launcherService)
            : base(loggerFactory, navigationService)
        {
            this.patternRecognitionService = patternRecognitionService;
            this.exceptionHandler = exceptionHandler;
            this.launcherService = launcherService;
        }

        private IMvxCommand<Infoformatnos> selectedAsyncCommand;
        public IMvxCommand<Infoformatnos> SelectedAsyncCommand => selectedAsyncCommand ?? (selectedAsyncCommand = new MvxAsyncCommand<Infoformatnos>(SelectedArticle));

        private IMvxCommand openFeedbackCommand;

        public IMvxCommand OpenFeedbackCommand => openFeedbackCommand ?? (openFeedbackCommand = new MvxAsyncCommand(OpenFeedback));

        public override void Prepare(CategoryProductsStateInfos parameters)
        {
            allArticles = parameters.Articles;
            // The displayed collection is created once here; FilterProducts later changes its
            // contents rather than replacing it.
            Articles = new MvxObservableCollection<Infoformatnos>(allArticles);
            imagePath = parameters.ImagePath;
            parameter = parameters.Parameter;
        }

        public override async Task Initialize()
        {
            // The feedback flag is awaited before the material lookup starts.
            FeedbackEnabled = await patternRecognitionService.IsFeedbackSupported();

            if (Articles is not null)
            {
                // Example: articles A (null), B (true) and C (null). Only A and C are sent. If the
                // response lists A as used and leaves out C, then A becomes true, C becomes false
                // and B stays true.
                exceptionHandler.HandleFunction(
                    async () =>
                    {
                        // Only articles whose match state is still unknown (null) are sent to the
                        // service. Articles already marked keep their value.
                        var externalMats = Articles.Where(spareInfo => !spareInfo.IsCurrentEquipmentMatching.HasValue).Select(spareInfo => spareInfo.MatNo).ToList();
                        if (externalMats.Any())
                        {
                            // The response is keyed by material number for the lookup below;
                            // ToDictionary throws if the response holds the same material number
                            // twice.
                            var materialUsageList = (await patternRecognitionService.GetMaterialUsage(externalMats, parameter.EquipmentNumber))
                                .ToDictionary(dto => dto.MaterialNumber);

                            foreach (var prodInfo in Articles)
                            {
                                // Only articles without a value are set. An article missing from
                                // the response, or reported as unused, becomes false.
                                prodInfo.IsCurrentEquipmentMatching ??= materialUsageList.TryGetValue(prodInfo.MatNo, out var dto) && dto.IsUsed;
                            }
                        }
                    },
                    (ApiException exception) =>
                    {
                        Exception innerException = exception;

                        while (innerException?.InnerException is not null)
                        {
                            innerException = innerException.InnerException;
                        }

                        // Only the outer exception's message is logged.
                        Log.LogError(exception.Message);

                        return Task.CompletedTask;
                    });
            }
        }

        /// <summary>
        /// Every property change passes through here. A change to the search text refilters the
        /// list. NotIntercepted lets the notification still reach the bindings.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ProductSearchText))
            {
                FilterProducts();
            }

            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Case-insensitive substring match on Description or MatNo, using current-culture rules;
        /// FilterProducts calls it only when the search text is not blank.
        /// </summary>
        private bool ContainsProductSearchText(Infoformatnos p) =>
            p.Description.Contains(ProductSearchText, StringComparison.CurrentCultureIgnoreCase) ||
            p.MatNo.Contains(ProductSearchText, StringComparison.CurrentCultureIgnoreCase);

        private void FilterProducts()
        {
            // ReplaceWith swaps the items of the existing collection, so the view keeps the same
            // bound instance. Null, empty or whitespace-only search text shows all articles.
            Articles?.ReplaceWith(!string.IsNullOrWhiteSpace(productSearchText) ? allArticles.Where(ContainsProductSearchText) : allArticles);
        }

        private async Task SelectedArticle(Infoformatnos item)
        {
            // The detail page gets the same recognition parameter and image path, plus the chosen
            // article.
            var parameters = new SinglePatRecStateInfos(parameter, item, imagePath);

            await NavigationService.Navigate<PatRecProductDetailViewModel, SinglePatRecStateInfos>(parameters);
        }

        private async Task OpenFeedback()
        {
            // The Uri constructor throws if FeedbackUrl is null or not an absolute URI.
            var uri = new Uri(patternRecognitionService.FeedbackUrl);

            await launcherService.OpenUri(uri);
        }
    }
}
