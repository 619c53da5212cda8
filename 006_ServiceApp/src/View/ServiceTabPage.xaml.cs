/*
 * Code-behind for a tab page listing models. On first appearance it runs a region check on the
 * main thread, and whenever the local database flag is set it adds appliances through the view
 * model. Selecting a ModelImport stores its identity in AppState, drops cached test steps and
 * diagnostics, then starts diagnostics.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceTabPage : ViewBase
    {
        /// <summary>
        /// Lets the region check run only on the first OnAppearing, because it is cleared right
        /// after.
        /// </summary>
        bool _first = true;
        public ServiceTabPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new ServiceViewModel();
        }
        public async void RegionCall()
        {
            await AppFactory.Resolve<IPlatformService>().InvokeOnMainThread(async () =>
            {
                await RegionHandler.CheckRegion();
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_first)
                RegionCall();
            _first = false;
            if (AppFactory.IsLocalDbUpdated)
            {
                (BindingContext as ServiceViewModel)?.AddAppliance();
                // Clearing the flag stops AddAppliance from running again until something sets it
                // anew.
                AppFactory.IsLocalDbUpdated = false;
            }
        }
        public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (!(e.SelectedItem is ModelImport item))
            {
                return;
            }
            AppState.AppIdent = new ApplianceIdentifier() { ModelName = item.ModelNo };
            AppState.ModelImportId = item.ModelImportId;
            // Nulling these discards test steps and diagnostics left from a previously selected
            // model.
            AppState.VSITestSteps = null;
            AppState.SNTestSteps = null;
            AppFactory.DiagObj = null;
            ((ListView)sender).SelectedItem = null;
            (BindingContext as ServiceViewModel)?.ClearSearch();
            // State, selection and search are reset before this check, so they happen even when
            // diagnostics is skipped.
            if (!EventDebouncer.ShouldBounce("OnItemSelected"))
                return;
            (BindingContext as ServiceViewModel)?.Diagnostics();

        }

        public void EntryModelNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(EntryModelNumber.Text))
            {
                // An empty entry uses 12.8, and any text switches it to 18.
                EntryModelNumber.FontSize = 12.8f;
            }
            else
            {
                EntryModelNumber.FontSize = 18;
            }
        }

    }
}
