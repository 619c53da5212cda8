/*
 * Shared logic for screens that amend an existing service call. Prepare stores the navigation
 * parameter, sets the title and hands the call to an embedded media upload component. A subclass's
 * AmendCase then puts the protected steps together in order: it sends the description, decides
 * about media and writes action log entries. HasAmendBeenSuccessful starts true and is only ever
 * set to false, so a failure in any step stays recorded for the rest of that amend.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure.Exceptions.Handler;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels {
    public abstract class AmendCallBaseViewModel : MvxNavigationViewModel<AmendCallParameter> {
        protected readonly IUserDialogs UserDialogs;
        protected readonly IUserService UserService;
        protected readonly IUserSettingsService UserSettingsService;
        protected readonly IExceptionHandler ExceptionHandler;
        protected readonly IServiceCallRepository ServiceCallRepo;
        protected readonly IServiceCallService ServiceCallService;
        protected readonly IServiceCallMediaRepository ServiceCallMediaRepo;

        /// <summary>
        /// Null until Prepare runs; ServiceCall and everything built on it throw if they are used
        /// earlier.
        /// </summary>
        public AmendCallParameter ViewModelParameter;

        /// <summary>
        /// Each read creates a new command that wraps the abstract AmendCase, so the subclass's
        /// override is what runs.
        /// </summary>
        public IMvxAsyncCommand AmendCaseCommand {
            get { return new MvxAsyncCommand(AmendCase); }
        }

        public CallMediaUploadViewModel MediaUploadViewModel { get; }

        public ServiceCall ServiceCall {
            get { return ViewModelParameter.ServiceCall; }
        }

        private string titleLabel;

        public string TitleLabel {
            get { return titleLabel; }
            set { SetProperty(ref titleLabel, value); }
        }

        private string description;

        public string Description {
            get => description;
            set => SetProperty(ref description, value);
        }

        /// <summary>
        /// Sticky failure flag: the steps set it to false and nothing here sets it back to true.
        /// </summary>
        public bool HasAmendBeenSuccessful { get; set; } = true;

        protected AmendCallBaseViewModel(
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
            IMediaUploader mediaUploader) : base(
            loggerFactory,
            navigationService
            ) {
            UserDialogs = userDialogs;
            UserService = userService;
            UserSettingsService = userSettingsService;
            ExceptionHandler = exceptionHandler;

            ServiceCallService = serviceCallService;
            ServiceCallRepo = serviceCallRepo;
            ServiceCallMediaRepo = serviceCallMediaRepo;

            // The media component is created here, but it only gets its call in Prepare.
            MediaUploadViewModel = new CallMediaUploadViewModel(serviceCallMediaRepo, fileSystem, mediaCapture,
                mediaUploader, messenger, userDialogs);
        }

        /// <summary>
        /// The parameter must be stored first, because InitializePageTitle and
        /// MediaUploadViewModel.Prepare both read ServiceCall through it.
        /// </summary>
        public override void Prepare(AmendCallParameter parameter) {
            ViewModelParameter = parameter;
            InitializePageTitle();
            MediaUploadViewModel.Prepare(ServiceCall);
        }

        public override void ViewDestroy(bool viewFinishing = true) {
            MediaUploadViewModel.ViewDestroy(viewFinishing);
        }

        public abstract Task AmendCase();

        /// <summary>
        /// A false result from the exception handler marks the whole amend as failed; a blank
        /// description counts as success, because CreateCallInfo returns without sending.
        /// </summary>
        protected async Task AmendDescription() {
            bool success = await ExceptionHandler.HandleFunction(CreateCallInfo);

            if (!success) {
                HasAmendBeenSuccessful = false;
            }
        }

        protected void UploadMedia(UploadMedia shouldUploadMedia) {
            // The pending flag follows the media count whatever answer is given, so with 2
            // attached items and shouldUploadMedia set to No, the flag is still true and no upload
            // starts.
            ServiceCall.HasPendingMediaUploads = MediaUploadViewModel.GetMediaCount() > 0;

            if (shouldUploadMedia == Models.Enums.UploadMedia.Yes) {
                MediaUploadViewModel.UploadMediaInBackground();
            }
        }

        protected void AddActionLogEntry(string actionDescription, ActionLogEntryType type) {
            // A missing user leaves FirstName and LastName null instead of failing.
            var user = UserService.GetUserDetails();
            var actionLogEntry = new ActionLogEntry {
                CreationDate = DateTime.UtcNow,
                Description = actionDescription,
                Type = type,
                FirstName = user?.FirstName,
                LastName = user?.Surname
            };

            ServiceCall.AddActionLogEntry(actionLogEntry);
        }

        /// <summary>
        /// Virtual so subclasses can change the title; Prepare calls it after the parameter is set,
        /// so overrides can read ServiceCall.
        /// </summary>
        protected virtual void InitializePageTitle() {
            TitleLabel = string.Format(AppResources.title_amend_case, ServiceCall.SisCaseId);
        }

        private async Task CreateCallInfo() {
            // Null, empty or whitespace-only descriptions send nothing and add no log entry.
            if (string.IsNullOrWhiteSpace(Description)) {
                return;
            }

            var callInfo = new CallInfo {
                CallId = ServiceCall.CallId,
                Message = GetEnhancedDescription()
            };

            await ServiceCallService.Amend(callInfo);

            AddActionLogEntry(Description, ActionLogEntryType.CaseAmended);
        }

        /// <summary>
        /// Returns the text unchanged; overrides can add extra content to the message sent with the
        /// amend.
        /// </summary>
        protected virtual string GetEnhancedDescription() {
            return description;
        }
    }
}
