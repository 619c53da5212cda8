/*
 * Code-behind for a Xamarin.Forms call-details page that MvvmCross presents wrapped in a
 * navigation page. The constructor resolves a carousel service and a view model from the
 * container, builds the XAML, hides the navigation bar and, on UWP only, adds two layout rows.
 * While the page is visible it listens to the carousel status event. When the binding context
 * changes, four list views are rebound to the view model's collections. On appearing, client
 * settings turn controls on or off, barcode scanning is started or stopped from the call status,
 * and the circular display is started.
 */
using System.Collections.Generic;

using ServiceApp.Core.Helpers;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Managers;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels;
using ServiceApp.Utility.Extensions;
using ServiceApp.Utility.Helpers;

using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    /// <summary>
    /// interaction logic for Call Details Page
    /// </summary>
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallDetailsPage
    {
        public CallDetailsPage()
        {
            // Both are resolved before InitializeComponent. The ViewModel set here is separate
            // from _callDetailsViewModel, which is read from BindingContext instead.
            CarouselService = Mvx.Resolve<CarouselService>();
            ViewModel = Mvx.Resolve<CallDetailsViewModel>();

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // This follows InitializeComponent because AssociatedCircular is a XAML-named element
            // and is only created there.
            AssociatedCircular.IsShowDialogConcurrently = false;

            if (Device.RuntimePlatform == Device.UWP)
            {
                // AddRange appends the two 16-unit rows after the rows declared in XAML. Other
                // platforms keep the XAML layout unchanged.
                DetailsContainer.RowDefinitions.AddRange(
                    new RowDefinition
                    {
                        Height = 16
                    },
                    new RowDefinition
                    {
                        Height = 16
                    });
            }
        }

        #region --Overrides--

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This is paired with the removal in OnDisappearing, so repeated appear/disappear
            // cycles leave at most one subscription.
            CarouselService.OnCarouselStatusUpdated += OnCarouselStatusUpdated;

            // Setup runs only when this flag is set. The display task is started without being
            // awaited, so OnAppearing returns at once.
            if (_wasViewModelAppearing)
            {
                ConfigureState();
                CheckScanningStatus();
                _ = AssociatedCircular.StartDisplayAsync();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CarouselService.OnCarouselStatusUpdated -= OnCarouselStatusUpdated;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The as-cast gives null for any other context type. The null-conditional reads below
            // then assign null sources and empty the lists.
            _callDetailsViewModel = BindingContext as CallDetailsViewModel;

            //https://devblogs.microsoft.com/xamarin/xamarin-forms-carouselview-no-longer-experimental/
            //bind the correct call here!
            PartMaterialListView.ItemsSource = null;
            // Setting ItemsSource to null before each assignment forces the list to rebind, even
            // when the view model returns the same collection instance.
            PartMaterialListView.ItemsSource = _callDetailsViewModel?.PartMaterialList;

            AssetMaterialListView.ItemsSource = null;
            AssetMaterialListView.ItemsSource = _callDetailsViewModel?.AssetMaterialList;

            TimeSheetListView.ItemsSource = null;
            TimeSheetListView.ItemsSource = _callDetailsViewModel?.MergedTimeSheetEntries;

            ActionLogHistoryListView.ItemsSource = null;
            ActionLogHistoryListView.ItemsSource =
                _callDetailsViewModel?.MergedActionLogHistoryEntries;
        }

        #endregion

        #region --Private--

#pragma warning disable CS4014 // this method should not have awaits...
        private void CheckScanningStatus()
        {
            // Scanning is enabled and started only when all three hold: the status equals
            // IsArrived and both scanning flags are true. In every other case it is disabled and
            // stopped.
            if (_callDetailsViewModel.Call.CallStatus.Status ==
                (int)CallStatusCollection.IsArrived &&
                _callDetailsViewModel.IsBarcodeScanningEnabled &&
                _callDetailsViewModel.BarcodeEnabled)
            {
                _callDetailsViewModel.DelegateScanning.EnableScanning();
                _callDetailsViewModel.DelegateScanning.StartScanning();
            }
            else
            {
                _callDetailsViewModel.DelegateScanning.DisableScanning();
                _callDetailsViewModel.DelegateScanning.StopScanning();
            }
        }
#pragma warning restore CS4014

        private void ConfigureState()
        {
            // With no call, nothing changes, and controls keep their XAML states.
            if (_callDetailsViewModel?.Call != null)
            {
                var client = _callDetailsViewModel.Call.ServiceContractHeader.Client;

                EquipmentButton.IsEnabled = client.ClientSetting.EnableCreateEquipment;
                ReportIncidentButton.IsEnabled = client.ClientSetting.EnableCreateIncident;

                // The chained assignment gives each list and its label the same setting. For
                // example, EnablePartMaterial false disables both.
                PartMaterialListView.IsEnabled =
                PartMaterialListViewLabel.IsEnabled = client.ClientSetting.EnablePartMaterial;

                AssetMaterialListView.IsEnabled =
                AssetMaterialListViewLabel.IsEnabled = client.ClientSetting.EnableAssetMaterial;

                TimeSheetListView.IsEnabled =
                TimeSheetListViewLabel.IsEnabled = client.ClientSetting.EnableTimeSheetLabour;

                ActionLogHistoryListView.IsEnabled =
                ActionLogHistoryListViewLabel.IsEnabled =
                client.ClientSetting.EnableActionLogHistory;

                WorkOrderSignatureButton.IsEnabled = client.ClientSetting.EnableChargeSignature;
                PrintWorkOrderButton.IsEnabled = client.ClientSetting.EnablePrintWorkOrder;

                // Both buttons share the single EnableAasStatusUpdate setting.
                StartDriveButton.IsEnabled = TransmitStatusButton.IsEnabled = client.ClientSetting.EnableAasStatusUpdate;
            }
        }

        #endregion

        #region --Event Handlers--

        private void OnCarouselStatusUpdated(object sender, CarouselEventArgs e)
        {
            // The refresh is not awaited, so the store number text can change before the refresh
            // finishes.
            _ = RefreshCallDisplayAsync(e);
            EquipmentStoreNumber.Text = e.UpdatedStoreNumber;
        }

        #endregion
    }
}
