/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationOptions : ContentView
    {
        public ApplicationOptions()
        {
            // Creates the XAML-declared child elements, which do not exist before this call.
            InitializeComponent();
        }
    }
}
