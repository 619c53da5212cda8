/*
 * MvvmCross page bound to UpdateInfoViewModel that loads its XAML layout and shows the navigation
 * back button.
 */
using ServiceApp.Core.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Views;

namespace ServiceApp.Core.Pages.Settings
{
    public partial class UpdateInfoPage : MvxContentPage<UpdateInfoViewModel>
    {
        public UpdateInfoPage()
        {
            InitializeComponent();

            // Only takes effect when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasBackButton(this, true);

        }
    }
}
