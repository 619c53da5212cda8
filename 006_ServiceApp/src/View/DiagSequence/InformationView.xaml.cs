/*
 * The information step page loads compiled XAML and takes its view model from the constructor,
 * using it for the title and as the binding context the base class's event hooks rely on.
 */
using ServiceApp.ViewModel;
using ServiceApp.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InformationView : DiagSequenceBase
    {
        public InformationView(InformationViewModel model)
        {
            InitializeComponent();
            Title = model?.GetPageTitle();
            BindingContext = model;

        }
    }
}
