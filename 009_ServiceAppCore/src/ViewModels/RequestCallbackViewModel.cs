/*
 * Builds and sends a callback request for a service call. Prepare creates the Callback with the
 * call id and an empty contact, plus two salutation choices. Initialize then replaces that contact
 * with the current user's details, or a new empty User if there are none. Choosing a device
 * contact works through a messenger message: it is subscribed for each pick and unsubscribed when
 * the contact arrives. Sending validates the input and posts the request through the exception
 * handler with a custom ApiException handler. It then adds a local action log entry to the call
 * and closes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.ViewModels
{
    public class RequestCallbackViewModel : MvxNavigationViewModel<ServiceCall>
    {
        private readonly IMvxMessenger messenger;
        private readonly IContactCapture contactCapture;
        private readonly IServiceCallService customerRepo;
        private readonly IExceptionHandler exceptionHandler;
        private readonly IUserService userService;
        private readonly IUserDialogs userDialogs;

        /// <summary>
        /// Holds the subscription between ChooseContact and OnContactSelected, and is overwritten
        /// on each pick.
        /// </summary>
        private MvxSubscriptionToken contactSelectedToken;
        private ServiceCall serviceCall;
        private IList<string> salutationItems;
        private Callback callbackRequest;


        public IList<string> SalutationItems
        {
            get { return salutationItems; }
            private set { SetProperty(ref salutationItems, value); }
        }

        public Callback CallbackRequest
        {
            get { return callbackRequest; }
            set { SetProperty(ref callbackRequest, value); }
        }


        public IMvxCommand ChooseContactCommand => new MvxCommand(ChooseContact);
        public IMvxAsyncCommand RequestCallbackCommand => new MvxAsyncCommand(RequestCallback);

        public RequestCallbackViewModel(ILoggerFactory loggerFactory,
                                        IMvxNavigationService navigationService,
                                        IMvxMessenger messenger,
                                        IContactCapture contactCapture,
                                        IServiceCallService customerRepo,
                                        IExceptionHandler exceptionHandler,
                                        IUserService userService,
                                        IUserDialogs userDialogs) : base(loggerFactory, navigationService)
        {
            this.messenger = messenger;
            this.contactCapture = contactCapture;
            this.customerRepo = customerRepo;
            this.exceptionHandler = exceptionHandler;
            this.userService = userService;
            this.userDialogs = userDialogs;
        }

        public override void Prepare(ServiceCall selectedServiceCall)
        {
            serviceCall = selectedServiceCall;

            CallbackRequest = new Callback
            {
                CallId = serviceCall.CallId,
                Contact = new User()
            };

            SalutationItems = new List<string>
            {
                AppResources.txt_salutation_female, 
                AppResources.txt_salutation_male
            };
        }

        public async override Task Initialize()
        {
            await LoadDefaultUser();
        }

        async Task LoadDefaultUser()
        {
            // The fallback to a new User keeps Contact non-null, which IsValid relies on.
            CallbackRequest.Contact = userService.GetUserDetails()?.Clone() ?? new User();

            // Contact is replaced inside the existing Callback, so the change is announced for
            // CallbackRequest as a whole.
            await RaisePropertyChanged(() => CallbackRequest);
        }

        void ChooseContact()
        {
            // The subscription is made before the picker opens, so the selection message has a
            // listener when it is published.
            contactSelectedToken = messenger.Subscribe<ContactSelectedMessage>(OnContactSelected);
            contactCapture.ChooseContact();
        }

        async Task RequestCallback()
        {
            if (!IsValid())
            {
                await userDialogs.AlertAsync(AppResources.alert_fill_out_all_required_fields, AppResources.alert_insufficient_input, AppResources.alert_option_ok);
                return;
            }

            // Failures while sending are routed to HandleError with the ApiException.
            await exceptionHandler.HandleFunction(SendCallbackRequest, HandleError);
        }

        async Task SendCallbackRequest()
        {
            userDialogs.ShowLoading(AppResources.alert_loading_title);
            await customerRepo.CreateCallBackRequest(CallbackRequest);
            // The local log entry is added only after CreateCallBackRequest has returned.
            AddActionLogEntry();
            userDialogs.HideLoading();

            await NavigationService.Close(this);
        }

        void AddActionLogEntry()
        {
            var user = userService.GetUserDetails();

            // The names come from the signed-in user, not from the chosen contact. The description
            // is the callback message.
            var entry = new ActionLogEntry
            {
                CreationDate = DateTime.UtcNow,
                Description = callbackRequest.Message,
                Type = ActionLogEntryType.CallbackRequest,
                FirstName = user?.FirstName,
                LastName = user?.Surname
            };
            serviceCall.AddActionLogEntry(entry);
        }

        async Task HandleError(ApiException ex)
        {
            // A duplicate callback is recognised only by status 400 plus this exact message text,
            // quotes included. In that case the view closes. Any other error shows a connection
            // alert and leaves the form open so the user can retry.
            if (ex.StatusCode == HttpStatusCode.BadRequest &&
                ex.Message == "\"A callback already exists. Please wait until it is closed to create a new one.\"")
            {
                await userDialogs.AlertAsync(AppResources.alert_callback_already_exists, null, AppResources.alert_option_ok);
                await NavigationService.Close(this);
            }
            else
            {
                await userDialogs.AlertAsync(ApiException.GetMessage(ex), AppResources.title_connection_error, AppResources.alert_option_ok);
            }
        }

        void OnContactSelected(ContactSelectedMessage message)
        {
            CallbackRequest.Contact = message.Contact;
            RaisePropertyChanged(() => CallbackRequest);

            // Unsubscribing after the first message makes each subscription serve exactly one
            // pick.
            messenger.Unsubscribe<ContactSelectedMessage>(contactSelectedToken);
        }

        bool IsValid()
        {
            // Contact validity is delegated to User.IsValid. The call id must be non-empty and the
            // message non-blank.
            return CallbackRequest.Contact.IsValid()
                && !string.IsNullOrEmpty(CallbackRequest.CallId)
                && !string.IsNullOrWhiteSpace(CallbackRequest.Message);
        }
    }
}
