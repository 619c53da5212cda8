/*
 * Collects a new serial number and model code for the connected appliance. Once both pass region
 * validation, it stores them in shared app state and opens the update progress page. The two entry
 * properties filter input through an alphanumeric regex, and together they decide whether the sync
 * button is enabled. The constructor pre-fills the model code from the current appliance identity,
 * so the user normally only types the serial number. Any edit clears the previous validation error
 * message.
 */
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Resources.Strings;
using System.Windows.Input;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel.DiagSequence
{
    public class ApplianceDataUpdatePageViewModel : DiagSequenceViewModelBase
    {
        #region Members
        /// <summary>
        /// Backing fields written only through the property setters, which filter the text before
        /// storing it.
        /// </summary>
        string inputSerialnumber;
        string inputIndustrialCode;
        #endregion

        #region Constructor
        public ApplianceDataUpdatePageViewModel()
        {
            PopulateData();
        }
        #endregion

        #region Properties
        public TitleViewModel TitleDetail
        {
            get { return GetValue<TitleViewModel>(); }
            set { SetValue(value); }
        }

        public string TestInformation
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string SyncButtonText { get { return LocalizationResource.UpdateButtonText; } }

        public string InputSerialNumber
        {
            get
            {
                return inputSerialnumber;
            }
            set
            {
                InvalidModelErrorMsg = string.Empty;
                IsSyncBtnEnable = false;
                // Empty or null input stores an empty string. Text the regex does not match is
                // dropped and the previous value kept, and the change notification below lets the
                // bound entry show the kept value again.
                inputSerialnumber = string.IsNullOrEmpty(value) ? "" : Constants.AlphaNumeriRegex.IsMatch(value) ? value : inputSerialnumber;
                // Sync is enabled only when this input and the industrial code are both non-empty.
                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(InputIndustrialCode))
                {
                    IsSyncBtnEnable = true;
                }
                OnPropertyChanged("InputSerialNumber");
            }
        }

        public string InputIndustrialCode
        {
            get
            {
                return inputIndustrialCode;
            }
            set
            {
                InvalidModelErrorMsg = string.Empty;
                IsSyncBtnEnable = false;
                // Same filtering as the serial number setter: empty input clears the field and
                // text the regex rejects keeps the previous value.
                inputIndustrialCode = string.IsNullOrEmpty(value) ? "" : Constants.AlphaNumeriRegex.IsMatch(value) ? value : inputIndustrialCode;
                if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(InputSerialNumber))
                {
                    IsSyncBtnEnable = true;
                }
                OnPropertyChanged("InputIndustrialCode");
            }
        }
        public string SerialNumberPlaceholder
        {
            get
            {
                return Resources.Strings.LocalizationResource.SerialNumberEntryPlaceHolder;
            }
        }
        public string IndustrialCodePlaceholder
        {
            get
            {
                return Resources.Strings.LocalizationResource.EnterIndustrialCodePlaceHolderText;
            }
        }


        public bool IsSyncBtnEnable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public string InvalidModelErrorMsg
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string EnterNewApplianceDataMessage
        {
            get
            {
                return LocalizationResource.EnterNewApplianceDataMessage;
            }
        }
        #endregion

        #region Methods
        private void PopulateData()
        {
            IsSyncBtnEnable = false;
            InvalidModelErrorMsg = string.Empty;
            // The test title and counter label are blanked. Without an appliance identity, the
            // model number and function name stay unset.
            TitleDetail = new TitleViewModel()
            {
                TestTitle = "",
                OfLabelText = ""
            };
            if (AppState.AppIdent != null)
            {
                TitleDetail.ModelNumber = AppState.AppIdent.ModelName;
                TitleDetail.FunctionName = " /  " + LocalizationResource.ApplianceDataUpdate;
                // Assigning through the property runs the regex filter and leaves sync disabled,
                // because the serial number is still empty at this point.
                InputIndustrialCode = AppState.AppIdent.ModelName;
            }

        }



        public ICommand CmdSyncClick
        {
            get
            {
                // A new Command is created on each read, and its handler runs validation and
                // navigation asynchronously.
                return new Command(async () => await SyncClick());
            }
        }

        private async System.Threading.Tasks.Task SyncClick()
        {
            if (!EventDebouncer.ShouldBounce("SyncClick"))
            {
                return;
            }
            // Valid entries are copied into the appliance data of the current identity and the
            // error text is cleared before navigating. Otherwise the error message is the
            // localized text with AppState.Region appended to it.
            if (ValidateApplianceData())
            {
                AppState.AppIdent.ApplianceData.ApplianceModelNumber = InputIndustrialCode;
                AppState.AppIdent.ApplianceData.ApplianceSerialNumber = InputSerialNumber;
                InvalidModelErrorMsg = string.Empty;
                await ShowPage(PageName.UpdateProgressPage, DiagFunctionality.ApplianceDataUpdate);
            }
            else
            {
                InvalidModelErrorMsg = LocalizationResource.RegionModelSerialNumberErrorMsg + AppState.Region;
            }

        }

        public override async System.Threading.Tasks.Task BeforeBackConfirmation()
        {
            // Back navigation removes this page and goes to the diagnostics home page.
            await AppFactory.Resolve<INavigationService>().RemovePageAndGotoDiagHome();
        }

        /// <summary>
        /// Both checks run on every call, because the model result is computed before the serial
        /// check. The data is valid only when the region handler accepts both the serial number and
        /// the model code for AppState.Region.
        /// </summary>
        private bool ValidateApplianceData()
        {
            var isModelValid = RegionHandler.ValidateModelNumber(InputIndustrialCode, AppState.Region);
            return RegionHandler.ValidateSerialNumber(InputSerialNumber, AppState.Region) && isModelValid;
        }
        #endregion
    }
}
