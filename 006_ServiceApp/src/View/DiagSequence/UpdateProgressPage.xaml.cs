/*
 * Shows an update progress page whose title and view model both come from the DiagFunctionality
 * passed in. It keeps the user on the page by hiding the back button and swallowing the hardware
 * back press. While the page is visible, the service box handler's client-disconnect event is
 * routed to the view model's OnDeviceDisconnect, which is subscribed on appearing and unsubscribed
 * on disappearing.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.ViewModel.DiagSequence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ServiceApp.View.DiagSequence
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpdateProgressPage : ViewBase
    {
        private DiagFunctionality _calledFunction;

        public UpdateProgressPage(DiagFunctionality callingFunction)
        {
            this.InitializeComponent();
            // This field must be set before PopulateHeader runs, because that method switches on
            // it.
            _calledFunction = callingFunction;
            PopulateHeader();
            this.BindingContext = new UpdateProgressViewModel(_calledFunction);
            NavigationPage.SetHasBackButton(this, false);
            this.ToolbarItems.Add(new ToolbarItem()
            {
                Icon = "connected.png"
            });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handler comes from the current BindingContext. The removal in OnDisappearing
            // only detaches it if BindingContext still holds the same view model instance.
            AppFactory.GetServiceModInstance(Core.Interface.HANDLER.SERVICEBOX_HANDLER).ClientDisConnected += (this.BindingContext as UpdateProgressViewModel).OnDeviceDisconnect;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            AppFactory.GetServiceModInstance(Core.Interface.HANDLER.SERVICEBOX_HANDLER).ClientDisConnected -= (this.BindingContext as UpdateProgressViewModel).OnDeviceDisconnect;
        }
        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not pop
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            //Nothing to do back action
            return true;
        }

        private void PopulateHeader()
        {
            // Any other DiagFunctionality value leaves Title unset.
            switch (_calledFunction)
            {
                case DiagFunctionality.SettingProgress:
                    this.Title = Core.Resources.Strings.LocalizationResource.SettingUpdateTitle;
                    break;
                case DiagFunctionality.ServiceModuleUpdateProgress:
                    this.Title = Core.Resources.Strings.LocalizationResource.ServiceModuleFirmwareUpdateTitle;
                    break;
                case DiagFunctionality.FirmwareProgress:
                    this.Title = Core.Resources.Strings.LocalizationResource.FirmwareUpdateTitle;
                    break;
                case DiagFunctionality.ApplianceDataUpdate:
                    this.Title = Core.Resources.Strings.LocalizationResource.ApplianceDataUpdate;
                    break;
            }
        }
    }
}
