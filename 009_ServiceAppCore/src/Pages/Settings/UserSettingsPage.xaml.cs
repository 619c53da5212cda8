/*
 * Xamarin.Forms page for user settings, typed to UserSettingsViewModel through MvvmCross, with its
 * layout compiled from the paired XAML.
 */
using MvvmCross.Forms.Views;

using ServiceApp.Core.ViewModels.Settings;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UserSettingsPage : MvxContentPage<UserSettingsViewModel>
	{
        public UserSettingsPage()
		{
            // Builds the XAML-declared controls, so it must run before any code uses named
            // elements.
            InitializeComponent();
		}
	}
}
