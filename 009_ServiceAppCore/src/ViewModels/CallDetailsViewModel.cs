/*
 * Drives the details screen for one service call. Prepare stores the call and a flag. The first
 * ViewAppeared loads technical guides and can open them. Later appearances only re-raise bindings.
 * Every visibility property and command predicate is derived from ServiceCall.State and flags on
 * the call, so buttons only change after the call is refreshed and properties are raised again.
 * Actions either navigate to another view model with the call as parameter, or call repositories
 * and services through ExceptionHandler.HandleFunction. Upload messages for this call, chat
 * dismissal and media uploads all end in TryRefreshServiceCall, which a static semaphore
 * serialises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Attributes;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.SolutionGuide;
using ServiceApp.Core.ViewModels.TechnicalGuide;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    [RemoveFromNavigationStack(typeof(CreateCallViewModel), true)]
    [RemoveFromNavigationStack(typeof(TechnicalGuideFeedbackViewModel), false)]
    [RemoveFromNavigationStack(typeof(TechnicalGuideDetailViewModel), false)]
    [RemoveFromNavigationStack(typeof(TechnicalGuideOverviewViewModel), false)]
    [RemoveFromNavigationStack(typeof(CallDetailsViewModel), false)]
    [RemoveFromNavigationStack(typeof(SparePartOrderDetailsViewModel), false)]
    public class CallDetailsViewModel : CreateCallBaseViewModel, IMvxViewModel<CallDetailsParameter>
    {
        /// <summary>
        /// Static, so the lock is shared by every instance of this view model, not per page.
        /// Initial and maximum count 1 make it a mutual-exclusion lock around
        /// TryRefreshServiceCall.
        /// </summary>
        private static readonly SemaphoreSlim RefreshSemaphore = new SemaphoreSlim(1, 1);

        private readonly ICountrySettingsService countrySettingsService;
        private readonly IVisualAssistanceLaunchService tvaLaunchService;
        private readonly IBadgeCountService badgeCountService;
        private readonly IServiceCallMediaRepository serviceCallMediaRepo;
        private readonly IUploadStatusService uploadStatusService;
        private readonly IUserSettingsService userSettingsService;
        private readonly IMediaUploader mediaUploader;
        private readonly IMediaUploadService mediaUploadService;
        private readonly IAnalyticsService analyticsService;
        private readonly IOpenAttachmentService openAttachmentService;
        private readonly IMissionService missionService;
        private readonly ITechnicalGuideService technicalGuideService;
        private readonly ICultureHelper cultureHelper;

        /// <summary>
        /// The token is held in a field for the page's lifetime. The MvvmCross messenger subscribes
        /// with a weak reference by default, so a dropped token can end the subscription.
        /// </summary>
        private readonly MvxSubscriptionToken mediaUploadedToken;

        /// <summary>
        /// Set at the end of the first ViewAppeared. Guides are then fetched only once, and
        /// returning to this page only re-raises properties.
        /// </summary>
        private bool hasPageBeenShownBefore;
        /// <summary>
        /// Copied from the navigation parameter and cleared once guides have been opened, so a
        /// later appearance does not open them again.
        /// </summary>
        private bool shouldOpenGuides;
        /// <summary>
        /// Starts as an empty list so HasTechnicalGuides and ViewTechnicalGuides work before any
        /// fetch has finished.
        /// </summary>
        private IList<Models.TechnicalGuide> technicalGuides = new List<Models.TechnicalGuide>();

        public CallDetailsViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IExceptionHandler exceptionHandler,
            IMediaUploader mediaUploader,
            IMediaUploadService mediaUploadService,
            IUploadStatusService uploadStatusService,
            IServiceCallRepository serviceCallRepo,
            IServiceCallMediaRepository serviceCallMediaRepo,
            IServiceCallService serviceCallService,
            IUserSettingsService userSettingsService,
            ICountrySettingsService countrySettingsService,
            IUserDialogs userDialogs,
            IBadgeCountService badgeCountService,
            ILauncherService launcherService,
            IVisualAssistanceLaunchService tvaLaunchService,
            IAnalyticsService analyticsService,
            IOpenAttachmentService openAttachmentService,
            ITechnicalGuideService technicalGuideService,
            IMissionService missionService,
            ICultureHelper cultureHelper)
            : base(loggerFactory, navigationService, exceptionHandler, serviceCallRepo, serviceCallService, userDialogs, launcherService)
        {
            this.mediaUploader = mediaUploader;
            this.mediaUploadService = mediaUploadService;
            this.serviceCallMediaRepo = serviceCallMediaRepo;
            this.uploadStatusService = uploadStatusService;
            this.userSettingsService = userSettingsService;
            this.countrySettingsService = countrySettingsService;
            this.tvaLaunchService = tvaLaunchService;
            this.badgeCountService = badgeCountService;
            this.analyticsService = analyticsService;
            this.openAttachmentService = openAttachmentService;
            this.missionService = missionService;
            this.technicalGuideService = technicalGuideService;
            this.cultureHelper = cultureHelper;

            // Every MediaUploadedMessage reaches OnMediaUploaded, which ignores messages for other
            // calls.
            mediaUploadedToken = messenger.Subscribe<MediaUploadedMessage>(OnMediaUploaded);
        }

        /// <summary>
        /// These read-only properties are computed on each read. The view only sees new values when
        /// a property-changed notification is raised, as RaiseAllPropertiesChanged does after
        /// refreshes.
        /// </summary>
        public bool ResendButtonIsVisible => CanResendServiceCall();

        public bool ResendMediaButtonIsVisible => CanResendServiceCallMedia();

        public bool DeleteButtonIsVisible => CanDeleteServiceCall();

        public bool RequestAssistanceButtonIsVisible => CanRequestVideoCalls();

        public bool VisualAssistanceButtonIsVisible => HasRecentVisualAssistanceSession();

        public bool SolutionGuideButtonIsVisible => HasRecentSolutionGuides();

        public bool HasTechnicalGuides => TechnicalGuides.Any();

        public IList<Models.TechnicalGuide> TechnicalGuides
        {
            get { return technicalGuides; }
            set
            {
                // SetProperty returns true only when the reference changed. HasTechnicalGuides is
                // derived from this list, so its change has to be raised by hand.
                if (SetProperty(ref technicalGuides, value))
                {
                    RaisePropertyChanged(nameof(HasTechnicalGuides));
                }
            }
        }

        /// <summary>
        /// Each command pairs an action with the matching Can… predicate below. The predicates read
        /// the current ServiceCall rather than a cached value.
        /// </summary>
        public IMvxAsyncCommand<ActionLogEntry> ShowSparePartDetailsCommand =>
           new MvxAsyncCommand<ActionLogEntry>(ShowSparePartDetails);

        public IMvxAsyncCommand ResendServiceCallCommand =>
            new MvxAsyncCommand(ResendServiceCall, CanResendServiceCall);

        public IMvxAsyncCommand ResendServiceCallMediaCommand =>
            new MvxAsyncCommand(ResendServiceCallMedia, CanResendServiceCallMedia);

        public IMvxCommand RequestCallbackCommand =>
            new MvxCommand(RequestCallback, CanRequestCallback);

        public IMvxCommand AmendCallCommand =>
            new MvxCommand(AmendCall, CanAmendCall);

        public IMvxCommand RequestAssistanceCommand =>
            new MvxCommand(RequestAssistance, CanRequestVideoCalls);

        public IMvxCommand RequestAssistanceInfoCommand =>
            new MvxCommand(RequestAssistanceInfo, CanRequestVideoCalls);

        public IMvxCommand CloseServiceCallCommand =>
            new MvxCommand(CloseServiceCall, CanCloseServiceCall);

        public IMvxAsyncCommand DeleteServiceCallCommand =>
            new MvxAsyncCommand(DeleteServiceCall, CanDeleteServiceCall);

        public IMvxAsyncCommand VisualAssistanceCommand =>
            new MvxAsyncCommand(StartVisualAssistance, HasRecentVisualAssistanceSession);

        public IMvxCommand ViewTechnicalGuidesCommand =>
            new MvxCommand(ViewTechnicalGuides);

        public IMvxCommand ViewSolutionGuidesCommand =>
            new MvxCommand(ViewSolutionGuides);

        public IMvxCommand<Chat> ReplyChatMessageCommand =>
            new MvxCommand<Chat>(ReplyChatMessage);

        public IMvxAsyncCommand<Chat> DismissChatMessageCommand =>
            new MvxAsyncCommand<Chat>(DismissChatMessage);

        public IMvxAsyncCommand<ActionLogEntry> OpenActionLogEntryCommand =>
            new MvxAsyncCommand<ActionLogEntry>(OpenActionLogEntry);

        /// <summary>
        /// ServiceCall is set here before the view appears. Every predicate and action dereferences
        /// it, so they assume Prepare has run with a non-null call.
        /// </summary>
        public void Prepare(CallDetailsParameter parameter)
        {
            ServiceCall = parameter.ServiceCall;
            shouldOpenGuides = parameter.OpenTechnicalGuidesIfPossible;
        }

        /// <summary>
        /// Example: first appearance with OpenTechnicalGuidesIfPossible true starts
        /// FetchAndOpenTechnicalGuides and clears the flag. A second appearance only calls
        /// RaiseAllPropertiesChanged and fetches nothing.
        /// </summary>
        public override void ViewAppeared()
        {
            if (hasPageBeenShownBefore)
            {
                RaiseAllPropertiesChanged();
                return;
            }

            if (shouldOpenGuides)
            {
                // Not awaited: ViewAppeared returns right away while the fetch, loading dialog and
                // possible navigation continue.
                FetchAndOpenTechnicalGuides().ConfigureAwait(false);
                shouldOpenGuides = false;
            }
            else
            {
                // Also not awaited. The guides list fills in later through the TechnicalGuides
                // setter and its notifications.
                FetchTechnicalGuides().ConfigureAwait(false);
            }

            hasPageBeenShownBefore = true;
        }

        private async Task ShowSparePartDetails(ActionLogEntry entry)
        {
            var parameter = new SparePartOrderDetailSelectionParameter
            {
                ActionLogEntry = entry,
                EquipmentMainText = ServiceCall.AffectedEquipmentMainText,
                EquipmentSubText = ServiceCall.AffectedEquipmentSubText
            };

            await NavigationService.Navigate<SparePartOrderDetailsViewModel, SparePartOrderDetailSelectionParameter>(parameter);
        }

        private async Task ResendServiceCall()
        {
            // Materialised with ToList so the same set of media the user was asked about is later
            // handed to SendServiceCallMedia.
            var pendingMedia = serviceCallMediaRepo.GetPendingMedia(ServiceCall).ToList();
            var shouldUploadMedia = await MediaHelper.ShouldUploadMedia(UserDialogs, userSettingsService, pendingMedia);
            // Cancel aborts before anything is submitted. No still submits the call, but
            // SendServiceCallMedia then skips the media.
            if (shouldUploadMedia == Models.Enums.UploadMedia.Cancel)
            {
                return;
            }

            // Submit, start uploads, then refresh, all inside one handler. A failed submit skips
            // the uploads and the refresh.
            await ExceptionHandler.HandleFunction(async () =>
            {
                await SubmitServiceCall();
                SendServiceCallMedia(shouldUploadMedia, pendingMedia);
                await RefreshServiceCall();
            }, HandleApiException);

            // Runs whether or not the handler succeeded, so button visibility matches whatever
            // state the call ended in.
            await RaiseAllPropertiesChanged();
        }

        private void SendServiceCallMedia(UploadMedia shouldUploadMedia, IEnumerable<ServiceCallMedia> media)
        {
            // Only an explicit Yes starts uploads. No and Cancel both leave the media pending.
            if (shouldUploadMedia != Models.Enums.UploadMedia.Yes)
            {
                return;
            }

            foreach (var media_ in media)
            {
                mediaUploader.UploadMedia(media_);
            }
        }

        private async Task ResendServiceCallMedia()
        {
            // If uploads for this call are still running, the user is told and nothing is started.
            // This keeps the same pending media from being uploaded a second time.
            if (uploadStatusService.HasPendingMediaUploads(ServiceCall.CallId))
            {
                await UserDialogs.AlertAsync(AppResources.alert_pending_media_upload, null, AppResources.alert_option_ok);
                return;
            }

            var media = serviceCallMediaRepo.GetPendingMedia(ServiceCall);
            var shouldUploadMedia = await MediaHelper.ShouldUploadMedia(UserDialogs, userSettingsService, media);
            // Unlike ResendServiceCall, No also stops here: the only job of this action is
            // uploading media.
            if (shouldUploadMedia == Models.Enums.UploadMedia.Cancel || shouldUploadMedia == Models.Enums.UploadMedia.No)
            {
                return;
            }

            // The loading overlay wraps the whole UploadMedia run, including its final refresh.
            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            await ExceptionHandler.HandleFunction(UploadMedia);
            UserDialogs.HideLoading();
        }

        private void RequestCallback()
        {
            analyticsService.LogCall(AnalyticsConstants.Events.Call.RequestCallback, ServiceCall);
            NavigationService.Navigate<RequestCallbackViewModel, ServiceCall>(ServiceCall);
        }

        private void RequestAssistance()
        {
            analyticsService.LogCall(AnalyticsConstants.Events.Call.RequestAssistance, ServiceCall);
            NavigationService.Navigate<RequestAssistanceViewModel, ServiceCall>(ServiceCall);
        }

        private void RequestAssistanceInfo()
        {
            analyticsService.LogCall(AnalyticsConstants.Events.Call.RequestAssistanceInfo, ServiceCall);
            // Opens the help page on a fixed topic key instead of passing the service call.
            NavigationService.Navigate<Settings.HelpViewModel, HelpParameter>(new HelpParameter("tva_tutorial"));
        }

        private void AmendCall()
        {
            analyticsService.LogCall(AnalyticsConstants.Events.Call.Amend, ServiceCall);

            var parameter = new AmendCallParameter(ServiceCall);
            NavigationService.Navigate<AmendCallViewModel, AmendCallParameter>(parameter);
        }

        private void CloseServiceCall()
        {
            analyticsService.LogCall(AnalyticsConstants.Events.Call.RequestClosure, ServiceCall);
            NavigationService.Navigate<CloseCallViewModel, ServiceCall>(ServiceCall);
        }

        /// <summary>
        /// Deletion depends on state. For a transmitting call, only the local copy is removed, and
        /// a failure shows an alert. For the other deletable state, the service is asked to delete.
        /// Any other state skips both branches. In every case the repository is reloaded and the
        /// page closes.
        /// </summary>
        private async Task DeleteServiceCall()
        {
            switch (ServiceCall.State)
            {
                case ServiceCallState.CallTransmitting:
                    try
                    {
                        ServiceCallRepo.DeleteLocal(ServiceCall, true);
                    }
                    catch (Exception)
                    {
                        await UserDialogs.AlertAsync(AppResources.error_delete_local,
                                                     AppResources.error_delete_local_title,
                                                     AppResources.alert_option_ok);
                    }
                    break;

                case ServiceCallState.CallInMyValdano:
                    await ExceptionHandler.HandleFunction(async () =>
                    {
                        await ServiceCallService.Delete(ServiceCall);
                    });
                    break;
            }

            // Reset followed by Refresh reloads the repository after the deletion. It runs even
            // when the deletion itself failed.
            await ExceptionHandler.HandleFunction(async () =>
            {
                ServiceCallRepo.Reset();
                await ServiceCallRepo.Refresh();
            });

            // The page closes regardless of earlier outcomes, because the call shown may no longer
            // exist.
            await NavigationService.Close(this);
        }

        private void ViewTechnicalGuides()
        {
            // Passes the guides already fetched instead of fetching again. This is an empty list
            // if the fetch failed, was skipped for a closed call, or has not finished.
            var parameter = new TechnicalGuideOverviewParameter(ServiceCall, technicalGuides);
            NavigationService.Navigate<TechnicalGuideOverviewViewModel, TechnicalGuideOverviewParameter>(parameter);
        }

        private void ViewSolutionGuides()
        {
            // Only action log entries flagged HasRecentSolutionGuide go to the overview.
            var solutionGuides = ServiceCall.ActionLogEntries.Where(a => a.HasRecentSolutionGuide).ToList();
            var parameter = new SolutionGuideOverviewParameter(ServiceCall, solutionGuides);
            NavigationService.Navigate<SolutionGuideOverviewViewModel, SolutionGuideOverviewParameter>(parameter);
        }

        private Task ViewMission(ActionLogEntry actionLogEntry)
        {
            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            // HideLoading sits inside the delegate after the mission fetch, so the overlay closes
            // before the error alert or the navigation that follows.
            return ExceptionHandler.HandleFunction(async () =>
            {
                var mission = await missionService.GetActionLogEntry(actionLogEntry);
                await RaiseAllPropertiesChanged();
                UserDialogs.HideLoading();

                // A null result means the entry points to a mission that no longer exists. The
                // entry is then removed and the page is closed.
                if (mission == null)
                {
                    await CloseInvalidMission(actionLogEntry).ConfigureAwait(false);
                }
                else
                {
                    await NavigationService.Navigate<Mission.MissionCallViewModel, MissionCallParameter>(new MissionCallParameter(mission.SisMissionId, mission));
                }
            });
        }

        private async Task CloseInvalidMission(ActionLogEntry invalidActionLogEntry)
        {
            // Changes only the in-memory list of this call, so the stale entry cannot be opened
            // again from this instance.
            ServiceCall.ActionLogEntries.Remove(invalidActionLogEntry);
            await UserDialogs.AlertAsync(AppResources.error_mission_deleted, AppResources.alert_error_title, AppResources.alert_option_ok);
            await NavigationService.Close(this);
        }

        private async Task StartVisualAssistance()
        {
            await tvaLaunchService.StartVisualAssistance(ServiceCall);
        }

        private void ReplyChatMessage(Chat chat)
        {
            var parameter = new ReplyChatMessageParameter(ServiceCall, chat);
            NavigationService.Navigate<ReplyChatMessageViewModel, ReplyChatMessageParameter>(parameter);
        }

        private async Task MarkChatMessageAsHandled(Chat chat)
        {
            // The null-conditional skips chats without a message. Only entries still typed
            // ChatMessage are updated, so an already handled message triggers no service call.
            if (chat.Message?.Type == ActionLogEntryType.ChatMessage)
            {
                await ServiceCallService.UpdateActionLogEntryType(chat.Message.Id, ActionLogEntryType.ChatMessageHandled);

                // Reset badge count
                badgeCountService.SetBadge(ServiceCallRepo.GetNumberOfUnreadMessages());
            }
        }

        private async Task MarkChatAttachmentAsHandled(ActionLogEntry actionLogEntry)
        {
            if (actionLogEntry.Type == ActionLogEntryType.ChatAttachment)
            {
                // Same pattern as MarkChatMessageAsHandled, for attachment entries: only
                // ChatAttachment entries become ChatAttachmentHandled and the badge is recomputed.
                await ServiceCallService.UpdateActionLogEntryType(actionLogEntry.Id, ActionLogEntryType.ChatAttachmentHandled);

                // Reset badge count
                badgeCountService.SetBadge(ServiceCallRepo.GetNumberOfUnreadMessages());
            }
        }

        private async Task DismissChatMessage(Chat chat)
        {
            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            // HandleFunction's boolean result is used as the success flag. Marking and refreshing
            // run in one delegate, so a failed mark skips the refresh.
            var success = await ExceptionHandler.HandleFunction(async () =>
            {
                await MarkChatMessageAsHandled(chat);
                await TryRefreshServiceCall();
            });
            if (success)
            {
                UserDialogs.HideLoading();
            }
        }

        /// <summary>
        /// Checks run in order: Mission first, then SparePartOrder, then any entry with details
        /// opens as an attachment. A mission entry that also has details therefore opens the
        /// mission. Entries matching none of the checks do nothing.
        /// </summary>
        private Task OpenActionLogEntry(ActionLogEntry actionLogEntry)
        {
            if (actionLogEntry.Type == ActionLogEntryType.Mission)
            {
                return ViewMission(actionLogEntry);
            }
            else if (actionLogEntry.Type == ActionLogEntryType.SparePartOrder)
            {
                // Goes through ShowSparePartDetailsCommand, which wraps ShowSparePartDetails, so
                // the result is the same navigation.
                return ShowSparePartDetailsCommand.ExecuteAsync(actionLogEntry);
            }
            else if (actionLogEntry.HasDetails)
            {
                return OpenAttachment(actionLogEntry);
            }
            else
            {
                return Task.CompletedTask;
            }
        }

        private async Task OpenAttachment(ActionLogEntry actionLogEntry)
        {
            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            // Starts empty so File.Exists fails and the error alert shows if the delegate never
            // assigns a path.
            var path = string.Empty;
            var result = await ExceptionHandler.HandleFunction(async () =>
            {
                path = await serviceCallMediaRepo.GetChatAttachmentFilePath(ServiceCall, actionLogEntry);
            });
            UserDialogs.HideLoading();
            // Both a failed lookup and a path that does not exist on disk lead to the same
            // invalid-attachment alert.
            if (!result || !System.IO.File.Exists(path))
            {
                await UserDialogs.AlertAsync(AppResources.alert_error_invalid_attachment, AppResources.alert_error_title, AppResources.alert_option_ok);
                return;
            }

            try
            {
                // The comparison ignores case, so "report.HTML" is also shown in the in-app HTML
                // page. It receives the file name and the full path. Every other extension goes to
                // openAttachmentService.
                if (path.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
                {
                    var parameter = new LocalHtmlParameter(System.IO.Path.GetFileName(path), path);
                    await NavigationService.Navigate<LocalHtmlViewModel, LocalHtmlParameter>(parameter);
                }
                else
                {
                    await openAttachmentService.Open(path);
                }

                // The entry is marked handled only after opening returned without throwing. Any
                // exception in this block shows the alert instead, and the entry stays unhandled.
                await MarkChatAttachmentAsHandled(actionLogEntry);
            }
            catch
            {
                await UserDialogs.AlertAsync(AppResources.alert_error_invalid_attachment, AppResources.alert_error_title, AppResources.alert_option_ok);
            }
        }

        private async Task UploadMedia()
        {
            // Pending media are read again here rather than reused from the dialog step, so items
            // finished in the meantime are not sent twice.
            var serviceCallMedias = serviceCallMediaRepo.GetPendingMedia(ServiceCall);
            if (!serviceCallMedias.Any())
            {
                // media might be uploaded while this UI was shown
                return;
            }

            // Uploads are awaited one after another. A failure stops the loop inside the caller's
            // handler and skips the refresh.
            foreach (var serviceCallMedia in serviceCallMedias)
            {
                await mediaUploadService.UploadMedia(serviceCallMedia);
            }

            await TryRefreshServiceCall();
        }

        private void OnMediaUploaded(MediaUploadedMessage message)
        {
            // ServiceCall?. covers a message arriving before Prepare has set the call. Messages
            // for other call ids are ignored.
            if (ServiceCall?.CallId == message.CallId)
            {
                // Fire-and-forget: the messenger callback does not wait for the refresh.
                TryRefreshServiceCall().ConfigureAwait(false);
            }
        }

        private async Task TryRefreshServiceCall()
        {
            // Waits for the shared semaphore, so overlapping refreshes from upload messages, chat
            // dismissal and the upload loop run one after another.
            await RefreshSemaphore.WaitAsync();

            await ExceptionHandler.HandleFunction(async () =>
            {
                await RefreshServiceCall();
                // The refresh can finish off the UI thread, for example when started from a
                // messenger callback. The property notifications are therefore posted to the main
                // thread through Xamarin.Forms.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    RaiseAllPropertiesChanged();
                });
            });

            // Released after the handler returns, letting the next waiting refresh start.
            RefreshSemaphore.Release();
        }

        private bool HasRecentVisualAssistanceSession()
        {
            return ServiceCall.HasRecentVisualAssistanceSession;
        }

        private bool HasRecentSolutionGuides()
        {
            return ServiceCall.HasRecentSolutionGuides;
        }

        private async Task FetchTechnicalGuides()
        {
            // Closed calls skip the fetch, so TechnicalGuides keeps its current value, which is
            // the empty list on a first load.
            if (ServiceCall.State == ServiceCallState.CallClosed)
            {
                return;
            }

            await ExceptionHandler.HandleFunction(async () =>
            {
                var cultureInfo = cultureHelper.GetUICulture();
                TechnicalGuides = (await technicalGuideService.GetAll(ServiceCall, cultureInfo))
                    .ToList();
            }, exception =>
            {
                Log.LogInformation(exception, "Failed to fetch technical guides for case {0}",
                                   ServiceCall.SisCaseId);
                return Task.FromResult(true);
            });
        }

        private async Task FetchAndOpenTechnicalGuides()
        {
            // The loading overlay covers only the fetch. It is hidden before deciding whether
            // anything opens.
            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            await FetchTechnicalGuides().ConfigureAwait(false);
            UserDialogs.HideLoading();

            // No guides, whether from an empty result, a failed fetch or a closed call, means no
            // alert and no navigation.
            if (!HasTechnicalGuides)
            {
                return;
            }

            // The user has to acknowledge the alert before the overview is pushed with the freshly
            // fetched guides.
            await UserDialogs.AlertAsync(AppResources.alert_txt_product_report, null, AppResources.alert_option_ok);
            var parameter = new TechnicalGuideOverviewParameter(ServiceCall, technicalGuides);
            await NavigationService.Navigate<TechnicalGuideOverviewViewModel, TechnicalGuideOverviewParameter>(parameter);
        }

        private bool CanRequestVideoCalls()
        {
            // Example: a call in CallInProcess with no session requested and the country function
            // enabled gives true. The same call after a session was requested gives false.
            var canRequestVideoCalls = ServiceCall.State == ServiceCallState.CallInProcess
                || ServiceCall.State == ServiceCallState.CallWaitingForCustomer;
            return canRequestVideoCalls
                && ServiceCall.HasVisualAssistanceSessionRequested is false
                && countrySettingsService.HasFunction(CountryFunctions.RequestVisualAssistance);
        }

        private bool CanResendServiceCall()
        {
            // Accepts the same two states as CanDeleteServiceCall.
            return ServiceCall.State == ServiceCallState.CallTransmitting
                || ServiceCall.State == ServiceCallState.CallInMyValdano;
        }

        private bool CanResendServiceCallMedia()
        {
            // Requires failed uploads and a state outside the four excluded states. Example: a
            // closed call with failed uploads stays hidden.
            return ServiceCall.HasFailedMediaUploads
                && ServiceCall.State != ServiceCallState.CallUndefined
                && ServiceCall.State != ServiceCallState.CallClosed
                && ServiceCall.State != ServiceCallState.CallDeleted
                && ServiceCall.State != ServiceCallState.CallDraft;
        }

        private bool CanRequestCallback()
        {
            // The same state check as the first part of CanRequestVideoCalls, without the session
            // and country conditions.
            return ServiceCall.State == ServiceCallState.CallInProcess
                || ServiceCall.State == ServiceCallState.CallWaitingForCustomer;
        }

        private bool CanCloseServiceCall()
        {
            return ServiceCall.State == ServiceCallState.CallOpen
                || ServiceCall.State == ServiceCallState.CallWaitingForCustomer
                || ServiceCall.State == ServiceCallState.CallInProcess;
        }

        /// <summary>
        /// DeleteServiceCall's switch handles exactly these two states.
        /// </summary>
        private bool CanDeleteServiceCall()
        {
            return ServiceCall.State == ServiceCallState.CallInMyValdano
                || ServiceCall.State == ServiceCallState.CallTransmitting;
        }

        private bool CanAmendCall()
        {
            // Excludes the same four states as CanResendServiceCallMedia, but without requiring
            // failed uploads.
            return ServiceCall.State != ServiceCallState.CallUndefined
                && ServiceCall.State != ServiceCallState.CallClosed
                && ServiceCall.State != ServiceCallState.CallDeleted
                && ServiceCall.State != ServiceCallState.CallDraft;
        }
    }
}
