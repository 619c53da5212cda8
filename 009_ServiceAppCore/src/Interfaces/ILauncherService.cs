using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ServiceApp.Core.Interfaces
{
    public interface ILauncherService
    {
        /// <summary>
        /// Attempts to open an app on the system for the specified uri
        /// Throws an exception if its unable to open or update the app
        /// </summary>
        Task OpenApp(Uri uri);
        
        /// <summary>
        /// Attempts to open an app on the system for the specified uri with the given mode
        /// </summary>
        Task OpenUri(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred);

        /// <summary>
        /// Determines whether an app is available on the device for the specified uri
        /// </summary>
        Task<bool> CanOpenUri(Uri uri);

        /// <summary>
        /// Opens the uri in an internal browser session with MyVALDANO cookies,
        /// to open something like a HDS link in the already logged in session
        /// </summary>
        Task OpenUriAuthenticated(Uri uri);

        /// <summary>
        /// Prompts the user with an alert to open the given url in an external browser
        /// </summary>
        Task ShowAlertForUri(Uri uri);

        /// <summary>
        /// Opens the native phone app with the given phone number filled in
        /// </summary>
        Task CallPhoneNumber(string phoneNumber);
         
        /// <summary>
        /// Opens the mail app with the given recipient and subject prefilled
        /// </summary>
        Task SendEmail(string subject, string body, string recipient = null);
    }
}
