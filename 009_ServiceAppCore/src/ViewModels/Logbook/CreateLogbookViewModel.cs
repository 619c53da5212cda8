/*
 * Runs the form for a new machine logbook entry about a product passed in by navigation. The
 * constructor fills the reporting contact from the current user and creates its own attachment
 * upload component, and Initialize supplies the event type choices. Submit validates the entry and
 * shows all failing rules in one alert. Otherwise it creates the entry and uploads its attachments
 * through the exception handler, closing the screen only when that succeeds. The entryCreated flag
 * makes a repeated submit skip creation and only try the uploads again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Components;

namespace ServiceApp.Core.ViewModels.Logbook
{
    public class CreateLogbookViewModel : MvxNavigationViewModel<Product>
    {
        /// <summary>
        /// Character limits checked during validation; longer text is rejected, not shortened.
        /// </summary>
        private const int MaxTitleLength = 255;
        private const int MaxDescriptionLength = 5000;

        private readonly IMachineLogbookService logbookService;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserDialogs userDialogs;

        private IList<LogbookEventType> eventTypes;
        private Product product;
        private Models.Logbook logbook;
        /// <summary>
        /// Set once the service returns the created entry. It stays set even if the attachment
        /// uploads then fail.
        /// </summary>
        private bool entryCreated;

        public AttachmentMediaUploadViewModel MediaUploadViewModel { get; }

        public IList<LogbookEventType> EventTypes
        {
            get => eventTypes;
            set => SetProperty(ref eventTypes, value);
        }

        public Product Product
        {
            get => product;
            set => SetProperty(ref product, value);
        }

        public Models.Logbook Logbook
        {
            get => logbook;
            set => SetProperty(ref logbook, value);
        }

        public IMvxAsyncCommand SubmitCommand => new MvxAsyncCommand(Submit);

        public CreateLogbookViewModel(IExceptionHandler exceptionHandler,
            IMachineLogbookService logbookService,
            IUserService userService,
            IMachineLogbookFileSystem fileSystem,
            IMediaCapture mediaCapture,
            IMachineLogbookAttachmentService mediaUploader,
            IMvxMessenger messenger,
            IUserDialogs userDialogs,
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService)
            : base(loggerFactory, navigationService)
        {
            // Without user details an empty User is used, so the contact names start as a new
            // User's names.
            var user = userService.GetUserDetails()?.Clone() ?? new User();
            // Assigned to the field directly, so no change notification is raised during
            // construction.
            logbook = new Models.Logbook
            {
                ReportingUserContact = new CallBackContact
                {
                    FirstName = user.FirstName,
                    LastName = user.Surname
                }
            };
            this.logbookService = logbookService;
            this.exceptionHandler = exceptionHandler;
            this.userDialogs = userDialogs;
            // Created here instead of injected, so each logbook form has its own set of attachment
            // slots.
            MediaUploadViewModel = new AttachmentMediaUploadViewModel(fileSystem, mediaCapture, mediaUploader, messenger, userDialogs);
        }

        public override void Prepare(Product parameter)
        {
            Product = parameter;
        }

        public override Task Initialize()
        {
            InitializePickers();
            return Task.CompletedTask;
        }

        private void InitializePickers()
        {
            EventTypes = new List<LogbookEventType>
            {
                LogbookEventType.Event,
                LogbookEventType.Info,
                LogbookEventType.Order,
                LogbookEventType.Other
            };
        }

        private IReadOnlyCollection<string> GetValidationMessagesForUser()
        {
            var messages = new List<string>();
            // Validation rejects the enum's default value, so it counts as no selection until the
            // user picks a type.
            if (Logbook.EventType == default(LogbookEventType))
            {
                messages.Add(AppResources.txt_validation_event_type);
            }

            // Empty and too long exclude each other for a field, so each field adds at most one
            // message. For example, a 256-character title with an empty description gives two
            // messages, plus any event-type message.
            if (string.IsNullOrEmpty(Logbook.Title))
            {
                messages.Add(AppResources.txt_validation_title);
            }
            else if (Logbook.Title.Length > MaxTitleLength)
            {
                messages.Add(AppResources.txt_validation_title_length);
            }

            if (string.IsNullOrEmpty(Logbook.Description))
            {
                messages.Add(AppResources.txt_validation_description);
            }
            else if (Logbook.Description.Length > MaxDescriptionLength)
            {
                messages.Add(AppResources.txt_validation_description_length);
            }

            return messages;
        }

        private async Task CreateEntry()
        {
            userDialogs.ShowLoading(AppResources.alert_loading_title);
            if (!entryCreated)
            {
                // The returned entry replaces the local one, so the uploads below use the returned
                // entry's Id.
                logbook = await logbookService.CreateEntry(logbook, product);
                entryCreated = true;
            }
            // On a retry after a failed upload, creation is skipped and only slots that still hold
            // media are sent, because uploaded slots were reset.
            await MediaUploadViewModel.UploadAttachments(logbook);
            userDialogs.HideLoading();
        }

        private async Task Submit()
        {
            var validationMessages = GetValidationMessagesForUser();
            if (validationMessages.Any())
            {
                // All messages go into one alert, one per line, and nothing is sent until every
                // rule passes.
                await userDialogs.AlertAsync(string.Join(Environment.NewLine, validationMessages),
                    AppResources.txt_input_validation, AppResources.alert_option_ok);
                return;
            }

            // Closes only when HandleFunction reports success. On failure the form stays open with
            // its state kept for another Submit.
            if (await exceptionHandler.HandleFunction(CreateEntry))
            {
                await NavigationService.Close(this);
            }
        }
    }
}
