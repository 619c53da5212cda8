/*
 * Code-behind for the settings page: it loads its XAML, sets a localized title and a new view
 * model as binding context, then relays switch toggles and picker choices to that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceApp.Core.Common;
using ServiceApp.Core.ViewModel;

namespace ServiceApp.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
		public SettingsPage ()
		{
			InitializeComponent ();
            Title = Core.Resources.Strings.LocalizationResource.SettingsTitle;
            BindingContext = new SettingPageViewModel();
		}
        /// <summary>
        /// Does nothing if the binding context is not that view model.
        /// </summary>
        private void SwitchToggled(object sender, ToggledEventArgs e)
        {
            (BindingContext as SettingPageViewModel)?.ToggleEvent(e.Value);
        }

        private void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            (BindingContext as SettingPageViewModel)?.ChangeAppRegion((sender as Picker).SelectedItem as string);
        }
    }
}
