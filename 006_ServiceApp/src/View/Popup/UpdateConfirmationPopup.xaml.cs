/*
 * Shows an update confirmation popup with an image, title, description and optional version
 * details, and runs a caller-supplied action on OK or Cancel. The constructor fills the labels and
 * picks one of two description labels; each button handler closes the current popup through the
 * resolved IPopupService, then invokes its stored callback.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateConfirmationPopup : PopupBase
    {
        private Action _OkFunction;
        private Action _CancelFunction;

        /// <summary>
        /// versionDetailList is read by position (old version, new version, release date); missing
        /// entries show "NA".
        /// </summary>
        public UpdateConfirmationPopup(string imageName, string title, string description, List<string> versionDetailList, Action OkCallback, Action CancelCallback)
        {
            InitializeComponent();
            PopupImage.Source = imageName;
            PopupTitle.Text = title;
            _OkFunction = OkCallback;
            _CancelFunction = CancelCallback;

            btnOk.Text = Core.Resources.Strings.LocalizationResource.OkButtonText;
            btnCancel.Text = Core.Resources.Strings.LocalizationResource.CancelButtonText;

            if (versionDetailList != null)
            {
                VersionInfoLayout.IsVisible = true;
                lblOldVersion.Text = Core.Resources.Strings.LocalizationResource.OldVersionLabelText;
                lblOldVersionValue.Text = versionDetailList.Count >= 1 ? versionDetailList[0] : "NA";
                lblNewVersion.Text = Core.Resources.Strings.LocalizationResource.NewVersionLabelText;
                lblNewVersionValue.Text = versionDetailList.Count >= 2 ? versionDetailList[1] : "NA";
                lblLastUpdatedDate.Text = Core.Resources.Strings.LocalizationResource.ReleaseDateLabelText;
                lblLastUpdatedDateValue.Text = versionDetailList.Count >= 3 ? versionDetailList[2] : "NA";
            }

            // For example, an empty list gives "NA" for both values and takes this branch, while
            // ["1.0"] compares "1.0" with "NA" and goes to the else branch.
            if(lblOldVersionValue.Text?.Trim() == lblNewVersionValue.Text?.Trim())
            {
                PopupDetails.IsVisible = false;
                PopupDetailsSame.Text = description;
            }
            else
            {
                PopupDetails.Text = description;
                PopupDetailsSame.IsVisible = false;
            }
        }

        void popupOk(object sender, EventArgs e)
        {
            // The handler continues only when EventDebouncer.ShouldBounce returns true for this
            // key.
            if (!EventDebouncer.ShouldBounce("UpdateConfirmationOk")) return;
            AppFactory.Resolve<IPopupService>().ClosePopup();
            // A null callback is skipped, so callers may pass null.
            _OkFunction?.Invoke();
        }

        void popupCancel(object sender, EventArgs e)
        {
            if (!EventDebouncer.ShouldBounce("UpdateConfirmationCancel")) return;
            AppFactory.Resolve<IPopupService>().ClosePopup();
            _CancelFunction?.Invoke();
        }
    }
}
