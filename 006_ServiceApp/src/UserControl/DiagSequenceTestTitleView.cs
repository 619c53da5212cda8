/*
 * Hosts a compiled-XAML view and exposes one bindable, two-way Values property that carries a
 * diagnostic-sequence title view model for binding.
 */
namespace ServiceApp.UserControl {
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DiagSequenceTestTitleView : Xamarin.Forms.ContentView {

        public DiagSequenceTestTitleView() {
            // Builds the XAML-defined children, so it must run before anything touches them.
            this.InitializeComponent();
        }

        /// <summary>
        /// The default value is null, so Values stays null until a binding or setter supplies a
        /// model.
        /// </summary>
        public static readonly Xamarin.Forms.BindableProperty ValuesProperty = Xamarin.Forms.BindableProperty.Create("Values", typeof(ServiceApp.Core.ViewModel.DiagSequence.TitleViewModel), typeof(DiagSequenceTestTitleView), null, Xamarin.Forms.BindingMode.TwoWay, null, null, null, null, null);

        public ServiceApp.Core.ViewModel.DiagSequence.TitleViewModel Values {
            get {
                // Reads and writes go through the bindable property store, so code and bindings
                // share one value.
                return ((ServiceApp.Core.ViewModel.DiagSequence.TitleViewModel)(base.GetValue(DiagSequenceTestTitleView.ValuesProperty)));
            }
            set {
                base.SetValue(DiagSequenceTestTitleView.ValuesProperty, value);
            }
        }
    }
}
