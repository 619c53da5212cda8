using ServiceApp.Core.Common;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceConnectionPage : ViewBase
    {
        /// <summary>
        /// Set once in the constructor; PopulateHeader and the view model both read it, so it must
        /// be assigned before either runs.
        /// </summary>
        DiagFunctionality _calledFunction;

        public DeviceConnectionPage(DiagFunctionality callingFunction)
        {
            InitializeComponent();

            _calledFunction = callingFunction;

            PopulateHeader();
            // Hides the navigation bar back arrow; OnBackButtonPressed covers the hardware button,
            // so together they keep the user on this page while connecting.
            NavigationPage.SetHasBackButton(this, false);
            // Set after InitializeComponent so the bindings to DeviceConnectLabel and
            // ConnectingLabel resolve against this view model.
            BindingContext = new DeviceConnectionPageViewModel(_calledFunction);
        }

        /// <summary>
        /// Functions not listed set no title, so the page keeps whatever Title it already has.
        /// </summary>
        void PopulateHeader()
        {
            switch (_calledFunction)
            {
                case DiagFunctionality.Diagnosis:
                    Title = LocalizationResource.DiagnosticsTitle;
                    break;
                case DiagFunctionality.SettingFileUpdate:
                    Title = LocalizationResource.SettingUpdateTitle;
                    break;
                case DiagFunctionality.FirmwareFileUpdate:
                    Title = LocalizationResource.FirmwareUpdateTitle;
                    break;
                case DiagFunctionality.ApplianceDataUpdate:
                    Title = LocalizationResource.ApplianceDataUpdate;
                    break;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscription is required, since page is a transient one. When page is popped out, There is not
            // automatic unsubscription happens due to weak event pattern, so we have to do it manually.
            AppFactory.GetServiceModInstance(Core.Interface.HANDLER.SERVICEBOX_HANDLER).ServiceBoxCollectionChanged -= (BindingContext as DeviceConnectionPageViewModel).OnServiceBoxCollectionChanged;
        }

        // Same as android back button, hardware back button is disabled for Windows phone smartphones.
        // This is disabled for enhancement of user experience also.
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is never popped by the back
            // button.
            return true;
        }
    }
}
