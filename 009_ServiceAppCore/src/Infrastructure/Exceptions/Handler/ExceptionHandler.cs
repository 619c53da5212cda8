/*
 * Runs or receives failing work and turns the exception into feedback for the user. HandleFunction
 * wraps a delegate and passes any exception to Handle. Handle clears the loading indicator, picks
 * a reaction by exception type and returns a bool that says whether the failure counted as
 * handled. Session and sign-in failures share one tail that can send the user to LoginViewModel;
 * API failures and unexpected errors return straight from the switch and never navigate.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using MvvmCross.Navigation;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels;

namespace ServiceApp.Core.Infrastructure.Exceptions.Handler
{
    /// <summary>
    /// Shows a failure to the user: an API error through the caller's handler or as an alert, a
    /// refused or lost session as an alert followed by the login page, anything else as a general
    /// error that is also reported.
    /// </summary>
    public class ExceptionHandler : IExceptionHandler
    {
        private readonly IUserDialogs userDialogs;
        private readonly IMvxNavigationService navigationService;
        private readonly ILogger<ExceptionHandler> logger;

        public ExceptionHandler(IUserDialogs userDialogs, IMvxNavigationService navigationService, ILogger<ExceptionHandler> logger)
        {
            this.userDialogs = userDialogs;
            this.navigationService = navigationService;
            this.logger = logger;
        }

        /// <summary>
        /// Returns true when function completes and false when it throws; the result of Handle is
        /// dropped, so even an API error the caller handled yields false. Login navigation stays
        /// on, because the optional flag keeps its default.
        /// </summary>
        public async Task<bool> HandleFunction(Func<Task> function, Func<ApiException, Task> handleException = null)
        {
            try
            {
                await function();
                return true;
            }
            catch (Exception e)
            {
                await Handle(e, handleException);
                return false;
            }
        }

        public async Task<bool> Handle(Exception exception, Func<ApiException, Task> handleException = null, bool navigateToLoginPage = true)
        {
            // Runs before any alert, so a loading overlay left over from the failed work does not
            // stay over the dialog.
            userDialogs.HideLoading();
            switch (exception)
            {
                case SessionInvalidException _:
                    await userDialogs.AlertAsync(AppResources.alert_session_timeout, AppResources.alert_error_title, AppResources.alert_option_ok);
                    break;
                case AuthenticationException authenticationException:
                    await userDialogs.AlertAsync(GetMessage(authenticationException.Type), AppResources.alert_exception_login_failed_title, AppResources.alert_option_ok);
                    break;
                // The guarded case comes first so that a supplied handler takes over the whole
                // reaction: nothing is logged or shown here in that case.
                case ApiException apiException when handleException != null:
                    await handleException(apiException);
                    return true;
                case ApiException apiException:
                    logger.LogWarning(apiException, "API request failed");
                    await userDialogs.AlertAsync(ApiException.GetMessage(apiException), AppResources.title_connection_error, AppResources.alert_option_ok);
                    return true;
                // Only this branch returns false and reports to App Center Crashes as well as to
                // the log, for example a NullReferenceException thrown by the wrapped work.
                default:
                    logger.LogError(exception, "Unexpected error");
                    Crashes.TrackError(exception);
                    await userDialogs.AlertAsync(AppResources.alert_call_internal_error, AppResources.alert_call_internal_error_title, AppResources.alert_option_ok);
                    return false;
            }

            // Reached only by the session and authentication cases; passing navigateToLoginPage as
            // false lets a caller show the alert but stay on the current page.
            if (navigateToLoginPage)
            {
                await navigationService.Navigate<LoginViewModel>();
            }
            return true;
        }

        /// <summary>
        /// Maps each known sign-in failure type to its alert text; any other value falls back to
        /// the generic login failure message.
        /// </summary>
        private static string GetMessage(AuthenticationExceptionType type)
        {
            switch (type)
            {
                case AuthenticationExceptionType.ClientVersionTooOld:
                    return AppResources.alert_client_update_required;
                case AuthenticationExceptionType.NotAvailableForCountry:
                    return AppResources.alert_country_not_unlocked_yet;
                case AuthenticationExceptionType.UserNotActivated:
                    return AppResources.alert_user_not_activated;
                case AuthenticationExceptionType.UserMailNotConfirmed:
                    return AppResources.alert_user_email_not_confirmed;
                case AuthenticationExceptionType.InvalidGrant:
                    return AppResources.alert_login_failed_try_again;
                default:
                    return AppResources.alert_login_failed;
            }
        }
    }
}
