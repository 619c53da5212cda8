/*
 * Builds the DiagSequence result page from its compiled XAML and binds it to the view model passed
 * in.
 */
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagSequenceResultPage : DiagSequenceBase
    {
        public DiagSequenceResultPage(ResultPageViewModel viewModel)
        {
            InitializeComponent();
            // Elements declared in the XAML inherit this context.
            BindingContext = viewModel;
        }
    }
}
