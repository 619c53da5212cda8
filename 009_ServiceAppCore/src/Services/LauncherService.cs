/*
 * Opens apps, web pages, the phone dialer and e-mail through Xamarin.Essentials. When a URI cannot
 * be opened, it shows an alert that offers to copy the address. Failures are caught here and
 * turned into dialogs rather than passed to the caller.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ServiceApp.Core.Services
{
    public class LauncherService : ILauncherService
    {
        private readonly IUserDialogs userDialogs;

        public LauncherService(IUserDialogs userDialogs)
        {
            this.userDialogs = userDialogs;
        }

        /// <summary>
        /// A false result and a thrown exception both lead to the same copy-URL alert.
        /// </summary>
        public async Task OpenApp(Uri uri)
        {
            try
            {
                bool success = await Launcher.TryOpenAsync(uri);

                if (!success)
                {
                    await ShowAlertForUri(uri);
                }
            }
            catch (Exception)
            {
                await ShowAlertForUri(uri);
            }
        }

        public async Task OpenUri(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            // Checks that some handler can take the URI before the browser is started, so an
            // unsupported scheme gets the alert without an attempt to open it.
            bool canOpen = await Launcher.CanOpenAsync(uri);

            if (!canOpen)
            {
                await ShowAlertForUri(uri);
                return;
            }

            try
            {
                await Browser.OpenAsync(uri, launchMode);
            }
            catch (Exception)
            {
                await ShowAlertForUri(uri);
            }
        }

        public Task<bool> CanOpenUri(Uri uri)
        {
            return Launcher.CanOpenAsync(uri);
        }

        public Task OpenUriAuthenticated(Uri uri)
        {
            // On iOS the page opens in the external browser, while other platforms keep the
            // system-preferred mode.
            BrowserLaunchMode launchMode = Device.RuntimePlatform == Device.iOS ? BrowserLaunchMode.External : BrowserLaunchMode.SystemPreferred;
            return OpenUri(uri, launchMode);
        }

        public async Task CallPhoneNumber(string phoneNumber)
        {
            try
            {
                PhoneDialer.Open(phoneNumber);
            }
            catch (Exception)
            {
                // The dialer has no fallback here, so any exception from it only shows a generic
                // alert.
                await userDialogs.AlertAsync(AppResources.alert_intent_not_found, AppResources.alert_error_title, AppResources.alert_option_ok);
            }
        }

        public async Task SendEmail(string subject, string body, string recipient = null)
        {
            try
            {
                // A null or empty recipient builds a message with no recipient.
                var message = string.IsNullOrEmpty(recipient) ?
                    new EmailMessage(subject, body) :
                    new EmailMessage(subject, body, recipient);

                await Email.ComposeAsync(message);
            }
            catch (Exception)
            {
                await userDialogs.AlertAsync(AppResources.alert_intent_not_found, AppResources.alert_error_title, AppResources.alert_option_ok);
            }
        }

        /// <summary>
        /// Requires an absolute URI, since AbsoluteUri throws InvalidOperationException for a
        /// relative one.
        /// </summary>
        public async Task ShowAlertForUri(Uri uri)
        {
            string message = string.Format(CultureInfo.InvariantCulture, AppResources.alert_open_uri_failed, uri.AbsoluteUri);

            bool closed = await userDialogs.ConfirmAsync(message, AppResources.alert_error_title, AppResources.alert_option_close, AppResources.alert_option_copy_url);

            // ConfirmAsync returns true for the Close option, which is passed as the OK text; the
            // copy option is the cancel button.
            if (closed)
            {
                return;
            }

            await Clipboard.SetTextAsync(uri.AbsoluteUri);
            userDialogs.Toast(AppResources.toast_url_was_copied);
        }
    }
}
