/*
 * Shows a diagnostic test report bound to the given view model, titled with its model number, with
 * no way back by either the toolbar or the hardware button. Tapping a row with status
 * "status_error" opens an error popup, and the selection is then cleared.
 */
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TestReport : ViewBase
	{
		public TestReport(TestReportViewModel model)
		{
            InitializeComponent();

            Title = model.ModelNumber;
            NavigationPage.SetHasBackButton(this, false);

            BindingContext = model;
		}

        async public void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ModelDiagDetail item = e.SelectedItem as ModelDiagDetail;

            // Clearing SelectedItem below raises this event again with a null item, which ends
            // here.
            if(item == null)
            {
                return;
            }

            if (item.Status == "status_error")
            {
                string title = LocalizationResource.ErrorText;
                string message = LocalizationResource.NoData;
                // Without an error detail, the popup falls back to the no-data text.
                if (item.ErrorDetail != null)
                {
                    message = item.ErrorDetail;
                }
                await Core.Common.AppFactory.Resolve<Core.Interface.IPopupService>().ShowError(title, message, null);
            }
            (sender as ListView).SelectedItem = null;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page stays open.
            return true;
        }
    }
}
