/*
 * Shows the device connection error page, building its view model from the given diagnostic
 * functionality and using it for the page title and bindings.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.ViewModel.DiagSequence;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ServiceApp.View.DiagSequence
{
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConnectionErrorPage : ViewBaseWithNavigationBack
    {
        private DeviceConnectionErrorPageViewModel viewModel;
        public DeviceConnectionErrorPage(DiagFunctionality diagFunctionName)
        {
            InitializeComponent();
            this.viewModel = new DeviceConnectionErrorPageViewModel(diagFunctionName);
            // The title is copied once here rather than bound, so later PageTitle changes do not
            // reach it.
            this.Title = viewModel.PageTitle;
            this.BindingContext = viewModel;
        }
    }
}
