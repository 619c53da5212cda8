/*
 * Abstract base view-model for screens that create a service call: it sends the bound ServiceCall
 * through IServiceCallService, copies the returned case id onto it and shows a result alert. When
 * the response marks the request as outside service hours, it follows with a dialog listing the
 * hours and, if a hotline number came back, offers to dial it through ILauncherService.
 * RefreshServiceCall reloads the repository and re-reads the same call by CallId.
 * HandleApiException turns an ApiException into a localized title and message. ServiceCall must be
 * set before SubmitServiceCall or RefreshServiceCall is called, because both dereference it.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure.Exceptions;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.ViewModels
{
    /// <summary>
    /// Derived screens supply the ServiceCall to work on; this class holds the shared submit,
    /// refresh and error-alert flow.
    /// </summary>
    public abstract class CreateCallBaseViewModel : MvxNavigationViewModel
    {
        protected readonly IServiceCallRepository ServiceCallRepo;
        
        protected readonly IServiceCallService ServiceCallService;
        
        protected readonly IExceptionHandler ExceptionHandler;
        
        protected readonly IUserDialogs UserDialogs;
        
        protected readonly ILauncherService LauncherService;
        
        private ServiceCall serviceCall;
        
        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged when it differs, so bound views
        /// follow reassignments made by RefreshServiceCall.
        /// </summary>
        public ServiceCall ServiceCall 
        {
            get => serviceCall;
            
            set => SetProperty(ref serviceCall, value);
        }

        protected CreateCallBaseViewModel(ILoggerFactory loggerFactory,
            IMvxNavigationService navigationService, 
            IExceptionHandler exceptionHandler,
            IServiceCallRepository serviceCallRepo,
            IServiceCallService serviceCallService,
            IUserDialogs userDialogs,
            ILauncherService launcherService) : base(loggerFactory, navigationService)
        {
            ServiceCallService = serviceCallService;
            ServiceCallRepo = serviceCallRepo;
            ExceptionHandler = exceptionHandler;
            UserDialogs = userDialogs;
            LauncherService = launcherService;
        }

        public async Task SubmitServiceCall()
        {
            UserDialogs.ShowLoading(AppResources.alert_loading_title);
            
            // Any exception from Create propagates to the caller; an ApiException can then be
            // passed to HandleApiException.
            var response = await ServiceCallService.Create(ServiceCall);

            // The response's id is copied even when creation failed, so SisCaseId then holds
            // whatever the failed response carried.
            ServiceCall.SisCaseId = response.SisCaseId;
            
            UserDialogs.HideLoading();
            
            // The alert has no title; its text comes from GetCaseCreationMessage, which also
            // covers the failure cases.
            await UserDialogs.AlertAsync(GetCaseCreationMessage(response), null, 
                AppResources.alert_option_ok);
            
            // The out-of-hours dialog opens after the first alert is dismissed and depends only on
            // this flag, so it also appears after a failed creation.
            if (response.IsOutsideOfServiceHours)
            {
                await ShowOutOfServiceHoursDialog(
                    response.ServiceHours,
                    response.TechnicalServiceHotline);
            }
        }

        public async Task RefreshServiceCall()
        {
            await ServiceCallRepo.Refresh();
            
            // Reading ServiceCall.CallId throws a NullReferenceException if ServiceCall was never
            // set.
            var updatedItem = ServiceCallRepo.GetStored(ServiceCall.CallId);

            // Assigns through the property so PropertyChanged is raised and bound views show the
            // refreshed object. A null lookup keeps the current ServiceCall.
            if (updatedItem != null)
                ServiceCall = updatedItem;
        }

        public async Task HandleApiException(ApiException ex)
        {
            // Title and message come from two parallel switches, so they can be changed separately
            // but should stay paired.
            await UserDialogs.AlertAsync(GetErrorMessage(ex), GetErrorTitle(ex), AppResources.alert_option_ok);
        }

        private async Task ShowOutOfServiceHoursDialog(ServiceHoursDto serviceHours, string technicalServiceHotline)
        {
            var message = GetServiceHoursMessage(serviceHours, technicalServiceHotline);

            // The same non-empty test appears in GetServiceHoursMessage, so the text mentions the
            // hotline only when a dial button is offered.
            if (!string.IsNullOrEmpty(technicalServiceHotline))
            {
                var confirmResult = await UserDialogs.ConfirmAsync(message,
                    null,
                    AppResources.alert_option_phone_call,
                    AppResources.alert_option_close,
                    CancellationToken.None);

                if (confirmResult)
                {
                    // The number is dialed only when the user picks the phone-call button;
                    // choosing close ends the flow.
                    await LauncherService.CallPhoneNumber(technicalServiceHotline);
                }
            }
            else
            {
                await UserDialogs.AlertAsync(message, null, AppResources.alert_option_ok);    
            }
        }
        
        /// <summary>
        /// A non-empty case id wins even if an error code is also set. For example, SisCaseId
        /// "4711" gives the created text, a line break, then the case-number label followed by ":
        /// 4711".
        /// </summary>
        private static string GetCaseCreationMessage(CreateCaseDto sisResponse)
        {
            if (!string.IsNullOrEmpty(sisResponse.SisCaseId))
            {
                return AppResources.alert_valdano_call_created + "\n"
                       + AppResources.txt_case_number + ": " + sisResponse.SisCaseId;
            }
            
            if (sisResponse.SisErrorCode.HasValue)
            {
                // Error codes not listed here, and a missing code, fall through to the generic
                // failure text.
                switch (sisResponse.SisErrorCode.Value)
                {
                    case SisErrorCode.CannotCreateCaseForBlockedCustomer:
                        return AppResources.alert_create_call_customer_blocked;
                    
                    case SisErrorCode.EquipmentDoesNotExist:
                        return AppResources.alert_create_call_equipment_not_found;
                }
            }
            
            return AppResources.alert_valdano_call_created_failed;
        }
        
        private static string GetServiceHoursMessage(ServiceHoursDto serviceHours, string phoneNumber)
        {
            // Each range is "start - end", with both UTC times converted by DateTimeHelper into
            // local time strings.
            var monFriHours = DateTimeHelper.ToLocalTimeString(serviceHours.MonFriStartUtc) + " - "
                              + DateTimeHelper.ToLocalTimeString(serviceHours.MonFriEndUtc);

            var satHours = DateTimeHelper.ToLocalTimeString(serviceHours.SatStartUtc) + " - "
                           + DateTimeHelper.ToLocalTimeString(serviceHours.SatEndUtc);

            // The weekday range is format argument 0 and the Saturday range is argument 1 of the
            // resource string.
            var message = string.Format(AppResources.alert_create_call_outside_service_hours, monFriHours, satHours);

            if (!string.IsNullOrEmpty(phoneNumber))
            {
                // The hotline sentence follows a blank line and is added only when a number
                // exists.
                message += Environment.NewLine + Environment.NewLine
                    + string.Format(AppResources.alert_create_call_outside_service_hours_call_hotline, phoneNumber);
            }

            return message;
        }
        
        private static string GetErrorMessage(ApiException ex)
        {
            switch (ex.Type)
            {
                // Undefined shares its message with ConnectionRefused, but GetErrorTitle gives it
                // the generic error title instead.
                case ApiExceptionType.Undefined:
                    return AppResources.alert_call_create_server_error;
                
                case ApiExceptionType.JsonSerializationFailed:
                    return AppResources.alert_call_internal_error;
                
                case ApiExceptionType.JsonDeserializationFailed:
                    return AppResources.alert_call_internal_error;

                case ApiExceptionType.StatusCodeWasNotSuccess:
                    return GetErrorMessageByStatusCode(ex);

                // Connection errors and timeouts both produce the no-internet text.
                case ApiExceptionType.ConnectionError:
                case ApiExceptionType.ConnectionTimeout:
                    return AppResources.alert_call_create_no_internet;

                case ApiExceptionType.ConnectionRefused:
                    return AppResources.alert_call_create_server_error;
                
                // Any type not listed above gets the internal-error text.
                default:
                    return AppResources.alert_call_internal_error;
            }
        }
        
        private static string GetErrorMessageByStatusCode(ApiException ex)
        {
            // Only a 404 counts as a server error here; any other status, such as 500, or no
            // status at all, gets the internal-error text.
            if (ex.StatusCode != null && ex.StatusCode == HttpStatusCode.NotFound)
                return AppResources.alert_call_create_server_error;
            
            return AppResources.alert_call_internal_error;
        }
        
        private static string GetErrorTitle(ApiException ex)
        {
            // Case for case this mirrors GetErrorMessage, so a title always matches its message,
            // except that Undefined uses the generic error title.
            switch (ex.Type)
            {
                case ApiExceptionType.Undefined:
                    return AppResources.alert_error_title;
                
                case ApiExceptionType.JsonSerializationFailed:
                    return AppResources.alert_call_internal_error_title;
                
                case ApiExceptionType.JsonDeserializationFailed:
                    return AppResources.alert_call_internal_error_title;
                
                case ApiExceptionType.StatusCodeWasNotSuccess:
                    return GetErrorTitleByStatusCode(ex);

                case ApiExceptionType.ConnectionError:
                case ApiExceptionType.ConnectionTimeout:
                    return AppResources.alert_call_create_no_internet_title;

                case ApiExceptionType.ConnectionRefused:
                    return AppResources.alert_call_create_server_error_title;
                
                default:
                    return AppResources.alert_call_internal_error_title;
            }
        }
        
        private static string GetErrorTitleByStatusCode(ApiException ex)
        {
            // Applies the same 404 test as GetErrorMessageByStatusCode, so the title and message
            // agree for every status code.
            if (ex.StatusCode != null && ex.StatusCode == HttpStatusCode.NotFound)
                return AppResources.alert_call_create_server_error_title;
            
            return AppResources.alert_call_internal_error_title;
        }
    }
}
