/*
 * Code-behind for a compiled-XAML MvvmCross content page tied to
 * TechnicalGuideDisclaimerViewModel.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.TechnicalGuide;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.TechnicalGuides
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicalGuideDisclaimerPage : MvxContentPage<TechnicalGuideDisclaimerViewModel>
    {
        public TechnicalGuideDisclaimerPage()
        {
            // Builds the controls declared in the page's XAML; they do not exist until this call
            // runs.
            InitializeComponent();
        }
    }
}
