/*
 * Declares a page that MvvmCross binds to PatternRecognitionResultViewModel, with its layout
 * defined in XAML.
 */
using MvvmCross.Forms.Views;
using ServiceApp.Core.ViewModels.PatternRecognition;

namespace ServiceApp.Core.Pages.PatternRecognition
{
    public partial class PatternRecognitionResultPage : MvxContentPage<PatternRecognitionResultViewModel>
    {
        public PatternRecognitionResultPage()
        {
            // Builds the XAML-declared controls; they do not exist before this call.
            InitializeComponent();
        }
    }
}
