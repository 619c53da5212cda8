/*
 * Shows a modal MvvmCross Forms page tied to the logbook-creation view model, with its XAML
 * compiled at build time.
 */
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Logbook
{
    [MvxModalPresentation]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateLogbookPage : MvxContentPage<ViewModels.Logbook.CreateLogbookViewModel>
    {
        public CreateLogbookPage()
        {
            // Builds the controls declared in the page's XAML, so none of them exist before this
            // call.
            InitializeComponent();
        }
    }
}
