/*
 * Xamarin.Forms page typed to PatRecScanTipsViewModel through MvvmCross, with compiled XAML and no
 * logic of its own.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.PatternRecognition;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.Core.Pages.PatternRecognition
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatRecScanTipsPage : MvxContentPage<PatRecScanTipsViewModel>
    {
        public PatRecScanTipsPage()
        {
            // Builds the controls declared in the paired XAML.
            InitializeComponent();
        }
    }
}
