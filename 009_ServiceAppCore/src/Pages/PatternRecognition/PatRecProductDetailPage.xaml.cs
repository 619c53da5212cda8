/*
 * Code-behind for an MvvmCross Forms page typed to PatRecProductDetailViewModel, with its XAML
 * compiled at build time.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.PatternRecognition;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.PatternRecognition
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatRecProductDetailPage : MvxContentPage<PatRecProductDetailViewModel>
    {
        public PatRecProductDetailPage()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
