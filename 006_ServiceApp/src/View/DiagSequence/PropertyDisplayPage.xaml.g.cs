namespace ServiceApp.View.DiagSequence {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class PropertyDisplayPage : global::ServiceApp.View.DiagSequence.DiagSequenceBase {
        
        public PropertyDisplayPage(global::ServiceApp.Core.ViewModel.DiagSequence.PropertyDisplayPageViewModel model) {
            this.InitializeComponent();
            model.StartTimer(new global::ServiceApp.Interface.PortableDeviceTimer());
            this.BindingContext = model;
        }
    }
}
