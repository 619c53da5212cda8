/*
 * Shows a popup with a title, two image-and-label pairs and an OK button, all filled once from a
 * view model when it is built. Tapping OK asks the popup service to close the popup and then runs
 * the view model's callback.
 */
using System;
using Rg.Plugins.Popup.Animations;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultipleResultPopup : PopupBase
    {
        #region Private Variable

        /// <summary>
        /// Kept from the constructor so the tap handler can run the view model's callback later.
        /// </summary>
        private Action _OkFunction = null;

        #endregion

        #region Constructor

        public MultipleResultPopup(MultipleResultPopupViewModel popupViewModel)
        {
            InitializeComponent();

            this.PopupTitle.Text = popupViewModel.Title;

            this.ACUUpdateImage.Source = popupViewModel.FirstImageName;
            this.HMIUpdateImage.Source = popupViewModel.SecondImageName;

            this.ACUUpdateKey.Text = popupViewModel.FirstLabelNameText;
            this.ACUUpdateValue.Text = popupViewModel.FirstLabelTextValue;

            this.HMIUpdateKey.Text = popupViewModel.SecondLabelNameText;
            this.HMIUpdateValue.Text = popupViewModel.SecondLabelTextValue;

            _OkFunction = popupViewModel.OkCallBack;

            this.btnOk.Text = LocalizationResource.OkButtonText;

        }

        #endregion

        #region Button Events

        private void popupOk(object sender, EventArgs e)
        {
            // The tap goes on only when the debouncer returns true for this key; otherwise nothing
            // closes and no callback runs.
            if (!EventDebouncer.ShouldBounce("MultiResultOk"))
            {
                return;
            }

            AppFactory.Resolve<IPopupService>().ClosePopup();
            // A null callback means the tap only closes the popup.
            _OkFunction?.Invoke();
        }
        #endregion
    }
}
