/*
 * Shows the appliance data update step with the injected view model as its binding context, and
 * hands custom back handling to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceApp.Core.ViewModel.DiagSequence;
using ServiceApp.Core.Resources.Strings;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceDataUpdatePage : DiagSequenceBase
    {
        public ApplianceDataUpdatePage(ApplianceDataUpdatePageViewModel model)
        {
            Title = LocalizationResource.ApplianceDataUpdate;            
            InitializeComponent();
            BindingContext = model;

        }

        public override void SetCustomBackButton()
        {
            // The cast yields null for any other context type, so the call below is then skipped.
            var viewModel = BindingContext as DiagSequenceViewModelBase;
            viewModel?.BeforeBackWithoutConfirmation();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false lets Xamarin.Forms apply its default hardware back handling instead
            // of cancelling it.
            return false;
        }
    }
}
