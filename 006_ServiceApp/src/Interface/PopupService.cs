/*
 * Shows and dismisses popups through Rg.Plugins.Popup. Most methods build a popup page with a
 * fixed icon file, a title, a message and optional callbacks, then push it with App.Navigation's
 * PushPopupAsync extension. The loader instead uses PopupNavigation.Instance and is tracked by
 * IsLoaderVisible: ShowLoader sets the flag, and HideLoader and RemoveAllOpenPopUps clear it. The
 * ConfirmationPopup methods differ in icon, cancel-button text, colour and message alignment. The
 * version-list alerts use UpdateConfirmationPopup instead.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.View.Popup;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using ServiceApp.Core.Model;
using ServiceApp.Core.ViewModel;
using ServiceApp.Core.Resources.Strings;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ServiceApp.Interface
{
    public class PopupService : IPopupService
    {
        /// <summary>
        /// _lock is static, so every PopupService instance shares one lock, while each instance has
        /// its own flag.
        /// </summary>
        private static object _lock = new object();
        bool _isLoaderVisible;
        /// <summary>
        /// Each read and each write takes the lock separately.
        /// </summary>
        bool IsLoaderVisible
        {
            get
            {
                lock (_lock)
                {
                    return _isLoaderVisible;
                }
            }
            set
            {
                lock (_lock)
                {
                    _isLoaderVisible = value;
                }
            }
        }

        /// <summary>
        /// Pops whatever popup is on top when the flag is set, and clears the flag. A later
        /// call therefore does nothing.
        /// </summary>
        public Task HideLoader()
        {
            if (IsLoaderVisible)
            {
                IsLoaderVisible = false;
                return PopupNavigation.Instance.PopAsync(true);
            }
            return Task.CompletedTask;
        }

        public Task ShowConfirmationAlert(string title, string message, System.Action OkCallback = null, System.Action CancelCallback = null, bool isMessageTextCenterAlign = true)
        {
            // Passes the clear-error icon and Color.Red. ShowConfirmationAlertWithWarning builds
            // the same popup with the warning icon and Color.Black.
            var page = new ConfirmationPopup("clearError_icon.png", title, message, LocalizationResource.OkButtonText, LocalizationResource.CancelButtonText, OkCallback, CancelCallback,Color.Red,isMessageTextCenterAlign);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowConfirmationAlertWithWarning(string title, string message, System.Action OkCallback = null, System.Action CancelCallback = null, bool isMessageTextCenterAlign = true)
        {
            var page = new ConfirmationPopup("warning.png", title, message, LocalizationResource.OkButtonText, LocalizationResource.CancelButtonText, OkCallback, CancelCallback,Color.Black,isMessageTextCenterAlign);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowError(string title, string message, System.Action Callback = null)
        {
            var page = new InformationPopup("clearError_icon.png", title, message, Callback);
            // Only an exception thrown while PushPopupAsync is being called reaches the catch. A
            // fault inside the returned task goes to the caller without being logged here.
            try
            {
                return App.Navigation.PushPopupAsync(page, true);
            }
            catch (System.Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("PopupServices::ShowError(), exception ", ex);
                // Rethrows after logging, so the caller still sees the exception.
                throw;
            }
        }

        /// <summary>
        /// The flag is set before the push starts, so HideLoader sees it as soon as ShowLoader has
        /// been called. loaderColor is handed to LoaderPopupPageModel.
        /// </summary>
        public Task ShowLoader(string loaderColor = "#deb11a")
        {
            IsLoaderVisible = true;
            var page = new LoaderPopupPage(new LoaderPopupPageModel(loaderColor));
            return PopupNavigation.Instance.PushAsync(page, true);
        }

        public Task ShowSuccess(string title, string message, System.Action Callback = null)
        {
            var page = new InformationPopup("popup_success_icon.png", title, message, Callback);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowWarning(string title, string message, System.Action Callback = null, bool isMessageTextCenterAlign = true)
        {
            var page = new InformationPopup("warning.png", title, message, Callback, isMessageTextCenterAlign);
            return App.Navigation.PushPopupAsync(page, true);
        }

        /// <summary>
        /// Without a version list this overload uses a plain ConfirmationPopup with OK and Cancel.
        /// The overload taking versionDetailList uses UpdateConfirmationPopup instead.
        /// </summary>
        public Task ShowConfirmationUpdateAlert(string title, string message, System.Action OkCallback = null, System.Action CancelCallback = null)
        {
            var page = new ConfirmationPopup("update_setting_popup.png", title, message, LocalizationResource.OkButtonText, LocalizationResource.CancelButtonText, OkCallback, CancelCallback, Color.Black);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowConfirmationFlashAlert(string title, string message, List<string> versionDetailList, System.Action OkCallback = null, System.Action CancelCallback = null)
        {
            // Same popup type as the list-taking ShowConfirmationUpdateAlert, differing only in
            // icon.
            var page = new UpdateConfirmationPopup("flashing_popup.png", title, message, versionDetailList,  OkCallback, CancelCallback);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowConfirmationUpdateAlert(string title, string message, List<string> versionDetailList, System.Action OkCallback = null, System.Action CancelCallback = null)
        {
            var page = new UpdateConfirmationPopup("update_setting_popup.png", title, message, versionDetailList, OkCallback, CancelCallback);
            return App.Navigation.PushPopupAsync(page, true);
        }

        /// <summary>
        /// Clears the flag first, so a later HideLoader does not pop anything. PopAllAsync runs
        /// only when the popup stack exists and holds at least one page.
        /// </summary>
        public async Task RemoveAllOpenPopUps()
        {
            IsLoaderVisible = false;
            if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAllAsync(true);
            }
        }

        /// <summary>
        /// Pops the top popup only when App.Navigation holds at least one page.
        /// </summary>
        public async Task ClosePopup()
        {
            if (App.Navigation.NavigationStack.Count > 0)
            {
                await App.Navigation.PopPopupAsync(true);
            }
        }

        public Task ShowDownloadDetails(string message, System.Action OkCallback = null, System.Action CancelCallback = null, FullRegionDownloadViewModel down = null)
        {
            var page = new FullDownloadPopup("full_download_icon.png", message, OkCallback, CancelCallback, down);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowServiceModuleUpdateAlert(string title, string message, System.Action OkCallback = null, System.Action CancelCallback = null)
        {
            // The cancel button reads Later. false fills the slot where the other confirmations
            // pass isMessageTextCenterAlign.
            var page = new ConfirmationPopup("full_download_icon.png", title, message, LocalizationResource.OkButtonText, LocalizationResource.LaterButtonText, OkCallback, CancelCallback, Color.Black, false);
            return App.Navigation.PushPopupAsync(page, true);
        }


        public Task ShowRegionPopup(string title, System.Action OkCallback = null)
        {
            var page = new RegionPopup("regionpopup.png", title, OkCallback);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowRegionConfirmationAlert(string title, string message, System.Action OkCallback = null, System.Action CancelCallback = null)
        {
            // Same as ShowServiceModuleUpdateAlert but omits that argument, so ConfirmationPopup's
            // own default alignment applies.
            var page = new ConfirmationPopup("full_download_icon.png", title, message, LocalizationResource.OkButtonText, LocalizationResource.LaterButtonText, OkCallback, CancelCallback, Color.Black);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowRegionConfirmationPopup(string title, string message, System.Action OkCallback = null, System.Action CancelCallback = null)
        {
            throw new System.NotImplementedException();
        }

        public Task ShowSingleDownloadPopup(System.Action RetryCallback = null, System.Action CancellCallback = null)
        {
            var page = new SingleDownloadPopup("full_download_icon.png", RetryCallback, CancellCallback);
            return App.Navigation.PushPopupAsync(page, true);
        }

        public Task ShowApplianceDataUpdateResultPopup(MultipleResultPopupViewModel popupViewModel)
        {
            var page = new MultipleResultPopup(popupViewModel);
            return App.Navigation.PushPopupAsync(page, true);
        }
    }
}
