/*
 * Code-behind for an MvvmCross Forms page typed to AmendCallViewModel, with its layout from XAML.
 */
namespace ServiceApp.Core.Pages {
    
    public partial class AmendCallPage : global::MvvmCross.Forms.Views.MvxContentPage<global::ServiceApp.Core.ViewModels.AmendCallViewModel> {
        
        public AmendCallPage() {
            // Builds the XAML-declared controls, so any code using them must come after.
            this.InitializeComponent();
        }
    }
}
