/*
 * Xamarin.Forms page that loads its compiled XAML layout, shows a localized downloads title and
 * binds its controls to a new view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceApp.Core.ViewModel;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceDataDownloadPage : ViewBase
    {
        public ServiceDataDownloadPage()
        {
            InitializeComponent();
            Title = ServiceApp.Core.Resources.Strings.LocalizationResource.DownloadsTitle;
            // Each page instance creates its own view model, so no view-model state is shared
            // between pages.
            BindingContext = new ServiceDataDownloadPageViewModel();
        }

    }
}
