/*
 * Shows a popup with a given image and a localized Retry and OK button, and immediately runs a
 * download for the barcode held in AppState through a fresh SingleModelDownloadViewModel bound as
 * its context. Retry reruns that same download. OK closes the popup, invokes the optional cancel
 * callback, removes the blank page from the navigation stack and returns to the home page, all on
 * the main thread.
 */
using System;
using Rg.Plugins.Popup.Pages;
using ServiceApp.Core.ViewModel;
using Xamarin.Forms.Xaml;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;

namespace ServiceApp.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleDownloadPopup : PopupBase
    {
        /// <summary>
        /// Set from the constructor's cancel argument and may be null, which is why OkClick invokes
        /// it with ?.
        /// </summary>
        private Action _CancelFunction;
        SingleModelDownloadViewModel _viewModel;
        public SingleDownloadPopup(string imageName,Action RetryCallback=null, Action CancellCallback=null)
        {
            InitializeComponent();

            _viewModel = new SingleModelDownloadViewModel();
            BindingContext = _viewModel;

            PopupImage.Source = imageName;
            btnRetry.Text =Core.Resources.Strings.LocalizationResource.RetryButtonText;
            btnOk.Text = Core.Resources.Strings.LocalizationResource.OkButtonText;
            _CancelFunction = CancellCallback;
           
            // The first download is started through the platform service's main-thread dispatch
            // rather than directly in the constructor.
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() => {
                Initialize();
            });
        }

        private void Initialize()
        {
            // AppState.Barcode is read again on each call, so a retry downloads whatever barcode
            // is current at that moment.
            _viewModel.ModelNumber = AppState.Barcode;
            _viewModel.DownloadClick.Execute(null);
        }

        private void RetryClick(object sender, EventArgs e)
        {
            // The handler continues only when ShouldBounce returns true for this key.
            if (!EventDebouncer.ShouldBounce("SingleDownloadOk"))
                return;

            Initialize();
        }

        private void OkClick(object sender, EventArgs e)
        {
            if (!EventDebouncer.ShouldBounce("SingleDownloadCancel"))
                return;

            // Steps run in this order: popup closed, callback invoked, blank page removed, then
            // home page set.
            AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(() => {
                AppFactory.Resolve<IPopupService>().ClosePopup();
                _CancelFunction?.Invoke();
                AppFactory.Resolve<INavigationService>().RemovePageFromStack(PageName.CommonBlankPage);
                AppFactory.Resolve<INavigationService>().SetToHomePage();
            });
        }
    }
}
