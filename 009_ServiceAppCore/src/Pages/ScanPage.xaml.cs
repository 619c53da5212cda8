/*
 * Shows a modal QR scanner whose camera runs only while the page is visible, and passes each
 * decoded result to the view model's scan command. An overlay button toggles the torch: on iOS
 * through the Essentials Flashlight API with state kept in a field, elsewhere through the scanner
 * view.
 */
using ServiceApp.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Pages.CustomComponents;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace ServiceApp.Core.Pages {
    [MvxModalPresentation]
    public partial class ScanPage : MvxContentPage<ScanViewModel> {
        /// <summary>
        /// Used only on the iOS path and flipped only after a torch call succeeds.
        /// </summary>
        bool isTorchOn;

        public ScanPage()
        {
            InitializeComponent();
            InitializeScannerView();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ScannerView.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            // Scanning stops before base teardown, so the camera is idle once the page is hidden.
            ScannerView.IsScanning = false;
            base.OnDisappearing();
        }

        private void InitializeScannerView() {
            // Limiting formats to QR means other barcodes never raise a result.
            ScannerView.Options = new MobileBarcodeScanningOptions { PossibleFormats = new[] { ZXing.BarcodeFormat.QR_CODE } };
            ScannerView.OnScanResult += ScannerViewOnOnScanResult;
            ScannerOverlay.FlashButtonClicked += ScannerOverlayOnFlashButtonClicked;
        }

        private async void ScannerViewOnOnScanResult(ZXing.Result result)
        {
            // Results the command rejects are dropped silently.
            if (ViewModel.ScanResultCommand.CanExecute(result)) {
                await ViewModel.ScanResultCommand.ExecuteAsync(result);
            }
        }

        private async void ScannerOverlayOnFlashButtonClicked(Button sender, EventArgs eventArgs) {
            if(Device.RuntimePlatform == Device.iOS) {
                await ToggleTorchOniOS();
            }
            else {
                ScannerView.ToggleTorch();
            }
        }

        private async Task ToggleTorchOniOS() {
            try {
                if(isTorchOn) {
                    await Flashlight.TurnOffAsync();
                }
                else {
                    await Flashlight.TurnOnAsync();
                }
                // An exception skips this flip, and the empty catch swallows it, so a failed call
                // leaves the flag unchanged and shows no error.
                isTorchOn = !isTorchOn;
            }
            catch(Exception) {
            }
        }
    }
}
