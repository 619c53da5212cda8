/*
 * Login screen with no navigation bar, bound to a new LoginPageViewModel, that ignores the back
 * button.
 */
using ServiceApp.Core.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ViewBase
    {
        public LoginPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            BindingContext = new LoginPageViewModel();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so back cannot leave this page.
            return true;
        }
    }
}
