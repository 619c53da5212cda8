/*
 * Declares the popup and loader surface: warning, error and success messages, several confirmation
 * variants, flash and update confirmations that carry version detail lists, download, region and
 * retry popups, and an appliance-data result popup. Callbacks are Action delegates that default to
 * null, so a caller may show a popup without handling its buttons. Whether and when a callback
 * runs is decided by the implementation.
 */
using System;
using System.Threading.Tasks;
using ServiceApp.Core.ViewModel;
namespace ServiceApp.Core.Interface
{
    public interface IPopupService
    {
        /// <summary>
        /// isMessageTextCenterAlign defaults to true here and in the confirmation alerts.
        /// </summary>
        Task ShowWarning(string title, string message, Action Callback = null,bool isMessageTextCenterAlign = true);

        Task ShowError(string title, string message, Action Callback = null);

        Task ShowSuccess(string title, string message, Action Callback = null);

        Task ShowConfirmationAlert(string title, string message, Action OkCallback = null, Action CancelCallback = null, bool isMessageTextCenterAlign = true);
        Task ShowConfirmationAlertWithWarning(string title, string message, Action OkCallback = null, Action CancelCallback = null, bool isMessageTextCenterAlign = true);
        Task ShowConfirmationFlashAlert(string title, string message, System.Collections.Generic.List<string> versionDetailList, Action OkCallback = null, Action CancelCallback = null);
        Task ShowConfirmationUpdateAlert(string title, string message, Action OkCallback = null, Action CancelCallback = null);
        /// <summary>
        /// Overload of the update alert above that adds a list of version detail strings.
        /// </summary>
        Task ShowConfirmationUpdateAlert(string title, string message,System.Collections.Generic.List<string> versionDetailList, Action OkCallback = null, Action CancelCallback = null);

        /// <summary>
        /// The default loader color is passed as a hex color string; HideLoader below is its
        /// counterpart.
        /// </summary>
        Task ShowLoader(string loaderColor = "#deb11a");
        Task HideLoader();
        Task ShowDownloadDetails(string message, Action OkCallback = null, Action CancelCallback = null, FullRegionDownloadViewModel down = null);
        Task ClosePopup();

        /// <summary>
        /// Differs from ClosePopup by name only in scope; ClosePopup takes no argument to choose a
        /// popup, and this one targets every open popup.
        /// </summary>
        Task RemoveAllOpenPopUps();
        Task ShowServiceModuleUpdateAlert(string title, string message, Action OkCallback = null, Action CancelCallback = null);

        Task ShowRegionPopup(string title,Action OkCallback = null);

        Task ShowRegionConfirmationAlert(string title, string message, Action OkCallback = null, Action CancelCallback = null);
        Task ShowRegionConfirmationPopup(string title, string message, Action OkCallback = null, Action CancelCallback = null);
        /// <summary>
        /// Takes a retry callback rather than an OK callback, alongside the cancel callback.
        /// </summary>
        Task ShowSingleDownloadPopup(Action RetryCallback=null, Action CancellCallback=null);
        Task ShowApplianceDataUpdateResultPopup(MultipleResultPopupViewModel popupViewModel);
    }
}
