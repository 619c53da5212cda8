/*
 * Ties a Xamarin.Forms page to its solution guide overview view model, with the layout defined in
 * XAML.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.SolutionGuide;
using Xamarin.Forms;

namespace ServiceApp.Core.Pages.SolutionGuide
{

    public partial class SolutionGuideOverviewPage : MvxContentPage<SolutionGuideOverviewViewModel>
    {
        public SolutionGuideOverviewPage()
        {
            // Loads the paired XAML markup, so named elements stay null until this call.
            InitializeComponent();
        }
    }
}
