/*
 * MvvmCross page typed to CloseCallViewModel, with its layout defined in XAML.
 */
namespace ServiceApp.Core.Pages
{
    using MvvmCross.Forms.Views;
    using ServiceApp.Core.ViewModels;
    using Xamarin.Forms.Xaml;
    using Resx = ServiceApp.Core.Resources.AppResources;

    public partial class CloseCallPage : MvxContentPage<CloseCallViewModel>
    {
        public CloseCallPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
