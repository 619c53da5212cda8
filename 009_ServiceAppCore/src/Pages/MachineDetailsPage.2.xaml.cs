/*
 * Code-behind for a MvvmCross content page over MachineDetailsViewModel, shown wrapped in a
 * navigation page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class MachineDetailsPage : MvxContentPage<MachineDetailsViewModel>
    {
        public MachineDetailsPage()
        {
            // Builds the controls declared in this partial class's XAML.
            InitializeComponent();
        }
    }
}
