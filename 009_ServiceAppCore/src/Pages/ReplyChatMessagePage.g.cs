namespace ServiceApp.Core.Pages {
    public partial class ReplyChatMessagePage : global::MvvmCross.Forms.Views.MvxContentPage<global::ServiceApp.Core.ViewModels.ReplyChatMessageViewModel> {
        
        public ReplyChatMessagePage() {
            this.InitializeComponent();
        }
    }
}
