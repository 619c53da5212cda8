/*
 * Content page tied to AppInformationSettingViewModel through MvvmCross, with no logic of its own
 * beyond loading its layout.
 */
using ServiceApp.Core.ViewModels.Settings;
using MvvmCross.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Pages.Settings
{
    public partial class AppInformationSettingsPage : MvxContentPage<AppInformationSettingViewModel>
    {
        public AppInformationSettingsPage()
        {
            // Builds the page's controls from its XAML markup and must run before any control is
            // used.
            InitializeComponent();
        }
    }
}
