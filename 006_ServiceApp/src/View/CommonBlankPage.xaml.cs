/*
 * Code-behind for a blank page that shows the automatic-scan title and a fresh ScanInfoViewModel
 * and has its back button hidden.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceApp.ViewModel;
using ServiceApp.Core.Resources.Strings;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonBlankPage : ViewBase
    {
        public CommonBlankPage()
        {
            Title = LocalizationResource.AutomaticTitle;
            BindingContext = new ScanInfoViewModel();
            NavigationPage.SetHasBackButton(this, false);
        }
    }
}
