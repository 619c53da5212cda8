/*
 * Code-behind page whose generic MvvmCross base ties it to RequestCallbackViewModel.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels;

namespace ServiceApp.Core.Pages
{
    public partial class RequestCallbackPage : MvxContentPage<RequestCallbackViewModel>
    {
        public RequestCallbackPage()
        {
            // Builds the page from its XAML markup.
            InitializeComponent();
        }
    }
}
