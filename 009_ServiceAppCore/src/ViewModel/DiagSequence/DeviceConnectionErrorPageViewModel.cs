/*
 * Supplies the text for the page shown when a connection to the device fails. This is a fixed
 * localized error title and connection-error detail, a page title chosen from the diagnostic
 * function that was running, and the current appliance's model name. The constructor sets the
 * title once, while the model number is read from app state on each request and is an empty string
 * when no identity or model name is set.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Resources.Strings;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class DeviceConnectionErrorPageViewModel : ViewModelBase
    {
        public DeviceConnectionErrorPageViewModel(DiagFunctionality pageName)
        {
            PopulateData(pageName);
        }

        #region Properties
        public string ErrorTitle
        {
            get { return LocalizationResource.ErrorText; }
        }



        public string ErrorDetail
        {
            get { return LocalizationResource.ConnectionErrorText; }
        }

        public string PageTitle
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }


        public string ModelNumber
        {
            get
            {
                return AppState.AppIdent != null && AppState.AppIdent.ModelName != null ? AppState.AppIdent.ModelName : "";
            }
        }

        #endregion
        #region Methods
        private void PopulateData(DiagFunctionality pageName)
        {
            // Firmware, setting-file, service-module and appliance-data updates each get their own
            // title; every other function falls back to the diagnostics title.
            if (pageName == DiagFunctionality.FirmwareFileUpdate)
                PageTitle = Resources.Strings.LocalizationResource.FirmwareUpdateTitle;
            else if (pageName == DiagFunctionality.SettingFileUpdate)
                PageTitle = Resources.Strings.LocalizationResource.SettingUpdateTitle;
            else if (pageName == DiagFunctionality.ServiceModuleUpdateProgress)
                PageTitle = Resources.Strings.LocalizationResource.ServiceModuleFirmwareUpdateTitle;
            else if (pageName == DiagFunctionality.ApplianceDataUpdate)
                PageTitle = Resources.Strings.LocalizationResource.ApplianceDataUpdate;
            else
                PageTitle = Resources.Strings.LocalizationResource.DiagnosticsTitle;

        }

        #endregion
    }
}
