/*
 * Carries out the standard amend of a service call. It adds an error number component to the base
 * class's description and media steps. AmendCase asks about media, runs the amend steps behind a
 * loading indicator and shows a success toast only if no step failed. It then closes the screen.
 * If the error numbers sent to the server turned up technical guides, it alerts the user and opens
 * the guide overview. The error number step sets HasNewTechnicalGuides, and the guide step after
 * closing reads it.
 */
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure.Exceptions.Handler;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;
using ServiceApp.Core.ViewModels.TechnicalGuide;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels {
    public class AmendCallViewModel : AmendCallBaseViewModel {
        private readonly ITechnicalGuideService technicalGuideService;
        private readonly ICultureHelper cultureHelper;

        public ErrorNumberViewModel ErrorNumberViewModel { get; }

        /// <summary>
        /// Set only when error numbers are sent without failure, and read after the screen closes
        /// to decide whether guides are fetched.
        /// </summary>
        public bool HasNewTechnicalGuides { get; private set; }

        public AmendCallViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IUserDialogs userDialogs,
            IUserService userService,
            IUserSettingsService userSettingsService,
            IExceptionHandler exceptionHandler,
            IServiceCallRepository serviceCallRepo,
            IServiceCallService serviceCallService,
            IServiceCallMediaRepository serviceCallMediaRepo,
            IServiceCallFileSystem fileSystem,
            IMediaCapture mediaCapture,
            IMediaUploader mediaUploader,
            IInputValidator inputValidator,
            ITechnicalGuideService technicalGuideService,
            ICultureHelper cultureHelper,
            IErrorNumberService errorNumberService) : base(
            loggerFactory,
            navigationService,
            messenger,
            userDialogs,
            userService,
            userSettingsService,
            exceptionHandler,
            serviceCallRepo,
            serviceCallService,
            serviceCallMediaRepo,
            fileSystem,
            mediaCapture,
            mediaUploader
        ) {
            this.technicalGuideService = technicalGuideService;
            this.cultureHelper = cultureHelper;
            ErrorNumberViewModel = new ErrorNumberViewModel(userDialogs, inputValidator, errorNumberService);
        }

        /// <summary>
        /// The base Prepare runs first, so the parameter is stored before the error component is
        /// prepared with the same call.
        /// </summary>
        public override void Prepare(AmendCallParameter parameter) {
            base.Prepare(parameter);

            ErrorNumberViewModel.Prepare(parameter.ServiceCall);
        }

        /// <summary>
        /// Both child components are torn down; the error component is cast to MvxViewModel to call
        /// its ViewDestroy.
        /// </summary>
        public override void ViewDestroy(bool viewFinishing = true) {
            base.ViewDestroy(viewFinishing);

            ((MvvmCross.ViewModels.MvxViewModel) ErrorNumberViewModel).ViewDestroy(viewFinishing);
        }

        public override async Task AmendCase() {
            // Cancel returns before the loading indicator shows, so nothing is sent and the screen
            // stays open.
            UploadMedia shouldUploadMedia = await MediaHelper.ShouldUploadMedia(UserDialogs, UserSettingsService, MediaUploadViewModel.GetUploadMedia());

            if (shouldUploadMedia == Models.Enums.UploadMedia.Cancel) {
                return;
            }

            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            // The steps run in a fixed order. The description goes first, then the media decision,
            // then the error numbers, and each failure only clears HasAmendBeenSuccessful, so
            // later steps still run.
            await AmendDescription();
            UploadMedia(shouldUploadMedia);
            await AddErrorNumbers();
            UserDialogs.HideLoading();

            if (HasAmendBeenSuccessful) {
                UserDialogs.Toast(AppResources.alert_valdano_call_amended);
            }

            // The screen closes even after a failed step; the guide lookup runs after closing,
            // using the flag set during AddErrorNumbers.
            await NavigationService.Close(this);
            await ShowPotentialTechnicalGuides();
        }

        private async Task AddErrorNumbers() {
            // AddErrorNo runs before the check below, so its effect on the entries counts when
            // deciding whether to send.
            ErrorNumberViewModel.AddErrorNo();

            // Nothing is sent unless there are entries and the component is visible; in that case
            // the guide flag stays false.
            if (!ErrorNumberViewModel.HasErrors || !ErrorNumberViewModel.IsVisible) {
                return;
            }

            bool success = await ExceptionHandler.HandleFunction(async () => {
                HasNewTechnicalGuides = (await ServiceCallService.AddErrorNumbers(ServiceCall, ErrorNumberViewModel.ErrorEntries)).HasTechnicalGuides;
            });

            if (success) {
                // The sent numbers are joined for the log; for example, entries E12 and E40 become
                // "E12, E40".
                var errorsAddedString = string.Join(", ", ErrorNumberViewModel.ErrorEntries.Select(e => e.ErrorNumber));
                AddActionLogEntry(errorsAddedString, ActionLogEntryType.HmiError);
            } else {
                HasAmendBeenSuccessful = false;
            }
        }

        private async Task ShowPotentialTechnicalGuides() {
            if (!HasNewTechnicalGuides) {
                return;
            }

            // The list starts empty, so a failed fetch leaves it empty and the check below stops.
            var guides = new System.Collections.Generic.List<Models.TechnicalGuide>();
            // The guides are requested in the current UI culture.
            var locale = cultureHelper.GetUICulture();

            bool success = await ExceptionHandler
                .HandleFunction(async () => guides = (await technicalGuideService.GetAll(ServiceCall, locale)).ToList());

            // Stops on a failed fetch or an empty list, so no alert appears when there is nothing
            // to show.
            if (!success || !guides.Any()) {
                return;
            }

            // The user has to dismiss the alert before the overview opens with the call and the
            // fetched guides.
            await UserDialogs.AlertAsync(AppResources.alert_txt_product_report, null, AppResources.alert_option_ok);

            var param = new TechnicalGuideOverviewParameter(ServiceCall, guides);
            await NavigationService.Navigate<TechnicalGuideOverviewViewModel,
                TechnicalGuideOverviewParameter>(param);
        }
    }
}
