/*
 * A Xamarin.Forms page that MvvmCross binds to MissionCallViewModel, with its XAML compiled at
 * build time.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.Mission;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.Mission
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MissionCallPage : MvxContentPage<MissionCallViewModel>
    {
        public MissionCallPage()
        {
            // Builds the controls declared in the page's XAML, so it must run before they are
            // used.
            InitializeComponent();
        }
    }
}
