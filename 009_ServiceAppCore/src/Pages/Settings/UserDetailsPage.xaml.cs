/*
 * MvvmCross Forms page for UserDetailsViewModel, with its XAML compiled at build time.
 */
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.Settings;
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserDetailsPage : MvxContentPage<UserDetailsViewModel>
    {
        public UserDetailsPage()
        {
            // Builds the XAML-declared controls; named elements are null before this call.
            InitializeComponent();
        }
	}
}
