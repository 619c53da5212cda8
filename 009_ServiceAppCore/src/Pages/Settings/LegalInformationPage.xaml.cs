/*
 * Code-behind for an MvvmCross content page typed to LegalInformationViewModel, which builds its
 * layout from XAML.
 */
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Settings;
using MvvmCross.Forms.Views;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Settings
{
    public partial class LegalInformationPage : MvxContentPage<LegalInformationViewModel>
    {
        public LegalInformationPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
