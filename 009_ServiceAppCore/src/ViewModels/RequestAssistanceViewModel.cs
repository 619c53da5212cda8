/*
 * Collects a first name, surname and message to request visual assistance for a service call.
 * Prepare stores the call and prefills the names from the stored user details. Each input setter
 * reports its change under the command's name, so bindings re-read the command and re-query its
 * can-execute. Running the command formats the input into a CallInfo and sends it through the
 * exception handler. Only on success does it add a local action log entry to the call and close
 * the view.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.ViewModels
{
    public class RequestAssistanceViewModel : MvxNavigationViewModel<ServiceCall>
    {
        private readonly ICountrySettingsService countrySettingsService;
        private readonly IServiceCallService serviceCallService;
        private readonly IUserService userService;
        private readonly IExceptionHandler exceptionHandler;

        private string firstName;
        private string surname;
        private string message;

        public ServiceCall ServiceCall { get; private set; }

        public string FirstName
        {
            get { return firstName; }
            // The third argument is the property name for the notification, so this raises a
            // change for RequestAssistanceCommand.
            set { SetProperty(ref firstName, value, nameof(RequestAssistanceCommand)); }
        }

        public string Surname
        {
            get { return surname; }
            set { SetProperty(ref surname, value, nameof(RequestAssistanceCommand)); }
        }

        public string Message
        {
            get { return message; }
            set { SetProperty(ref message, value, nameof(RequestAssistanceCommand)); }
        }


        /// <summary>
        /// A new command instance is built on every read, so a re-read after a setter's
        /// notification evaluates CanRequestAssistance afresh.
        /// </summary>
        public IMvxAsyncCommand RequestAssistanceCommand => new MvxAsyncCommand(RequestAssistance, CanRequestAssistance);
      
        public RequestAssistanceViewModel(ILoggerFactory loggerFactory,
                                          IMvxNavigationService navigationService,
                                          ICountrySettingsService countrySettingsService,
                                          IServiceCallService serviceCallService,
                                          IUserService userService,
                                          IExceptionHandler exceptionHandler) : base(loggerFactory, navigationService)
        {
            this.countrySettingsService = countrySettingsService;
            this.serviceCallService = serviceCallService;
            this.userService = userService;
            this.exceptionHandler = exceptionHandler;
        }

        public override void Prepare(ServiceCall parameter)
        {
            ServiceCall = parameter;

            var userDetails = userService.GetUserDetails();
            // Without stored user details the names stay empty, and the command stays disabled
            // until the user types them.
            if (userDetails == null)
                return;

            FirstName = userDetails.FirstName;
            Surname = userDetails.Surname;
        }

        private async Task RequestAssistance()
        {
            var callInfo = new CallInfo
            {
                CallId = ServiceCall.CallId,
                Message = GetDescriptionText()
            };

            // The log entry and close happen only when HandleFunction reports success. Otherwise
            // the view stays open with the input intact.
            if (await exceptionHandler.HandleFunction(async () => await serviceCallService.RequestVisualAssistance(callInfo)))
            {
                AddActionLogEntry(callInfo.Message);
                await NavigationService.Close(this);
            }
        }

        private void AddActionLogEntry(string description)
        {
            var entry = new ActionLogEntry
            {
                CreationDate = DateTime.UtcNow,
                Type = ActionLogEntryType.VisualAssistanceRequested,
                FirstName = FirstName,
                LastName = Surname,
                Description = description
            };

            ServiceCall.AddActionLogEntry(entry);
        }

        private bool CanRequestAssistance()
        {
            // All three fields must be non-blank and the country must enable
            // RequestVisualAssistance. For example, a Message of only spaces disables the command.
            return !string.IsNullOrWhiteSpace(FirstName)
                && !string.IsNullOrWhiteSpace(Surname)
                && !string.IsNullOrWhiteSpace(Message)
                && countrySettingsService.HasFunction(CountryFunctions.RequestVisualAssistance);
        }

        string GetDescriptionText()
        {
            // The format placeholders receive, in order, the first name, the surname, a newline
            // and the message.
            return string.Format(AppResources.description_text_tva_callback,
                                 FirstName,
                                 Surname,
                                 Environment.NewLine,
                                 Message);
        }
    }
}
