/*
 * Xamarin.Forms page that builds its own FullRegionDownloadViewModel as binding context and, on
 * each appearance, asks it to check for an update unless a download is already running.
 */
using ServiceApp.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FullRegionDownloadPage : ViewBase
    {
        public FullRegionDownloadPage()
        {
            InitializeComponent();
            BindingContext = new FullRegionDownloadViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A context that is not this view model yields null here, which counts as not
            // downloading.
            if ((BindingContext as FullRegionDownloadViewModel)?.IsDownloadInProgress == true)
            {
                return;
            }
            (BindingContext as FullRegionDownloadViewModel)?.CheckForUpdate();
        }
    }
}
