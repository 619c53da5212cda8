using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagHomePage : ViewBaseWithNavigationBack
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DiagHomePage"/> class.
        /// </summary>
        public DiagHomePage()
        {
            InitializeComponent();
            // The XAML binds Title to DiagnosticTitle, so this value holds until that binding
            // resolves.
            Title = LocalizationResource.DiagnosticsTitle;
            var viewModel = new DiagHomePageViewModel();
            BindingContext = viewModel;
            // Turns the feature tiles on as soon as the page is built; the XAML greys out and
            // disables the settings and diagnostics tiles whenever their bound flags are false.
            viewModel.FunctionalityEnable(true);
        }

        /// <summary>
        /// invokes On main thread
        /// </summary>
        protected override void OnAppearing()
        {
            var service = AppFactory.Resolve<IPlatformService>();

            service.InvokeOnMainThread(() =>
            {
                var navigationService = AppFactory.Resolve<INavigationService>();

                // Drops the blank page of a scanned model that had to be downloaded first from the
                // navigation history, so that going back skips it.
                navigationService.RemovePageFromStack(PageName.CommonBlankPage);
            });
        }
    }
}
