/*
 * Runs the login screen. Login first checks privacy-policy consent, which is only required when
 * IsChina. It then logs out any previous session and starts an OAuth code flow in the system
 * browser through WebAuthenticator. A generated verifier and a persistent device id are used to
 * build the code request URL. The code the browser returns is exchanged, with the same verifier
 * and device id, for a token that is handed to the authentication service. The two OAuth fields
 * carry state between these steps and are cleared after a token exchange or an error; a successful
 * login navigates to RootViewModel.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Extensions.Logging;
using MvvmCross.Commands;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Attributes;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.CustomerInfo;
using ServiceApp.Core.ViewModels.Settings;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModels
{
    [ClearNavigationStack]
    public class LoginViewModel : CustomerInfoBaseViewModel, IMvxOverridePresentationAttribute
    {
        private readonly IAppEnvironment appEnvironment;
        private readonly IIdentityClient identityClient;
        private readonly IAuthenticationService authenticationService;
        private readonly IKeyVaultService keyVaultService;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// ProcessOAuthCode exchanges nothing unless both of these are non-empty.
        /// </summary>
        private string oAuthVerifier;
        private string oAuthReceivedCode;

        public string AppVersion => appEnvironment.AppVersionLabel;

        /// <summary>
        /// Each getter creates a new command instance on every access.
        /// </summary>
        public IMvxCommand ShowLegalNoticeCommand => new MvxCommand(ShowLegalNotice);
        public IMvxCommand ShowPrivacyPolicyCommand => new MvxCommand(ShowPrivacyPolicy);
        public IMvxCommand LoginCommand => new MvxCommand(Login);
        public IMvxCommand RegisterCommand => new MvxCommand(Register);

        public LoginViewModel(ILoggerFactory loggerFactory, IMvxNavigationService navigationService,
            IAppEnvironment appEnvironment, IAuthenticationService authenticationService,
            ICustomerInfoService customerInfoService, IExceptionHandler exceptionHandler,
            IUserDialogs userDialogs, IIdentityClient identityClient, ILauncherService launcherService,
            IKeyVaultService keyVaultService, ISettingsService settingsService)
            : base(loggerFactory, navigationService, customerInfoService, exceptionHandler, userDialogs,
                launcherService)
        {
            this.appEnvironment = appEnvironment;
            this.authenticationService = authenticationService;
            this.identityClient = identityClient;
            this.keyVaultService = keyVaultService;
            this.settingsService = settingsService;
        }

        /// <summary>
        /// CheckForCustomerInfo comes from the base class. The override is async void so it can
        /// await that call while keeping the framework's void signature.
        /// </summary>
        public override async void ViewAppeared()
        {
            await CheckForCustomerInfo().ConfigureAwait(false);
        }

        /// <summary>
        /// MvvmCross calls this for each request. Only a NavigationMode value of "Modal" gives a
        /// modal presentation, wrapped in a navigation page and kept out of history.
        /// </summary>
        public MvxBasePresentationAttribute PresentationAttribute(MvxViewModelRequest request)
        {
            if (request.PresentationValues == null)
            {
                return null;
            }

            // The key is checked first because the dictionary indexer throws for a missing key.
            var navigationModeExist = request.PresentationValues.ContainsKey("NavigationMode");

            if (navigationModeExist && request.PresentationValues["NavigationMode"] == "Modal")
            {
                return new MvxModalPresentationAttribute { WrapInNavigationPage = true, NoHistory = true };
            }

            //Otherwise, use the default, currently set by the presenter
            return null;
        }

        /// <summary>
        /// This is passed to the privacy policy page as a callback. The button's bool is stored as
        /// given, so choosing deny stores false.
        /// </summary>
        private void ShowTermsDialog()
        {
            UserDialogs.Confirm(new ConfirmConfig
            {
                OkText = AppResources.alert_option_accept,
                CancelText = AppResources.alert_option_deny,
                Title = AppResources.alert_privacy_policy_title,
                Message = AppResources.alert_privacy_policy_description,
                OnAction = SetPrivacyPolicyAccepted
            });
        }

        /// <summary>
        /// Outside China this is always true, so Login never asks for consent there.
        /// </summary>
        private bool IsPrivacyPolicyAccepted()
        {
            return !appEnvironment.IsChina || settingsService.Get<bool>("PrivacyPolicyAccepted");
        }

        private void SetPrivacyPolicyAccepted(bool accepted)
        {
            settingsService.Store("PrivacyPolicyAccepted", accepted);
        }

        /// <summary>
        /// On first use a random GUID is created and persisted in the key vault. Later calls get
        /// the same id, so the code request and the token request carry matching values.
        /// </summary>
        private async Task<string> GetDeviceId()
        {
            if (!await keyVaultService.HasValue("DeviceId").ConfigureAwait(false))
            {
                // The save returns once the value is written, so the read below returns it.
                keyVaultService.SaveValue("DeviceId", Guid.NewGuid().ToString());
            }

            return await keyVaultService.GetValue("DeviceId");
        }

        /// <summary>
        /// StartSingleSignOn is not awaited, so Login returns while the browser flow continues in
        /// the background.
        /// </summary>
        private void Login()
        {
            if (!IsPrivacyPolicyAccepted())
            {
                ShowPrivacyPolicy();
                return;
            }

            authenticationService.Logout();
            StartSingleSignOn().ConfigureAwait(false);
        }

        private async Task<bool> CheckIfBrowserIsAvailable()
        {
            // If no app can open the identity URL, an alert for that URL is shown and sign-on
            // stops before any verifier is created.
            var idmUrl = new Uri(appEnvironment.IdentityBaseUrl);
            if (await LauncherService.CanOpenUri(idmUrl))
            {
                return true;
            }

            await LauncherService.ShowAlertForUri(idmUrl);
            return false;
        }

        private async Task StartSingleSignOn()
        {
            if (!await CheckIfBrowserIsAvailable())
            {
                return;
            }

            // WebAuthenticator reports a user closing the browser as TaskCanceledException. That
            // case is only logged at debug level, while other errors go to the shared exception
            // handler. Both paths clear the OAuth codes.
            try
            {
                oAuthVerifier = identityClient.GenerateVerificationCode();
                await LaunchCodeRequestSession();
            }
            catch (TaskCanceledException e)
            {
                ResetOAuthCodes();
                // This is needed because the loading indicator may already be visible on Android
                // from before the browser opened.
                UserDialogs.HideLoading();
                Log.LogDebug(e, "Cancelled sign on flow");
            }
            catch (Exception e)
            {
                ResetOAuthCodes();
                await ExceptionHandler.Handle(e);
            }
        }

        private async Task LaunchCodeRequestSession()
        {
            // On Android the indicator is shown before the browser opens. On other platforms it is
            // shown only after the browser returns.
            if (Device.RuntimePlatform == Device.Android)
            {
                UserDialogs.ShowLoading(AppResources.alert_loading_title);
            }

            var deviceId = await GetDeviceId();
            var codeRequestUrl = identityClient.CodeRequestUrl(oAuthVerifier, deviceId);

            // The ephemeral session keeps the identity page from reusing browser cookies from an
            // earlier login. The browser returns to the app through the callback URL.
            var webAuthenticatorResult = await WebAuthenticator.AuthenticateAsync(
                new WebAuthenticatorOptions
                {
                    Url = codeRequestUrl,
                    CallbackUrl = new Uri("com.valdano.serviceapp://authorize"),
                    PrefersEphemeralWebBrowserSession = true
                });

            if (Device.RuntimePlatform != Device.Android) UserDialogs.ShowLoading(AppResources.alert_loading_title);

            // If the result is null, oAuthReceivedCode keeps its earlier value, which is null on
            // the first run and empty after a reset. ProcessOAuthCode then returns false.
            webAuthenticatorResult?.Properties.TryGetValue("code", out oAuthReceivedCode);

            var success = await ProcessOAuthCode().ConfigureAwait(false);
            UserDialogs.HideLoading();

            if (success)
            {
                var bundle = new CustomerInfoParameter(null);
                await NavigationService.Navigate<RootViewModel, CustomerInfoParameter>(bundle);
            }
        }

        /// <summary>
        /// Returns false without contacting the identity server when either value is missing.
        /// Otherwise the token request and authenticationService.Login run inside HandleFunction,
        /// and its bool is returned. The codes are cleared afterwards, so a verifier is never used
        /// for a second exchange.
        /// </summary>
        private async Task<bool> ProcessOAuthCode()
        {
            if (string.IsNullOrEmpty(oAuthReceivedCode) || string.IsNullOrEmpty(oAuthVerifier))
            {
                return false;
            }

            var deviceId = await GetDeviceId();
            var success = await ExceptionHandler.HandleFunction(async () =>
            {
                var token = await identityClient.TokenRequest(oAuthReceivedCode, oAuthVerifier, deviceId);
                await authenticationService.Login(token);
            });

            ResetOAuthCodes();
            return success;
        }

        private void Register()
        {
            // RegistrationUrl must be an absolute URI. If it is not, the bad value is formatted
            // into an alert and nothing is opened.
            var isUrlValid = Uri.TryCreate(appEnvironment.RegistrationUrl, UriKind.Absolute,
                out var registerUri);
            if (!isUrlValid)
            {
                UserDialogs.AlertAsync(string.Format(AppResources.alert_error_invalid_url,
                    appEnvironment.RegistrationUrl), AppResources.alert_error_title, AppResources.alert_option_ok);
                return;
            }

            LauncherService.OpenUri(registerUri);
        }

        /// <summary>
        /// In China the in-app policy page receives ShowTermsDialog so it can collect consent.
        /// Elsewhere the policy opens externally and no consent is stored, because
        /// IsPrivacyPolicyAccepted does not need one there.
        /// </summary>
        private void ShowPrivacyPolicy()
        {
            if (appEnvironment.IsChina)
            {
                NavigationService.Navigate<PrivacyPolicyViewModel, PrivacyPolicyParameter>(
                    new PrivacyPolicyParameter(ShowTermsDialog));
            }
            else
            {
                LauncherService.OpenUri(new Uri(AppSpecifics.url_mytrumpf_privacy_policy));
            }
        }

        private void ShowLegalNotice()
        {
            NavigationService.Navigate<LegalNoticeViewModel>();
        }

        /// <summary>
        /// Both fields are set to empty rather than null; ProcessOAuthCode treats either as
        /// missing.
        /// </summary>
        private void ResetOAuthCodes()
        {
            oAuthVerifier = string.Empty;
            oAuthReceivedCode = string.Empty;
        }
    }
}
