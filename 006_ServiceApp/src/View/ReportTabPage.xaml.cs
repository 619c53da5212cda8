/*
 * Lists reports from ReportViewModel, reloading them each time the page appears; tapping a report
 * stores its model identifiers in the shared AppState and opens the test report page for it.
 */
using System;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.ViewModel;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ReportTabPage : ViewBase
	{

		public ReportTabPage ()
		{
			InitializeComponent ();

			NavigationPage.SetHasNavigationBar (this, false);

			this.BindingContext = new ReportViewModel();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing();

            (BindingContext as ReportViewModel)?.ListofModels();
		}

		public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			var report = e.SelectedItem as ReportData;

            // Clearing SelectedItem at the end raises this event again with null, which returns
            // here instead of navigating a second time.
            if (report == null)
            {
                return;
            }

            AppState.AppIdent = new ApplianceIdentifier() { ModelName = report.ModelNo };
            AppState.ModelImportId = report.ModelImportId;
            AppState.ModelDiagId = report.ModelDiagId;
            var model = new TestReportViewModel(AppState.ModelDiagId) { ModelNumber = AppState.AppIdent.ModelName };
            // The selection is reset only after the navigation call completes, so the same row can
            // be tapped again later.
            await AppFactory.Resolve<INavigationService>().ShowPage<TestReportViewModel>(PageName.TestReport,model);
            ((ListView)sender).SelectedItem = null;
		}

	}
}
