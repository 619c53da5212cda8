/*
 * Code-behind for an MvvmCross Xamarin.Forms page whose XAML is compiled ahead of time and whose
 * typed view model is TechnicalGuideFeedbackViewModel.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.Resources;
using ServiceApp.Core.ViewModels.TechnicalGuide;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.TechnicalGuides
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicalGuideFeedbackPage: MvxContentPage<TechnicalGuideFeedbackViewModel>
    {
        public TechnicalGuideFeedbackPage()
        {
            // Builds the controls declared in the XAML, so any code that touches them must come
            // after this call.
            InitializeComponent();
        }
    }
}
