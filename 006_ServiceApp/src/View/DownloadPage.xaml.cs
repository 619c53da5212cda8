/*
 * Code-behind for the downloads tab page; it builds the tabs from XAML and then sets the localized
 * title.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceApp.CustomControls;
using ServiceApp.Core.Resources.Strings;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DownloadPage : CustomTabbedPage
    {
        public DownloadPage()
        {
            InitializeComponent();
            Title = LocalizationResource.DownloadsTitle;
        }
    }
}
