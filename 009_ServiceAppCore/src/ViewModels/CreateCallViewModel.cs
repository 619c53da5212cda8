/*
 * Drives the screen for creating or editing a service call: Prepare receives the ServiceCall,
 * Initialize fills the pickers from the product, software and error-type repositories, and each
 * picker choice is written straight back onto that ServiceCall. Choosing a product name or
 * software type narrows the list to matching entries, and a single match is selected
 * automatically, which then refreshes the service-contract, pattern-recognition and
 * application-options flags. Contact picking and pattern recognition hand work to other screens
 * and wait for replies through messenger subscriptions whose tokens live in fields. Submit
 * validates, asks about media and recent similar cases, sends the call, starts media upload and
 * opens call details, while Cancel and Delete save or remove a local draft. Prepare must run
 * before Initialize, because Initialize reads ServiceCall.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Microsoft.Extensions.Logging;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;
using ServiceApp.Core.ViewModels.PatternRecognition;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels
{
    /// <summary>
    /// Receives the call to edit as its navigation parameter, which MvvmCross hands to Prepare
    /// before Initialize runs.
    /// </summary>
    public class CreateCallViewModel : CreateCallBaseViewModel,
        IMvxViewModel<ServiceCall>,
        IPageCancelCommand
    {
        private readonly ICountrySettingsService countrySettingsService;
        private readonly ICustomerService customerService;
        private readonly IErrorTypesRepository errorTypesRepo;
        private readonly IProductRepository productRepo;
        private readonly INyrisSearcherService nyrisSearcherService;
        private readonly ISoftwareRepository softwareRepo;
        private readonly IUserService userService;
        private readonly IUserSettingsService userSettingsService;
        private readonly IMachineSelectionRepository machineSelectionRepo;
        private readonly IContactCapture contactCapture;
        private readonly IInputValidator inputValidator;
        private readonly IMvxMessenger messenger;
        private readonly IAnalyticsService analyticsService;
        private readonly IMediaCapture mediaCapture;
        /// <summary>
        /// Tokens for the messenger subscriptions opened when the contact picker or pattern
        /// recognition starts; the handlers release them so that one reply is handled once.
        /// </summary>
        private MvxSubscriptionToken scanFinishedToken;
        private MvxSubscriptionToken contactSelectedToken;
        private MvxSubscriptionToken patRecResultToken;

        /// <summary>
        /// Child view models built in the constructor; Prepare gives the media and error-number
        /// children the same ServiceCall this screen edits.
        /// </summary>
        public CallMediaUploadViewModel MediaUploadViewModel { get; }
        public ErrorNumberViewModel ErrorNumberViewModel { get; }
        public ApplicationOptionsViewModel ApplicationOptionsViewModel { get; }

        private IList<string> availableProductNames;
        public IList<string> AvailableProductNames
        {
            get => availableProductNames;
            set => SetProperty(ref availableProductNames, value);
        }

        private IList<string> availableSoftwareTypes;
        public IList<string> AvailableSoftwareTypes
        {
            get => availableSoftwareTypes;
            set => SetProperty(ref availableSoftwareTypes, value);
        }

        private string affectedProductName;
        public string AffectedProductName
        {
            get => affectedProductName;
            set
            {
                // Each new name reloads the products stored under that name, and the
                // AvailableProductsByName setter then decides which of them is selected.
                SetProperty(ref affectedProductName, value);
                AvailableProductsByName = productRepo.GetStoredProductsByName(value);
            }
        }

        private string affectedSoftwareType;
        public string AffectedSoftwareType
        {
            get => affectedSoftwareType;
            set
            {
                // Same chain as the product name: the type reloads its software list, and that
                // list's setter picks the selection.
                SetProperty(ref affectedSoftwareType, value);
                AvailableSoftwareByType = softwareRepo.GetStoredSoftwareByType(value);
            }
        }

        private IList<Product> availableProductsByName;
        public IList<Product> AvailableProductsByName
        {
            get => availableProductsByName;
            set
            {
                SetProperty(ref availableProductsByName, value);
                // A list with exactly one product selects it automatically; with zero or several
                // entries the selection is cleared to null and the user must choose.
                AffectedProductByName = value.Count == 1 ? value.First() : null;
                // IsAffectedProductsAvailable is computed from this list, so bindings are told
                // about it by hand.
                RaisePropertyChanged(nameof(IsAffectedProductsAvailable));
            }
        }

        private IList<Software> availableSoftwareByType;

        public IList<Software> AvailableSoftwareByType
        {
            get => availableSoftwareByType;
            set
            {
                SetProperty(ref availableSoftwareByType, value);
                AffectedSoftwareByType = value.Count == 1 ? value.First() : null;
            }
        }

        private Product affectedProductByName;
        public Product AffectedProductByName
        {
            get => affectedProductByName;
            // The assignment returns at once and the work below runs on a thread-pool task, so the
            // getter can still return the old product until that task has run.
            set => Task.Run(async () =>
            {
                // A sole available product wins over the assigned value; with list [P1], assigning
                // null still stores P1, so a single match cannot be cleared.
                var productToSet = AvailableProductsByName.Count == 1 ? AvailableProductsByName.First() : value;

                SetProperty(ref affectedProductByName, productToSet, nameof(AffectedProductByName));
                ServiceCall.AffectedProduct = productToSet;
                // HasServiceContract reads the backing field set just above, so the agreement flag
                // reflects the new product's contract state.
                ServiceCall.ShowServiceAgreementInfos = ShouldShowServiceAgreementInformation;
                // These computed properties all depend on the selected product and are refreshed
                // in turn.
                await RaisePropertyChanged(nameof(HasServiceContract));
                await RaisePropertyChanged(nameof(ShouldShowServiceAgreementInformation));
                await RaisePropertyChanged(nameof(ErrorNumberViewModel));
                await RaisePropertyChanged(nameof(IsPatternRecognitionEnabled));
                await RaisePropertyChanged(nameof(IsApplicationOptionsVisible));
                await RaisePropertyChanged(nameof(IsAffectedProductsAvailable));
            });
        }

        public bool IsAffectedProductsAvailable => AvailableProductsByName?.Count > 0;

        private Software affectedSoftwareByType;
        public Software AffectedSoftwareByType
        {
            get => affectedSoftwareByType;
            set => Task.Run(async () =>
            {
                // Same single-entry rule as for products: with only one software entry, that entry
                // is stored whatever value was assigned.
                var productToSet = AvailableSoftwareByType.Count == 1 ? AvailableSoftwareByType.First() : value;

                SetProperty(ref affectedSoftwareByType, productToSet, nameof(AffectedSoftwareByType));
                ServiceCall.Software = productToSet;
                // The flags chosen before a software entry existed are copied onto it here; the
                // classification is copied only when one is set, so an empty choice leaves the
                // entry's own value.
                if (ServiceCall.Software != null)
                {
                    if (SoftwareProblemClassification.HasValue)
                    {
                        ServiceCall.Software.SoftwareProblemClassification = SoftwareProblemClassification;
                    }
                    ServiceCall.Software.IsInstallationProblem = IsInstallationProblem;
                    ServiceCall.Software.IsLicenseIssue = IsLicenseIssue;
                }
                await RaisePropertyChanged(nameof(HasSoftwareModules));
                await RaisePropertyChanged(nameof(SoftwareModulePickerTitle));
            });
        }

        private IList<SoftwareProblemClassification> softwareProblemClassifications;
        public IList<SoftwareProblemClassification> SoftwareProblemClassifications
        {
            get => softwareProblemClassifications;
            set => SetProperty(ref softwareProblemClassifications, value);
        }

        private SoftwareProblemClassification? softwareProblemClassification;
        public SoftwareProblemClassification? SoftwareProblemClassification
        {
            get => softwareProblemClassification;
            set
            {
                // Kept locally as well as on the call's software; before any software is chosen
                // only the local value exists, and AffectedSoftwareByType copies it on later.
                SetProperty(ref softwareProblemClassification, value);
                if (ServiceCall.Software != null)
                {
                    ServiceCall.Software.SoftwareProblemClassification = value;
                }
            }
        }

        private bool isLicenseIssue;
        public bool IsLicenseIssue
        {
            get => isLicenseIssue;
            set
            {
                SetProperty(ref isLicenseIssue, value);
                if (ServiceCall.Software != null)
                {
                    ServiceCall.Software.IsLicenseIssue = value;
                }
            }
        }

        private bool isInstallationProblem;
        public bool IsInstallationProblem
        {
            get => isInstallationProblem;
            set
            {
                SetProperty(ref isInstallationProblem, value);
                if (ServiceCall.Software != null)
                {
                    ServiceCall.Software.IsInstallationProblem = value;
                }
            }
        }

        private IList<ErrorType> errorTypes;
        public IList<ErrorType> ErrorTypes
        {
            get => errorTypes;
            set => SetProperty(ref errorTypes, value);
        }

        private ErrorType errorType;
        public ErrorType ErrorType
        {
            get => errorType;
            // The callback runs only when the value actually changes, so choosing the same error
            // type again neither updates the call nor raises notifications.
            set => SetProperty(ref errorType, value, () =>
            {
                ServiceCall.ErrorType = value;
                RaisePropertyChanged(nameof(IsErrorTypeSoftware));
                RaisePropertyChanged(nameof(IsErrorTypeProgramming));
                RaisePropertyChanged(nameof(IsApplicationOptionsVisible));
                RaisePropertyChanged(nameof(IsPatternRecognitionEnabled));
                RaisePropertyChanged(nameof(ErrorNumberViewModel));
            });
        }

        private IList<string> salutationItems;
        public IList<string> SalutationItems
        {
            get => salutationItems;
            private set => SetProperty(ref salutationItems, value);
        }

        /// <summary>
        /// Null when the country does not enable the hint, so the bound label has no text.
        /// </summary>
        public string DataUsageHint => countrySettingsService.HasFunction(CountryFunctions.ShowDataUsageHint) ? AppResources.label_data_usage : null;

        /// <summary>
        /// False when no product is selected.
        /// </summary>
        public bool HasServiceContract => affectedProductByName?.HasServiceContract ?? false;

        /// <summary>
        /// The agreement information is offered only for products without a contract, and only in
        /// countries that enable it.
        /// </summary>
        public bool ShouldShowServiceAgreementInformation => !HasServiceContract && countrySettingsService.HasFunction(CountryFunctions.ShowServiceAgreementInformation);

        /// <summary>
        /// True when at least one software entry of the chosen type has a module.
        /// </summary>
        public bool HasSoftwareModules => availableSoftwareByType?.Any(s => s.SoftwareModule != null) ?? false;

        /// <summary>
        /// With a type chosen whose entries all lack a module the picker title is "-"; with no type
        /// chosen, or with modules present, it asks the user to select.
        /// </summary>
        public string SoftwareModulePickerTitle => affectedSoftwareType != null && !HasSoftwareModules ? "-" : AppResources.picker_please_select;

        public bool IsErrorTypeSoftware => errorType?.Id == Constants.ErrorType.Software;

        /// <summary>
        /// Spare-part related means the error type's id is one of two fixed ids.
        /// </summary>
        public bool IsErrorTypeSparePartRelated => errorType?.Id == 50 || errorType?.Id == 140;

        public bool IsErrorTypeProgramming => errorType?.Id == Constants.ErrorType.Programming;

        /// <summary>
        /// Needs a spare-part related error type, a selected product, and a country that does not
        /// disable the feature.
        /// </summary>
        public bool IsPatternRecognitionEnabled => IsErrorTypeSparePartRelated && AffectedProductByName != null && !countrySettingsService.HasFunction(CountryFunctions.DisablePatternRecognition);

        /// <summary>
        /// Needs the programming error type, a product whose technology the options model accepts,
        /// and a country that enables application options.
        /// </summary>
        public bool IsApplicationOptionsVisible => IsErrorTypeProgramming && ApplicationOptionsViewModel.HasCorrectTechnology(AffectedProductByName) && countrySettingsService.HasFunction(CountryFunctions.ShowApplicationOptions);

        /// <summary>
        /// Each read of these command properties builds a new command instance.
        /// </summary>
        public IMvxCommand ToggleLicenseIssueCommand => new MvxCommand(ToggleLicenseIssue);

        public IMvxCommand ToggleInstallationProblemCommand => new MvxCommand(ToggleInstallationProblem);

        public IMvxCommand ToggleServiceAgreementInfosCommand => new MvxCommand(ToggleServiceAgreementInfos);

        public IMvxCommand ChooseContactCommand => new MvxCommand(ChooseContact);

        public IMvxCommand StartPatternRecognitionCommand => new MvxCommand(StartPatternRecognition);

        public IMvxAsyncCommand SubmitCommand => new MvxAsyncCommand(Submit);

        /// <summary>
        /// Wraps the async Cancel but is exposed through the plain command interface.
        /// </summary>
        public IMvxCommand CancelCommand => new MvxAsyncCommand(Cancel);

        public IMvxAsyncCommand DeleteCommand => new MvxAsyncCommand(DeleteDraft);

        public IMvxAsyncCommand TermsAndConditionsCommand => new MvxAsyncCommand(ShowTermsAndConditions);

        public CreateCallViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IApplicationOptionsRepository applicationOptionsRepository,
            IErrorTypesRepository errorTypesRepo,
            IProductRepository productRepo,
            IServiceCallRepository serviceCallRepo,
            IServiceCallMediaRepository serviceCallMediaRepo,
            INyrisSearcherService nyrisSearcherService,
            ISoftwareRepository softwareRepo,
            IUserService userService,
            IContactCapture contactCapture,
            IExceptionHandler exceptionHandler,
            IServiceCallFileSystem fileSystem,
            IMediaCapture mediaCapture,
            IMediaUploader mediaUploader,
            IInputValidator inputValidator,
            IServiceCallService serviceCallService,
            IUserDialogs userDialogs,
            IUserSettingsService userSettingsService,
            IMachineSelectionRepository machineSelectionRepo,
            ICountrySettingsService countrySettingsService,
            ICustomerService customerService,
            IErrorNumberService errorNumberService,
            IAnalyticsService analyticsService,
            ILauncherService launcherService)
            : base(loggerFactory, navigationService, exceptionHandler, serviceCallRepo, serviceCallService, userDialogs, launcherService)
        {
            this.messenger = messenger;
            this.contactCapture = contactCapture;
            this.inputValidator = inputValidator;
            this.userSettingsService = userSettingsService;
            this.machineSelectionRepo = machineSelectionRepo;
            this.countrySettingsService = countrySettingsService;
            this.customerService = customerService;
            this.errorTypesRepo = errorTypesRepo;
            this.productRepo = productRepo;
            this.nyrisSearcherService = nyrisSearcherService;
            this.softwareRepo = softwareRepo;
            this.userService = userService;
            this.analyticsService = analyticsService;
            this.mediaCapture = mediaCapture;

            MediaUploadViewModel = new CallMediaUploadViewModel(serviceCallMediaRepo, fileSystem, mediaCapture, mediaUploader, messenger, userDialogs);
            ErrorNumberViewModel = new ErrorNumberViewModel(userDialogs, inputValidator, errorNumberService);
            ApplicationOptionsViewModel = new ApplicationOptionsViewModel(applicationOptionsRepository);
        }

        /// <summary>
        /// Also hands the call to the media and error-number children so their entries are read
        /// from and written to this call.
        /// </summary>
        public void Prepare(ServiceCall serviceCallParameter)
        {
            ServiceCall = serviceCallParameter;
            MediaUploadViewModel.Prepare(serviceCallParameter);
            ErrorNumberViewModel.Prepare(serviceCallParameter);
        }

        /// <summary>
        /// Exceptions are routed through ExceptionHandler. Pickers load first because
        /// InitializeSelectedPickerItems looks selections up in those lists.
        /// </summary>
        public override async Task Initialize() => await ExceptionHandler.HandleFunction(async () =>
        {
            await InitializePickers();
            if (countrySettingsService.HasFunction(CountryFunctions.ShowApplicationOptions))
            {
                await ApplicationOptionsViewModel.InitializePickers();
            }
            InitializeSelectedPickerItems();
            // New calls, and drafts without a user, get the default user; a draft that already has
            // a user keeps it.
            if (!ServiceCall.IsDraft || ServiceCall.User == null)
            {
                await LoadDefaultUser();
            }
        });

        private async Task InitializePickers()
        {
            // The machine-selection setting is passed on to the product refresh; each list is read
            // from its repository after the refresh is awaited.
            var isMachineSelectionEnabled = machineSelectionRepo.IsMachineSelectionEnabled;
            await productRepo.RefreshProductsIfEmpty(isMachineSelectionEnabled);
            AvailableProductNames = productRepo.GetStoredProductNames();
            await softwareRepo.RefreshSoftwareIfEmpty();
            AvailableSoftwareTypes = softwareRepo.GetStoredSoftwareTypes();
            await errorTypesRepo.RefreshIfEmpty();
            ErrorTypes = errorTypesRepo.GetStored().ToList();
            SoftwareProblemClassifications = softwareRepo.GetClassifications().ToList();
            SalutationItems = new List<string> { AppResources.txt_salutation_female, AppResources.txt_salutation_male };
        }

        /// <summary>
        /// Restores picker selections from the call's current values, as for a reopened draft, by
        /// matching them against the freshly loaded lists.
        /// </summary>
        private void InitializeSelectedPickerItems()
        {
            var selectedProduct = ServiceCall.AffectedProduct;
            var selectedSoftware = ServiceCall.Software;
            var selectedErrorType = ServiceCall.ErrorType;

            if (selectedProduct != null)
            {
                // Setting the name first loads the products of that name, which the product lookup
                // on the next line depends on; a title no longer stored yields null and skips that
                // lookup.
                AffectedProductName = AvailableProductNames.FirstOrDefault(t => t == selectedProduct.Title);
                // Matched by product number and applied on the main thread; a number no longer in
                // the list gives null, which still resolves to the sole entry when the list has
                // one.
                if (AffectedProductName != null) Device.BeginInvokeOnMainThread(() => AffectedProductByName = AvailableProductsByName.FirstOrDefault(p => p.ProductNumber == selectedProduct.ProductNumber));
            }
            if (selectedSoftware != null)
            {
                // The flags are set before the type so the AffectedSoftwareByType setter copies
                // them onto whichever software entry is picked.
                SoftwareProblemClassification = selectedSoftware.SoftwareProblemClassification;
                IsInstallationProblem = selectedSoftware.IsInstallationProblem;
                IsLicenseIssue = selectedSoftware.IsLicenseIssue;
                AffectedSoftwareType = AvailableSoftwareTypes.FirstOrDefault(t => t == selectedSoftware.SoftwareType);
                // Matched by module within the type; a null module matches an entry without a
                // module.
                if (AffectedSoftwareType != null) Device.BeginInvokeOnMainThread(() => AffectedSoftwareByType = AvailableSoftwareByType.FirstOrDefault(p => p.SoftwareModule == selectedSoftware.SoftwareModule));
            }
            // Matched by Id so the selected item is the instance from ErrorTypes, which the picker
            // binds to.
            if (selectedErrorType != null) ErrorType = ErrorTypes.FirstOrDefault(e => e.Id == selectedErrorType.Id);
        }

        private async Task LoadDefaultUser()
        {
            // Falls back to a new empty User when no user details are available.
            ServiceCall.User = userService.GetUserDetails()?.Clone() ?? new User();
            // Raised for the whole call so bindings to nested user fields refresh.
            await RaisePropertyChanged(nameof(ServiceCall));
        }

        private void ToggleLicenseIssue() => IsLicenseIssue = !IsLicenseIssue;

        private void ToggleInstallationProblem() => IsInstallationProblem = !IsInstallationProblem;

        private void ToggleServiceAgreementInfos() => ServiceCall.RequestServiceAgreementInformation = !ServiceCall.RequestServiceAgreementInformation;

        private void ChooseContact()
        {
            // The subscription is made before the picker opens so its reply is not missed;
            // OnContactSelected removes it again.
            contactSelectedToken = messenger.Subscribe<ContactSelectedMessage>(OnContactSelected);
            contactCapture.ChooseContact();
        }

        private void StartPatternRecognition()
        {
            // Without a camera the user gets an alert, shown without awaiting, and nothing else
            // happens.
            if (!mediaCapture.HasCamera())
            {
                UserDialogs.AlertAsync(AppResources.alert_no_camera_description, AppResources.alert_info_title, AppResources.alert_option_ok);
                return;
            }

            // Does nothing when pattern recognition is disabled or no product name is chosen.
            if (IsPatternRecognitionEnabled && AffectedProductName != null)
            {
                // Earlier subscriptions are dropped before new ones are made, so starting several
                // times does not stack handlers.
                UnsubscribeScanFinishedToken();
                UnsubscribeResultToken();
                scanFinishedToken = messenger.Subscribe<ScanFinishedMessage>(ScanFinished);
                patRecResultToken = messenger.Subscribe<PatternRecognitionArticleSelectedMessage>(SetPatternRecognitionResult);

                // The stored user setting skips the tips page and launches the scanner directly;
                // otherwise the tips page is opened.
                if (userSettingsService.Get<bool>("SkipPatternRecognitionTipsPage"))
                {
                    nyrisSearcherService.StartNyris(false);
                    return;
                }

                NavigationService.Navigate<PatRecScanTipsViewModel>();
            }
        }

        private void UnsubscribeScanFinishedToken()
        {
            if (scanFinishedToken != null) messenger.Unsubscribe<ScanFinishedMessage>(scanFinishedToken);
        }

        private void UnsubscribeResultToken()
        {
            if (patRecResultToken != null) messenger.Unsubscribe<PatternRecognitionArticleSelectedMessage>(patRecResultToken);
        }

        /// <summary>
        /// After the scan only the result subscription is kept, and the result page receives this
        /// call as its parameter.
        /// </summary>
        private void ScanFinished(ScanFinishedMessage message)
        {
            UnsubscribeScanFinishedToken();
            UnsubscribeResultToken();
            patRecResultToken = messenger.Subscribe<PatternRecognitionArticleSelectedMessage>(SetPatternRecognitionResult);
            NavigationService.Navigate<PatternRecognitionResultViewModel, PatRecParameter>(new PatRecParameter(ServiceCall));
        }

        /// <summary>
        /// Builds analytics parameters holding the call id, image and video counts, and the given
        /// error count.
        /// </summary>
        private IDictionary<string, string> GetAnalyticParameters(int errorCount)
        {
            var parameters = new Dictionary<string, string>
            {
                { AnalyticsConstants.Parameters.Call.Id, ServiceCall.CallId }
            };


            parameters[AnalyticsConstants.Parameters.Call.Images] = MediaUploadViewModel.GetImageCount().ToString();
            parameters[AnalyticsConstants.Parameters.Call.Videos] = MediaUploadViewModel.GetVideoCount().ToString();
            parameters[AnalyticsConstants.Parameters.Call.Errors] = errorCount.ToString();
            return parameters;
        }

        /// <summary>
        /// One-shot handler: it unsubscribes first, then ignores replies without a result.
        /// </summary>
        private void SetPatternRecognitionResult(PatternRecognitionArticleSelectedMessage message)
        {
            UnsubscribeResultToken();
            var result = message.Result;

            if (result == null) return;

            // The image is attached only when its path is not blank and the append command accepts
            // it.
            if (!string.IsNullOrWhiteSpace(result.ImagePath)) if (MediaUploadViewModel.AppendImageCommand.CanExecute(result.ImagePath)) MediaUploadViewModel.AppendImageCommand.Execute(result.ImagePath);

            if (result.Article != null)
            {
                // The found article line goes before the existing description; description "Leak"
                // becomes the formatted article line, a line break, then "Leak".
                var sb = new StringBuilder();
                sb.AppendLine(string.Format(AppResources.txt_found_spare_part_material_numbers, result.Article.Description, result.Article.MatNo));
                analyticsService.LogEvent(AnalyticsConstants.Events.PatternRecognition.Transfer, new Dictionary<string, string> { { AnalyticsConstants.Parameters.PatternRecognition.MaterialNumber, result.Article.MatNo } });

                sb.Append(ServiceCall.Description);
                ServiceCall.Description = sb.ToString();

                RaisePropertyChanged(nameof(ServiceCall));
            }
        }

        /// <summary>
        /// Runs validation, the media choice and the recent-case check, then sends the call; any
        /// check that fails or is cancelled returns before anything is sent.
        /// </summary>
        private async Task Submit()
        {
            if (ServiceCall == null)
            {
                throw new InvalidOperationException("Service Call not set when submitting");
            }

            analyticsService.LogCall(AnalyticsConstants.Events.Call.Submit, ServiceCall);

            // Missing required fields block submission; application options are checked only when
            // they are visible.
            if (!ServiceCall.IsValid() || !ApplicationOptionsViewModel.IsValid(IsApplicationOptionsVisible))
            {
                await UserDialogs.AlertAsync(GetValidationErrorMessage(), AppResources.alert_insufficient_input, AppResources.alert_option_ok);
                return;
            }
            // Format checks on phone and e-mail come after the required-field check and are logged
            // as an error event with their count.
            var validationMessages = GetValidationMessagesForUser();

            if (validationMessages.Any())
            {
                var validationErrorParams = GetAnalyticParameters(validationMessages.Count());

                analyticsService.LogEvent(AnalyticsConstants.Events.Call.Error, validationErrorParams);
                await UserDialogs.AlertAsync(string.Join(Environment.NewLine, validationMessages), AppResources.txt_input_validation, AppResources.alert_option_ok);
                return;
            }

            // Cancel aborts the submission; any other answer continues, and only Yes starts the
            // upload later.
            var shouldUploadMedia = await MediaHelper.ShouldUploadMedia(UserDialogs, userSettingsService, MediaUploadViewModel.GetUploadMedia());
            if (shouldUploadMedia == UploadMedia.Cancel)
            {
                return;
            }

            //Warn about having two or more service-calls within a 48 hour window about the same machine
            if (countrySettingsService.HasFunction(CountryFunctions.MaxTwoOpenCasesPer48Hours) && HasSimilarRecentOpenCase())
            {
                // OK continues with submission; Cancel returns and nothing is sent.
                if (!await UserDialogs.ConfirmAsync(AppResources.txt_max_two_open_cases, AppResources.title_max_two_open_cases, AppResources.alert_option_ok, AppResources.alert_option_cancel))
                {
                    return;
                }
            }

            // Error numbers, application options and the media count are written onto the call
            // before it is sent.
            PrepareServiceCallSubmission();

            // A false result ends Submit here; API failures are passed to HandleSubmitError, which
            // stores the call locally and closes the screen.
            if (!await ExceptionHandler.HandleFunction(SubmitServiceCall, HandleSubmitError))
            {
                return;
            }

            UserDialogs.ShowLoading(AppResources.alert_loading_title);

            // continue with media upload to avoid racing condition
            await ExceptionHandler.HandleFunction(async () =>
            {
                // Failures here are handled by ExceptionHandler and do not stop the rest of
                // Submit.
                await SetServiceAppFlagForCustomer();
                await RefreshServiceCall();
            });

            // Checked again because RefreshServiceCall runs between the two checks.
            if (ServiceCall == null)
            {
                throw new InvalidOperationException("Service Call not set after submission and refresh");
            }

            // Set from the media count regardless of whether the user chose to upload now.
            ServiceCall.HasPendingMediaUploads = MediaUploadViewModel.GetMediaCount() > 0;

            if (shouldUploadMedia == UploadMedia.Yes)
            {
                // The upload starts without being awaited, so the screen closes while it runs.
                MediaUploadViewModel.UploadMediaInBackground();
            }

            UserDialogs.HideLoading();

            // The validation count is zero at this point, since any message returned earlier.
            var analyticParameters = GetAnalyticParameters(validationMessages.Count());
            analyticsService.LogEvent(AnalyticsConstants.Events.Call.Created, analyticParameters);
            // This screen is closed before the details page opens; the details parameter carries
            // the call and true.
            await NavigationService.Close(this);
            var parameter = new CallDetailsParameter(ServiceCall, true);
            _ = await NavigationService.Navigate<CallDetailsViewModel, CallDetailsParameter>(parameter);
        }

        /// <summary>
        /// Counts stored calls that are open (not closed, deleted or draft), name the same
        /// equipment main and sub text, and were created fewer than the configured number of hours
        /// ago.
        /// </summary>
        private bool HasSimilarRecentOpenCase()
        {
            var serviceCalls = ServiceCallRepo.GetStored();
            var count = serviceCalls?.Count(s =>
                s.State != ServiceCallState.CallClosed
                && s.State != ServiceCallState.CallDeleted
                && s.State != ServiceCallState.CallDraft
                && s.AffectedEquipmentMainText == ServiceCall.AffectedEquipmentMainText
                && s.AffectedEquipmentSubText == ServiceCall.AffectedEquipmentSubText
                && (DateTime.Now - s.CreationDate).TotalHours < Constants.CountrySettings.MaxTwoOpenCasesPer48Hours);
            // True as soon as one such call exists; a null stored list gives a null count, which
            // compares as false.
            return count >= 1;
        }

        /// <summary>
        /// Error numbers are taken only when their section is visible; options overwrite the call's
        /// options only when at least one is selected.
        /// </summary>
        private void PrepareServiceCallSubmission()
        {
            if (ErrorNumberViewModel.IsVisible)
            {
                ErrorNumberViewModel.AddErrorNo();
                ServiceCall.ErrorNumbers = ErrorNumberViewModel.ErrorEntries;
            }

            var selectedOptions = ApplicationOptionsViewModel.GetSelectedOptions();
            if (selectedOptions.Any()) ServiceCall.ApplicationOptions = selectedOptions;
            ServiceCall.MediaCount = MediaUploadViewModel.GetMediaCount();
        }

        /// <summary>
        /// The customer flag is sent once and remembered in user settings, so later submissions
        /// skip the request.
        /// </summary>
        private async Task SetServiceAppFlagForCustomer()
        {
            if (!userSettingsService.Get<bool>("ServiceAppFlagIsSet"))
            {
                await customerService.SetServiceAppFlag(true);
                userSettingsService.Store("ServiceAppFlagIsSet", true);
            }
        }

        /// <summary>
        /// The screen closes whichever answer the draft prompt gets.
        /// </summary>
        private async Task Cancel()
        {
            await AskToSaveAsDraft();

            await NavigationService.Close(this);
        }

        private async Task AskToSaveAsDraft()
        {
            // Confirming saves the draft and refreshes the local list; declining only logs a
            // cancel event.
            if (await UserDialogs.ConfirmAsync(AppResources.alert_draft_will_be_saved, AppResources.button_save_draft, AppResources.button_save_draft, AppResources.button_cancel_call))
            {
                analyticsService.LogEvent(AnalyticsConstants.Events.Call.Draft, null);
                SaveDraft();
                ServiceCallRepo.RefreshLocal();
            }
            else
            {
                analyticsService.LogEvent(AnalyticsConstants.Events.Call.Cancel, null);
            }
        }

        /// <summary>
        /// Marks the call as a draft with a fresh creation time and no action log, after merging
        /// pending error numbers.
        /// </summary>
        private void SaveDraft()
        {
            ErrorNumberViewModel.AddErrorNo();
            ServiceCall.ErrorNumbers = ErrorNumberViewModel.ErrorEntries;
            ServiceCall.State = ServiceCallState.CallDraft;
            ServiceCall.CreationDate = DateTime.Now;
            ServiceCall.ActionLogEntries = null;
            // The store runs through ExceptionHandler without being awaited.
            _ = ExceptionHandler.HandleFunction(() =>
            {
                ServiceCallRepo.StoreLocal(ServiceCall);
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// Asks first; on confirmation the media are deleted before the local call is removed and
        /// the list refreshed.
        /// </summary>
        private async Task DeleteDraft()
        {
            if (!await UserDialogs.ConfirmAsync(AppResources.alert_delete_draft, AppResources.button_delete_draft, AppResources.button_delete_draft, AppResources.alert_option_cancel))
            {
                return;
            }

            MediaUploadViewModel.DeleteAllMedia();

            ServiceCallRepo.DeleteLocal(ServiceCall, true);
            ServiceCallRepo.RefreshLocal();

            await NavigationService.Close(this);
        }

        private void OnContactSelected(ContactSelectedMessage message)
        {
            ServiceCall.User = message.Contact;
            RaisePropertyChanged(nameof(ServiceCall));
            // One-shot: the contact subscription is released after the first selection.
            messenger.Unsubscribe<ContactSelectedMessage>(contactSelectedToken);
        }

        /// <summary>
        /// Used after a failed submission to keep the call locally in the transmitting state, with
        /// a callback contact built from the call's user.
        /// </summary>
        private void StoreServiceCallLocally()
        {
            ServiceCall.State = ServiceCallState.CallTransmitting;
            ServiceCall.CreationDate = DateTime.Now;
            ServiceCall.CallBackContact = new CallBackContact(ServiceCall.User);

            ServiceCallRepo.StoreLocal(ServiceCall);
        }

        /// <summary>
        /// Stores the call, refreshes the local list, reports the API error and closes the screen,
        /// in that order.
        /// </summary>
        private async Task HandleSubmitError(ApiException ex)
        {
            StoreServiceCallLocally();
            ServiceCallRepo.RefreshLocal();
            await HandleApiException(ex);
            await NavigationService.Close(this);
        }

        /// <summary>
        /// Builds the alert text: a heading line, a blank line, a list heading, then one bullet per
        /// empty required field, including application options only when visible.
        /// </summary>
        private string GetValidationErrorMessage()
        {
            IEnumerable<string> emptyMandatoryFields = ServiceCall.GetEmptyRequiredFields();
            if (IsApplicationOptionsVisible) emptyMandatoryFields = emptyMandatoryFields.Concat(ApplicationOptionsViewModel.GetEmptyRequiredFields()).ToArray();

            var message = new StringBuilder()
                .AppendLine(AppResources.alert_fill_out_all_required_fields)
                .AppendLine()
                .AppendLine(AppResources.alert_list_required_fields);

            foreach (var field in emptyMandatoryFields) message.AppendLine("• " + field);

            return message.ToString();
        }

        /// <summary>
        /// Checks the user's phone and e-mail formats; an empty result means both passed.
        /// </summary>
        private IReadOnlyCollection<string> GetValidationMessagesForUser()
        {
            var validationMessages = new List<string>();

            if (!inputValidator.Validate(ServiceCall.User.Phone, ValidationType.Phone))
            {
                validationMessages.Add(AppResources.txt_validation_phone_number);
            }
            if (!inputValidator.Validate(ServiceCall.User.Mail, ValidationType.Email))
            {
                validationMessages.Add(AppResources.txt_validation_email);
            }

            return validationMessages;
        }


        /// <summary>
        /// Opens the terms and conditions address through the launcher service.
        /// </summary>
        private async Task ShowTermsAndConditions() => await LauncherService.OpenUri(new Uri(AppSpecifics.url_services_terms_and_conditions));
    }
}
