/*
 * MvvmCross page typed to CallDetailsViewModel; its constructor only loads the XAML-defined
 * layout.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;

namespace ServiceApp.Core.Pages
{
    public partial class CallDetailsPage : MvxContentPage<CallDetailsViewModel>
    {
        public CallDetailsPage()
        {
            InitializeComponent();
        }
    }
}
