/*
 * Builds the page's controls from compiled XAML, then makes the supplied view model their binding
 * source.
 */
namespace ServiceApp.View.DiagSequence
{
    using ServiceApp.Core.ViewModel.DiagSequence;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserConfirmationPage : DiagSequenceBase
    {
        public UserConfirmationPage(UserConfirmationPageViewModel model)
        {
            this.InitializeComponent();

            // Assigned after InitializeComponent, so the controls the XAML created inherit this
            // model as their binding context.
            this.BindingContext = model;
        }
    }
}
