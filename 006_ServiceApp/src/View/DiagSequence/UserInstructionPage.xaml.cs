/*
 * Xamarin.Forms page that builds its compiled XAML layout and binds it to the view model passed
 * in.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ServiceApp.Core.ViewModel.DiagSequence;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInstructionPage : DiagSequenceBase
    {
        public UserInstructionPage(UserInstructionPageViewModel model)
        {
            InitializeComponent();
            // Bindings declared in the XAML resolve against this model.
            BindingContext = model;
        }
    }
}
