/*
 * Declares the machine details screen as an MvvmCross content page typed to
 * MachineDetailsViewModel and shown inside a navigation page.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.ViewModels;
namespace ServiceApp.Core.Pages
{
    [MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class MachineDetailsPage : MvxContentPage<MachineDetailsViewModel>
    {
		public MachineDetailsPage()
        {
            // Builds the controls declared in the paired XAML file, so it must run before any of
            // them are used.
            InitializeComponent();
        }
	}
}
