/*
 * Handles replying to a chat message on a service call by extending the amend-call flow. Prepare
 * takes the chat's message entry and attachment entries from a ReplyChatMessageParameter.
 * AmendCase asks which media to upload, calls AmendDescription, and passes the chosen option to
 * UploadMedia. When the amend succeeds, it marks the chat entries as handled through the exception
 * handler, then hides loading and closes. GetEnhancedDescription prefixes the typed text with a
 * customer-response label and the user's surname. Marking an entry as handled also refreshes the
 * badge from the unread-message count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.ViewModelParameters;

namespace ServiceApp.Core.ViewModels
{
    public class ReplyChatMessageViewModel : AmendCallBaseViewModel
    {
        private readonly IBadgeCountService badgeCountService;
        
        public ActionLogEntry ChatMessageActionLogEntry { get; private set; }
        public IList<ActionLogEntry> ChatAttachmentActionLogEntries { get; private set; }

        public ReplyChatMessageViewModel(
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
            IBadgeCountService badgeCountService,
            IMediaCapture mediaCapture,
            IMediaUploader mediaUploader) 
            : base(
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
                mediaUploader)
        {
            this.badgeCountService = badgeCountService;
        }

        public override void Prepare(AmendCallParameter parameter)
        {
            base.Prepare(parameter);

            // For any other AmendCallParameter subtype the chat properties stay null, so
            // MarkChatMessageAsHandled skips both branches and only refreshes the badge.
            if (!(parameter is ReplyChatMessageParameter chatMessageParameter))
                return;

            ChatMessageActionLogEntry = chatMessageParameter.Chat.Message;
            ChatAttachmentActionLogEntries = chatMessageParameter.Chat.Attachments;
        }

        public override async Task AmendCase()
        {
            var shouldUploadMedia = await MediaHelper.ShouldUploadMedia(UserDialogs, UserSettingsService, MediaUploadViewModel.GetUploadMedia());
            // Cancel returns before the loading dialog is shown, so this path needs no
            // HideLoading.
            if (shouldUploadMedia == Models.Enums.UploadMedia.Cancel)
            {
                return;
            }

            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            await AmendDescription();
            UploadMedia(shouldUploadMedia);

            // The chat is marked handled only after a successful amend. If HandleFunction reports
            // failure, the success toast is skipped, but loading is still hidden and the view
            // still closes.
            if (HasAmendBeenSuccessful)
            {
                if (await ExceptionHandler.HandleFunction(MarkChatMessageAsHandled))
                {
                    UserDialogs.Toast(ServiceApp.Core.Resources.AppResources.alert_valdano_call_amended);
                }
            }
            UserDialogs.HideLoading();
            await NavigationService.Close(this);
        }

        protected override string GetEnhancedDescription()
        {
            var userDetail = UserService.GetUserDetails();
            // Example: with surname "S" and Description "ok" this yields the label, then " [S]:",
            // a newline and "ok". When there are no user details the brackets are empty.
            return $"{AppResources.txt_customer_response} [{userDetail?.Surname}]:{System.Environment.NewLine}{Description}";
        }

        private async Task MarkChatMessageAsHandled()
        {
            // At most one entry type is sent to the service: the message entry when present,
            // otherwise the first attachment.
            var shouldAddSubsequentActionLogData = true;
            if (ChatMessageActionLogEntry != null)
            {
                ChatMessageActionLogEntry.Type = ActionLogEntryType.ChatMessageHandled;
                await ServiceCallService.UpdateActionLogEntryType(ChatMessageActionLogEntry.Id, ChatMessageActionLogEntry.Type);

                shouldAddSubsequentActionLogData = false;
            }

            if (ChatAttachmentActionLogEntries?.Count > 0)
            {
                foreach (var attachmentActionLogEntry in ChatAttachmentActionLogEntries)
                {
                    // Every attachment entry is relabelled locally, even though only the first one
                    // can be sent to the service.
                    attachmentActionLogEntry.Type = ActionLogEntryType.ChatAttachmentHandled;
                }

                if (shouldAddSubsequentActionLogData)
                {
                    //add data only for the first chat attachment list
                    var chatAttachmentActionLogEntry = ChatAttachmentActionLogEntries[0];
                    await ServiceCallService.UpdateActionLogEntryType(chatAttachmentActionLogEntry.Id, chatAttachmentActionLogEntry.Type);
                }
            }

            // The badge is recomputed from the repository's unread count after the changes. The
            // ServiceCall change notification makes bound views re-read it.
            this.badgeCountService.SetBadge(ServiceCallRepo.GetNumberOfUnreadMessages());
            await RaisePropertyChanged(nameof(ServiceCall));
        }
    }
}
