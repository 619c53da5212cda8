/*
 * Declares the Xamarin.Forms page that MvvmCross shows for MachineDetailsViewModel, wrapped in a
 * navigation page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class MachineDetailsPage : MvxContentPage<MachineDetailsViewModel>
    {
        public MachineDetailsPage()
        {
            // Builds the controls declared in the paired XAML markup.
            InitializeComponent();
        }
    }
}
