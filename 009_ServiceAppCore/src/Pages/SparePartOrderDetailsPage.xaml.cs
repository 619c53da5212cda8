/*
 * Code-behind for an MvvmCross Forms page typed to SparePartOrderDetailsViewModel; its only
 * behaviour is loading its XAML layout.
 */
using ServiceApp.Core.ViewModels;
using MvvmCross.Forms.Views;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Pages
{
    public partial class SparePartOrderDetailsPage : MvxContentPage<SparePartOrderDetailsViewModel>
    {
        public SparePartOrderDetailsPage()
        {
            // Builds the controls declared in the XAML half of this partial class.
            InitializeComponent();
        }
    }
}
