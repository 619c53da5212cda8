/*
 * Code-behind for a XAML-defined view whose markup is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Feedback
    {
        public Feedback()
        {
            // Builds the XAML-declared elements; named fields stay null until this runs.
            InitializeComponent();
        }
    }
}
