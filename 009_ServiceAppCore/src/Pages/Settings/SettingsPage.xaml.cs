/*
 * Settings screen shown modally by MvvmCross, typed to SettingsViewModel, with its layout built
 * from the matching XAML.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.Settings;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Settings
{
    [MvxModalPresentation]
    public partial class SettingsPage : MvxContentPage<SettingsViewModel>
    {
        public SettingsPage()
        {
            // Builds the controls declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }
    }
}
