/*
 * Login page bound to LoginViewModel and shown inside a navigation page; each time it appears, it
 * pads its main grid by the iOS bottom safe-area inset.
 */
namespace ServiceApp.Core.Pages
{
    using MvvmCross.Forms.Presenters.Attributes;
    using MvvmCross.Forms.Views;
    using ServiceApp.Core.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

    [MvxNavigationPagePresentation(WrapInNavigationPage = true, NoHistory = true)]
    public partial class LoginPage : MvxContentPage<LoginViewModel>
    {
        public LoginPage() => this.InitializeComponent();

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Thickness safeInsets = On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            // Only the bottom inset is kept, so a bottom inset of 34 gives padding (0, 0, 0, 34).
            Thickness insets = new Thickness(0, 0, 0, safeInsets.Bottom);

            MainGrid.Padding = insets;
        }
    }
}
