/*
 * Shows a two-button confirmation popup whose image, title, message, button labels and title color
 * come from the constructor, and stores an action for each button. Each button handler checks a
 * named debounce gate, asks the popup service to close a popup, then runs its stored action.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPopup : PopupBase

    {
        private Action _OkFunction;
        private Action _CancelFunction;

        /// <summary>
        /// Either callback may be null; the matching button then only closes the popup.
        /// </summary>
        public ConfirmationPopup(string imageName, string title, string description, string okButtonText, string cancelButtonText, Action OkCallback, Action CancelCallback, Xamarin.Forms.Color titleColor, bool isMessageTextCenterAlign = true)
        {
            InitializeComponent();
            PopupImage.Source = imageName;
            PopupTitle.Text = title;
            PopupDetails.Text = description;


            // The message keeps the alignment set in the markup unless the caller passes false,
            // which left-aligns it.
            if (!isMessageTextCenterAlign)
            {
                PopupDetails.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;
            }

            _OkFunction = OkCallback;
            _CancelFunction = CancelCallback;

            btnOk.Text = okButtonText;
            btnCancel.Text = cancelButtonText;

            PopupTitle.TextColor = titleColor;
        }

        private void popupOk(object sender, EventArgs e)
        {
            // The handler goes on only when the debouncer returns true for this key.
            if (!EventDebouncer.ShouldBounce("ConfirmationOk"))
            {
                return;
            }

            // The popup is closed before the callback runs, so a callback that opens another popup
            // does so after this one is closed.
            AppFactory.Resolve<IPopupService>().ClosePopup();
            _OkFunction?.Invoke();
        }

        private void popupCancel(object sender, EventArgs e)
        {
            // The cancel button uses its own debounce key, separate from the OK button's.
            if (!EventDebouncer.ShouldBounce("ConfirmationCancel"))
            {
                return;
            }

            AppFactory.Resolve<IPopupService>().ClosePopup();
            _CancelFunction?.Invoke();
        }
    }
}
