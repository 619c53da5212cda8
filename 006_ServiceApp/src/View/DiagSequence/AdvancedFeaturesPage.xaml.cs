/*
 * Builds the advanced-features page with a localized title, bound to its own new home view model,
 * which is then called with FunctionalityEnable(false).
 */
using ServiceApp.Core;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdvancedFeaturesPage : ViewBaseWithNavigationBack
    {
        public AdvancedFeaturesPage()
        {
            InitializeComponent();
            Title = LocalizationResource.AdvancedFeaturesText;
            DiagHomePageViewModel diagHomePageViewModel;
            // The local keeps a typed reference to the object assigned as BindingContext, so the
            // call below acts on that same instance.
            BindingContext = diagHomePageViewModel = new DiagHomePageViewModel();
            diagHomePageViewModel.FunctionalityEnable(false);
        }
    }
}
