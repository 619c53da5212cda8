/*
 * Code-behind for a page whose XAML is compiled at build time; construction only builds its
 * controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ServiceApp.Core.ViewModels.TechnicalGuide;

namespace ServiceApp.Core.Pages.TechnicalGuides
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnicalGuideOverviewPage
    {
		public TechnicalGuideOverviewPage ()
		{
			// Creates the controls declared in the XAML; named elements stay null until this call
			// runs.
			InitializeComponent ();
        }
    }
}
