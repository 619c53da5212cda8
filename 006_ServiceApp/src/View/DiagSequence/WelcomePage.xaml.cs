/*
 * Xamarin.Forms welcome page in the DiagSequence flow that builds its compiled XAML layout and
 * then binds it to a given WelcomePageViewModel.
 */
using ServiceApp.Core.ViewModel.DiagSequence;
using ServiceApp.UserControl;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagSequenceWelcomePage : DiagSequenceBase
    {
        public DiagSequenceWelcomePage(WelcomePageViewModel model)
        {
            this.InitializeComponent();
            // Child elements built by InitializeComponent inherit this context, so their XAML
            // bindings read from the supplied model.
            this.BindingContext = model;
        }
    }
}
