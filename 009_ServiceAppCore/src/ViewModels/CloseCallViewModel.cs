/*
 * Collects a free-text reason for closing the service call given in Prepare and sends a close
 * request for it. The command checks that a reason was entered, sends the request under a loading
 * indicator through the exception handler, and only when that reports success adds a close-request
 * entry to the call's action log and closes the page.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.ViewModels
{
    public class CloseCallViewModel : MvxNavigationViewModel<ServiceCall>
    {
        private readonly IExceptionHandler exceptionHandler;
        private readonly IServiceCallService serviceCallService;
        private readonly IUserDialogs userDialogs;
        private readonly IUserService userService;
        private string closingReason;
        private ServiceCall serviceCall;

        public string ClosingReason
        {
            get => closingReason;
            set => SetProperty(ref closingReason, value);
        }

        public IMvxAsyncCommand CloseCallCommand => new MvxAsyncCommand(CloseCall);

        public CloseCallViewModel(
            ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService,
            IExceptionHandler exceptionHandler,
            IServiceCallService serviceCallService,
            IUserDialogs userDialogs,
            IUserService userService) : base(loggerFactory, navigationService)
        {
            this.exceptionHandler = exceptionHandler;
            this.serviceCallService = serviceCallService;
            this.userDialogs = userDialogs;
            this.userService = userService;
        }

        public override void Prepare(ServiceCall selectedServiceCall)
        {
            serviceCall = selectedServiceCall;
        }

        async Task CloseCall()
        {
            if (!IsValid())
            {
                await userDialogs.AlertAsync(AppResources.alert_fill_out_all_required_fields, AppResources.alert_insufficient_input, AppResources.alert_option_ok);
                return;
            }

            userDialogs.ShowLoading(AppResources.alert_loading_title);

            // The returned flag decides whether the log entry is added and the page closed; on
            // false the page stays open with the reason kept.
            var success = await exceptionHandler.HandleFunction(CloseServiceCall);

            userDialogs.HideLoading();

            if (success)
            {
                AddActionLogEntry();
                await NavigationService.Close(this);
            }
        }

        void AddActionLogEntry()
        {
            // The user details may be null, in which case the entry carries null names.
            var userDetails = userService.GetUserDetails();
            var logEntry = new ActionLogEntry
            {
                CreationDate = DateTime.UtcNow,
                Description = closingReason,
                Type = ActionLogEntryType.CloseRequest,
                FirstName = userDetails?.FirstName,
                LastName = userDetails?.Surname
            };

            serviceCall.AddActionLogEntry(logEntry);
        }

        bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(closingReason);
        }

        private string GetEnhancedCloseInfoMessage()
        {
            // Example: reason "Part replaced" becomes the localized closing prefix, then ": Part
            // replaced".
            return AppResources.txt_request_case_closing + ": " + closingReason;
        }

        async Task CloseServiceCall()
        {
            // The request carries the call id and the prefixed message, not the bare reason.
            var callInfo = new CallInfo { CallId = serviceCall.CallId, Message = GetEnhancedCloseInfoMessage() };
            await serviceCallService.Close(callInfo);
        }
    }
}
