/*
 * Defines an MvvmCross Forms page whose generic argument ties it to RequestAssistanceViewModel.
 */
namespace ServiceApp.Core.Pages {
    public partial class RequestAssistancePage : MvvmCross.Forms.Views.MvxContentPage<ServiceApp.Core.ViewModels.RequestAssistanceViewModel> {
        public RequestAssistancePage() {
            // Loads the XAML-declared layout, so its controls exist only after this call.
            this.InitializeComponent();
        }
    }
}
