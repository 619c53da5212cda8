/*
 * Code-behind for a Xamarin.Forms page tied through MvvmCross to CategoryProductsViewModel.
 */
using ServiceApp.Core.ViewModels.PatternRecognition;
using MvvmCross.Forms.Views;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.PatternRecognition
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryProductsPage : MvxContentPage<CategoryProductsViewModel>
    {
        public CategoryProductsPage()
        {
            // Builds the controls declared in the page's XAML, which is compiled at build time.
            InitializeComponent();
        }
    }
}
