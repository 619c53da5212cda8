/*
 * Drives a technical guide through four navigation view models. Each one receives a
 * TechnicalGuideFeedback in Prepare and passes it on by navigating to the next. The overview
 * builds that object from its call and the selected guide, and the disclaimer loads a
 * culture-specific HTML text. The detail page downloads the guide file in Initialize and records
 * its path on the guide. The feedback page fills in the rating and comment, sends them, and
 * navigates to the call details only when sending succeeded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels.TechnicalGuide
{
    // A guide goes: overview -> disclaimer -> the guide -> feedback -> back to the call. From the
    // disclaimer on, a TechnicalGuideFeedback carries the call and the guide.

    /// <summary>The technical guides found for a call.</summary>
    public class TechnicalGuideOverviewViewModel : MvxNavigationViewModel<TechnicalGuideOverviewParameter>
    {
        public TechnicalGuideOverviewViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService) : base(logFactory, navigationService)
        {
            // A new TechnicalGuideFeedback is built for each selection, pairing the chosen guide
            // with the ServiceCall set in Prepare.
            SelectedCommand = new MvxAsyncCommand<Models.TechnicalGuide>(guide =>
                NavigationService.Navigate<TechnicalGuideDisclaimerViewModel, TechnicalGuideFeedback>(new TechnicalGuideFeedback { ServiceCall = ServiceCall, TechnicalGuide = guide }));
            BackCommand = new MvxAsyncCommand(() => NavigationService.Close(this));
        }

        public ServiceCall ServiceCall { get; private set; }
        public IList<Models.TechnicalGuide> Guides { get; private set; }
        public IMvxAsyncCommand<Models.TechnicalGuide> SelectedCommand { get; }
        public IMvxAsyncCommand BackCommand { get; }

        public override void Prepare(TechnicalGuideOverviewParameter parameter)
        {
            ServiceCall = parameter.ServiceCall;
            Guides = parameter.TechnicalGuides;
        }
    }

    /// <summary>The disclaimer (technical_guide_disclaimer_xx.html, else _en) the user accepts before a guide.</summary>
    public class TechnicalGuideDisclaimerViewModel : MvxNavigationViewModel<TechnicalGuideFeedback>
    {
        private readonly IMvxResourceLoader resourceLoader;
        private readonly ICultureHelper cultureHelper;
        private TechnicalGuideFeedback guide;

        public TechnicalGuideDisclaimerViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService,
            IMvxResourceLoader resourceLoader, ICultureHelper cultureHelper) : base(logFactory, navigationService)
        {
            this.resourceLoader = resourceLoader;
            this.cultureHelper = cultureHelper;
            // Submit passes the TechnicalGuideFeedback it was prepared with on to the detail page
            // unchanged.
            SubmitCommand = new MvxAsyncCommand(() => NavigationService.Navigate<TechnicalGuideDetailViewModel, TechnicalGuideFeedback>(guide));
        }

        public string DisclaimerText { get; private set; }
        public IMvxAsyncCommand SubmitCommand { get; }

        public override void Prepare(TechnicalGuideFeedback parameter)
        {
            guide = parameter;
            // The language part is the UI culture's two-letter ISO code, formatted into
            // Constants.TechnicalGuides.DisclaimerFile. For fr-CA that code is "fr".
            var fileName = string.Format(Constants.TechnicalGuides.DisclaimerFile, cultureHelper.GetUICulture().TwoLetterISOLanguageName);
            if (!resourceLoader.ResourceExists(fileName))
            {
                // When the localized file is missing, the name is rebuilt with
                // Constants.FallbackCultureCode.
                fileName = string.Format(Constants.TechnicalGuides.DisclaimerFile, Constants.FallbackCultureCode);
            }
            // Existence is checked again because the fallback file may be absent too. In that case
            // DisclaimerText stays null and GetTextResource is not called.
            DisclaimerText = resourceLoader.ResourceExists(fileName) ? resourceLoader.GetTextResource(fileName) : null;
        }
    }

    /// <summary>Shows the guide, downloaded for the call; going on leads to the feedback.</summary>
    public class TechnicalGuideDetailViewModel : MvxNavigationViewModel<TechnicalGuideFeedback>
    {
        private readonly ITechnicalGuideService technicalGuideService;
        private readonly IExceptionHandler exceptionHandler;
        private TechnicalGuideFeedback guide;
        private string fileUri;

        public TechnicalGuideDetailViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService,
            ITechnicalGuideService technicalGuideService, IExceptionHandler exceptionHandler) : base(logFactory, navigationService)
        {
            this.technicalGuideService = technicalGuideService;
            this.exceptionHandler = exceptionHandler;
            // NavigationCommand neither waits for nor checks the download; it passes the guide on
            // as it currently stands.
            NavigationCommand = new MvxAsyncCommand(() => NavigationService.Navigate<TechnicalGuideFeedbackViewModel, TechnicalGuideFeedback>(guide));
        }

        /// <summary>
        /// SetProperty raises change notification, so the view sees the path once the download in
        /// Initialize finishes.
        /// </summary>
        public string FileUri
        {
            get => fileUri;
            private set => SetProperty(ref fileUri, value);
        }

        public IMvxAsyncCommand NavigationCommand { get; }

        public override void Prepare(TechnicalGuideFeedback parameter)
        {
            guide = parameter;
        }

        public override Task Initialize() => exceptionHandler.HandleFunction(async () =>
        {
            // The downloaded path is written both to FileUri and to the guide's
            // TechnicalGuide.FilePath. That way the TechnicalGuideFeedback passed on to the
            // feedback page carries it.
            FileUri = guide.TechnicalGuide.FilePath = await technicalGuideService.Download(guide.ServiceCall, guide.TechnicalGuide);
        });
    }

    /// <summary>Rates the guide (required) with an optional comment, then returns to the call.</summary>
    public class TechnicalGuideFeedbackViewModel : MvxNavigationViewModel<TechnicalGuideFeedback>
    {
        private readonly ITechnicalGuideService technicalGuideService;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserDialogs userDialogs;
        private TechnicalGuideFeedback feedback;

        public TechnicalGuideFeedbackViewModel(ILoggerFactory logFactory, IMvxNavigationService navigationService,
            ITechnicalGuideService technicalGuideService, IExceptionHandler exceptionHandler, IUserDialogs userDialogs) : base(logFactory, navigationService)
        {
            this.technicalGuideService = technicalGuideService;
            this.exceptionHandler = exceptionHandler;
            this.userDialogs = userDialogs;
            // The component receives SendFeedback as a delegate. The rating and comment are read
            // back from its IsPositive and UserFeedback.
            FeedbackViewModel = new FeedbackViewModel(SendFeedback);
        }

        public FeedbackViewModel FeedbackViewModel { get; }

        public override void Prepare(TechnicalGuideFeedback parameter)
        {
            feedback = parameter;
        }

        private async Task SendFeedback()
        {
            // A null IsPositive means no rating was chosen. The user gets an alert and nothing is
            // sent; the comment alone is not checked.
            if (FeedbackViewModel.IsPositive == null)
            {
                await userDialogs.AlertAsync(AppResources.alert_fill_out_all_required_fields, AppResources.alert_insufficient_input, AppResources.alert_option_ok);
                return;
            }

            // True maps to Good and false maps to Bad.
            feedback.TechnicalGuideRating = FeedbackViewModel.IsPositive.Value ? TechnicalGuideRating.Good : TechnicalGuideRating.Bad;
            feedback.UserFeedback = FeedbackViewModel.UserFeedback;
            // HandleFunction's awaited bool decides navigation. False leaves the user on the
            // feedback page, with the rating and comment already written onto feedback.
            if (await exceptionHandler.HandleFunction(() => technicalGuideService.SendFeedback(feedback)))
            {
                // CallDetailsViewModel takes the guide pages off the stack below it.
                await NavigationService.Navigate<CallDetailsViewModel, CallDetailsParameter>(new CallDetailsParameter(feedback.ServiceCall, false));
            }
        }
    }
}
