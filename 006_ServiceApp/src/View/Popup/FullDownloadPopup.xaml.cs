/*
 * Shows a full-region download popup bound to a caller-supplied view model. It turns off that view
 * model's description-region controls, sets localized button text, and sends the Retry, Cancel and
 * OK buttons to the stored callbacks and the view model. Retry and OK go through EventDebouncer
 * under separate keys; Cancel does not.
 */
using Rg.Plugins.Popup.Services;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullDownloadPopup : PopupBase
    {
        private Action _RetryFunction;
        private Action _OkFunction;

        /// <summary>
        /// The constructor replaces this instance with the one passed in.
        /// </summary>
        FullRegionDownloadViewModel _viewModel = new FullRegionDownloadViewModel();

        public FullDownloadPopup(String imageName, string description, Action OkCallback = null, Action RetryCallback = null, FullRegionDownloadViewModel down = null)
        {
            InitializeComponent();
            // The passed view model is both the binding context and the target of the button
            // handlers.
            this.BindingContext = down;
            this._viewModel = down;
            this.PopupImage.Source = imageName;
            down.IsDescriptionRegionEnabled = false;
            down.IsDescriptionRegionButtonEnabled = false;
            _OkFunction = OkCallback;
            this._RetryFunction = RetryCallback;
            btnRetry.Text = LocalizationResource.RetryButtonText;
            btnOk.Text = LocalizationResource.OkButtonText;
            btnCancel.Text = LocalizationResource.CancelButtonText;

        }


        void PopupRetry(object sender, System.EventArgs e)
        {
            if (!EventDebouncer.ShouldBounce("FullDownloadRetry"))
                return;

            // The caller's retry callback runs before the view model's retry command.
            _RetryFunction?.Invoke();
            _viewModel.PopupRetryClick.Execute(null);
        }
        void PopupCancel(object sender, System.EventArgs e)
        {
            // Cancel neither closes the popup nor invokes a callback here.
            _viewModel.CancelDownload();
        }
        void PopupOk(object sender, System.EventArgs e)
        {
            if (!EventDebouncer.ShouldBounce("FullDownloadOk"))
                return;

            // The popup closes first, then the OK callback runs, then navigation returns to the
            // home page.
            AppFactory.Resolve<IPopupService>().ClosePopup();
            _OkFunction?.Invoke();
            AppFactory.Resolve<INavigationService>().SetToHomePage();
        }
    }
}
