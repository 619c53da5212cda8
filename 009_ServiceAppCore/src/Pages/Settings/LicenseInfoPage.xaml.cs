namespace ServiceApp.Core.Pages.Settings
{
    using MvvmCross.Forms.Views;
    using ServiceApp.Core.Resources;
    using ServiceApp.Core.ViewModels.Settings;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// License info page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicenseInfoPage : MvxContentPage<LicenseInfoViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseInfoPage"/> class.
        /// </summary>
        public LicenseInfoPage()
        {
            // Loads the compiled XAML, which creates the list and its tap bindings; taps reach
            // ViewModel.OpenUriCommand through the page name because each row binds to one library
            // item.
            InitializeComponent();
        }
    }
}
