namespace ServiceApp.Core.Resources.Strings {
    using System.Reflection;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizationResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizationResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServiceApp.Core.Resources.Strings.LocalizationResource", typeof(LocalizationResource).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AcceptButtonText {
            get {
                return ResourceManager.GetString("AcceptButtonText", resourceCulture);
            }
        }
        
        public static string ACUFirmUpdateDisconnectFailedMessage {
            get {
                return ResourceManager.GetString("ACUFirmUpdateDisconnectFailedMessage", resourceCulture);
            }
        }

        public static string AcuPNText {
            get {
                return ResourceManager.GetString("AcuPNText", resourceCulture);
            }
        }

        public static string AcuSFPartNoText {
            get {
                return ResourceManager.GetString("AcuSFPartNoText", resourceCulture);
            }
        }
        
        public static string ACUUpdateText {
            get {
                return ResourceManager.GetString("ACUUpdateText", resourceCulture);
            }
        }

        public static string AdvancedFeaturesText {
            get {
                return ResourceManager.GetString("AdvancedFeaturesText", resourceCulture);
            }
        }

        public static string ApplianceDataUpdate {
            get {
                return ResourceManager.GetString("ApplianceDataUpdate", resourceCulture);
            }
        }
        
        public static string ApplianceResponseError {
            get {
                return ResourceManager.GetString("ApplianceResponseError", resourceCulture);
            }
        }
        
        public static string AttentionText {
            get {
                return ResourceManager.GetString("AttentionText", resourceCulture);
            }
        }
        

        public static string AutomaticTitle {
            get {
                return ResourceManager.GetString("AutomaticTitle", resourceCulture);
            }
        }
        

        public static string CameraPermissionDeniedErrorMsg {
            get {
                return ResourceManager.GetString("CameraPermissionDeniedErrorMsg", resourceCulture);
            }
        }
        
        public static string CancelButtonText {
            get {
                return ResourceManager.GetString("CancelButtonText", resourceCulture);
            }
        }
        
        public static string CancelProgressText {
            get {
                return ResourceManager.GetString("CancelProgressText", resourceCulture);
            }
        }

        public static string ClearErrorButtonText {
            get {
                return ResourceManager.GetString("ClearErrorButtonText", resourceCulture);
            }
        }
        
        public static string ClearErrorQuestionText {
            get {
                return ResourceManager.GetString("ClearErrorQuestionText", resourceCulture);
            }
        }
        
        public static string ClearErrorWarningMessage {
            get {
                return ResourceManager.GetString("ClearErrorWarningMessage", resourceCulture);
            }
        }

        public static string CloseButtonText {
            get {
                return ResourceManager.GetString("CloseButtonText", resourceCulture);
            }
        }
        

        public static string Closeconfirmationmessage {
            get {
                return ResourceManager.GetString("Closeconfirmationmessage", resourceCulture);
            }
        }

        public static string CompletedText {
            get {
                return ResourceManager.GetString("CompletedText", resourceCulture);
            }
        }
        

        public static string Connected {
            get {
                return ResourceManager.GetString("Connected", resourceCulture);
            }
        }
        
        public static string ConnectingLabelText {
            get {
                return ResourceManager.GetString("ConnectingLabelText", resourceCulture);
            }
        }
        

        public static string ConnectionErrorText {
            get {
                return ResourceManager.GetString("ConnectionErrorText", resourceCulture);
            }
        }
        
        public static string CopiedText {
            get {
                return ResourceManager.GetString("CopiedText", resourceCulture);
            }
        }
        
        public static string CurrentApplianceData {
            get {
                return ResourceManager.GetString("CurrentApplianceData", resourceCulture);
            }
        }

        public static string CurrentModelNumberLabelText {
            get {
                return ResourceManager.GetString("CurrentModelNumberLabelText", resourceCulture);
            }
        }
        
        public static string CurrentSerialNumberLabelText {
            get {
                return ResourceManager.GetString("CurrentSerialNumberLabelText", resourceCulture);
            }
        }
        
        public static string DatabaseError {
            get {
                return ResourceManager.GetString("DatabaseError", resourceCulture);
            }
        }
        

        public static string DatabaseTitle {
            get {
                return ResourceManager.GetString("DatabaseTitle", resourceCulture);
            }
        }
        
        public static string DemoLabelText {
            get {
                return ResourceManager.GetString("DemoLabelText", resourceCulture);
            }
        }
        
        public static string DemoMode {
            get {
                return ResourceManager.GetString("DemoMode", resourceCulture);
            }
        }
        

        public static string DeviceConnectLabelText {
            get {
                return ResourceManager.GetString("DeviceConnectLabelText", resourceCulture);
            }
        }
        

        public static string DeviceDisConnection {
            get {
                return ResourceManager.GetString("DeviceDisConnection", resourceCulture);
            }
        }
        

        public static string DiagnosisBackConfirmation {
            get {
                return ResourceManager.GetString("DiagnosisBackConfirmation", resourceCulture);
            }
        }

        public static string DiagnosticButtonText {
            get {
                return ResourceManager.GetString("DiagnosticButtonText", resourceCulture);
            }
        }
        
        public static string DiagnosticsTitle {
            get {
                return ResourceManager.GetString("DiagnosticsTitle", resourceCulture);
            }
        }
        
        public static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        public static string DosntSeemsToBeAVlidModelNo {
            get {
                return ResourceManager.GetString("DosntSeemsToBeAVlidModelNo", resourceCulture);
            }
        }

        public static string DownloadButtonText {
            get {
                return ResourceManager.GetString("DownloadButtonText", resourceCulture);
            }
        }
        

        public static string DownloadedItemNotDeleteErrorMessage {
            get {
                return ResourceManager.GetString("DownloadedItemNotDeleteErrorMessage", resourceCulture);
            }
        }
        

        public static string DownloadError {
            get {
                return ResourceManager.GetString("DownloadError", resourceCulture);
            }
        }
        

        public static string DownloadErrorWriteToFileFailedMessage {
            get {
                return ResourceManager.GetString("DownloadErrorWriteToFileFailedMessage", resourceCulture);
            }
        }
        

        public static string DownloadFileSuccessMessage {
            get {
                return ResourceManager.GetString("DownloadFileSuccessMessage", resourceCulture);
            }
        }
        

        public static string DownloadNetworkIssue {
            get {
                return ResourceManager.GetString("DownloadNetworkIssue", resourceCulture);
            }
        }

        public static string DownloadsTitle {
            get {
                return ResourceManager.GetString("DownloadsTitle", resourceCulture);
            }
        }
        

        public static string DownlodedObjectEmpty {
            get {
                return ResourceManager.GetString("DownlodedObjectEmpty", resourceCulture);
            }
        }
        

        public static string DoYouWantToRestart {
            get {
                return ResourceManager.GetString("DoYouWantToRestart", resourceCulture);
            }
        }
        

        public static string DuplicateModelNumberErrorMessage {
            get {
                return ResourceManager.GetString("DuplicateModelNumberErrorMessage", resourceCulture);
            }
        }
        
        public static string EditIndustrialCodeText {
            get {
                return ResourceManager.GetString("EditIndustrialCodeText", resourceCulture);
            }
        }
        

        public static string EnterDiagnosisWarningMessage {
            get {
                return ResourceManager.GetString("EnterDiagnosisWarningMessage", resourceCulture);
            }
        }

        public static string EnterIndustrialCodePlaceHolderText {
            get {
                return ResourceManager.GetString("EnterIndustrialCodePlaceHolderText", resourceCulture);
            }
        }

        public static string EnterModelNumberPlaceHolderText {
            get {
                return ResourceManager.GetString("EnterModelNumberPlaceHolderText", resourceCulture);
            }
        }
        
        public static string EnterModelOrDescriptionText {
            get {
                return ResourceManager.GetString("EnterModelOrDescriptionText", resourceCulture);
            }
        }
        

        public static string EnterNewApplianceDataMessage {
            get {
                return ResourceManager.GetString("EnterNewApplianceDataMessage", resourceCulture);
            }
        }
        
        public static string ErrorClearFailedMessage {
            get {
                return ResourceManager.GetString("ErrorClearFailedMessage", resourceCulture);
            }
        }
        
        public static string ErrorClearSuccessMessage {
            get {
                return ResourceManager.GetString("ErrorClearSuccessMessage", resourceCulture);
            }
        }
        
        public static string ErrorText {
            get {
                return ResourceManager.GetString("ErrorText", resourceCulture);
            }
        }
        

        public static string EULA {
            get {
                return ResourceManager.GetString("EULA", resourceCulture);
            }
        }
        
        public static string EULATitle {
            get {
                return ResourceManager.GetString("EULATitle", resourceCulture);
            }
        }

        public static string FaildButtonText {
            get {
                return ResourceManager.GetString("FaildButtonText", resourceCulture);
            }
        }
        
        public static string FailureModelsLabelText {
            get {
                return ResourceManager.GetString("FailureModelsLabelText", resourceCulture);
            }
        }
        
        public static string FileAlreadyDownloaded {
            get {
                return ResourceManager.GetString("FileAlreadyDownloaded", resourceCulture);
            }
        }
        

        public static string FirmwareFileUpdateAvailableLabel {
            get {
                return ResourceManager.GetString("FirmwareFileUpdateAvailableLabel", resourceCulture);
            }
        }
        

        public static string FirmwareUpdateConfirmationMessage {
            get {
                return ResourceManager.GetString("FirmwareUpdateConfirmationMessage", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateFailedText {
            get {
                return ResourceManager.GetString("FirmwareUpdateFailedText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateSuccessText {
            get {
                return ResourceManager.GetString("FirmwareUpdateSuccessText", resourceCulture);
            }
        }
        
        public static string FirmwareUpdateTitle {
            get {
                return ResourceManager.GetString("FirmwareUpdateTitle", resourceCulture);
            }
        }
        

        public static string FirmwareUpdateWithSamePartNumber {
            get {
                return ResourceManager.GetString("FirmwareUpdateWithSamePartNumber", resourceCulture);
            }
        }
        
        public static string FullDownloadTabTitle {
            get {
                return ResourceManager.GetString("FullDownloadTabTitle", resourceCulture);
            }
        }
        
        public static string FullDownloadTitle {
            get {
                return ResourceManager.GetString("FullDownloadTitle", resourceCulture);
            }
        }
        

        public static string FunctionalTestButtonText {
            get {
                return ResourceManager.GetString("FunctionalTestButtonText", resourceCulture);
            }
        }
        

        public static string FunctionTestHeaderText {
            get {
                return ResourceManager.GetString("FunctionTestHeaderText", resourceCulture);
            }
        }
        

        public static string FuntionTitle {
            get {
                return ResourceManager.GetString("FuntionTitle", resourceCulture);
            }
        }
        

        public static string GeneralDiagnosisMessage {
            get {
                return ResourceManager.GetString("GeneralDiagnosisMessage", resourceCulture);
            }
        }
        
        public static string HelpPage {
            get {
                return ResourceManager.GetString("HelpPage", resourceCulture);
            }
        }

        public static string HelpTitle {
            get {
                return ResourceManager.GetString("HelpTitle", resourceCulture);
            }
        }
        
        public static string HMIPNText {
            get {
                return ResourceManager.GetString("HMIPNText", resourceCulture);
            }
        }


        public static string HMIUpdateText {
            get {
                return ResourceManager.GetString("HMIUpdateText", resourceCulture);
            }
        }
        
        public static string HomeTitle {
            get {
                return ResourceManager.GetString("HomeTitle", resourceCulture);
            }
        }

        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        public static string InProgressText {
            get {
                return ResourceManager.GetString("InProgressText", resourceCulture);
            }
        }

        public static string InternetErrorMessageText {
            get {
                return ResourceManager.GetString("InternetErrorMessageText", resourceCulture);
            }
        }
        
        public static string InvalidBarcode {
            get {
                return ResourceManager.GetString("InvalidBarcode", resourceCulture);
            }
        }
        
        public static string InvalidModelNumber {
            get {
                return ResourceManager.GetString("InvalidModelNumber", resourceCulture);
            }
        }
        

        public static string InvalidSessionDescription {
            get {
                return ResourceManager.GetString("InvalidSessionDescription", resourceCulture);
            }
        }

        public static string JumpingTestTitle {
            get {
                return ResourceManager.GetString("JumpingTestTitle", resourceCulture);
            }
        }

        public static string LanguageTitle {
            get {
                return ResourceManager.GetString("LanguageTitle", resourceCulture);
            }
        }
        
        public static string LaterButtonText {
            get {
                return ResourceManager.GetString("LaterButtonText", resourceCulture);
            }
        }
        

        public static string LatestAcuPNText {
            get {
                return ResourceManager.GetString("LatestAcuPNText", resourceCulture);
            }
        }
        

        public static string LatestHmiPNText {
            get {
                return ResourceManager.GetString("LatestHmiPNText", resourceCulture);
            }
        }
        

        public static string LatestSFPartNoText {
            get {
                return ResourceManager.GetString("LatestSFPartNoText", resourceCulture);
            }
        }
        

        public static string LICENSE_AGREEMENT {
            get {
                return ResourceManager.GetString("LICENSE_AGREEMENT", resourceCulture);
            }
        }
        
        public static string LoadingLabelText {
            get {
                return ResourceManager.GetString("LoadingLabelText", resourceCulture);
            }
        }

        public static string LoginButtonText {
            get {
                return ResourceManager.GetString("LoginButtonText", resourceCulture);
            }
        }
        

        public static string LoginEmptyInputErrorMessage {
            get {
                return ResourceManager.GetString("LoginEmptyInputErrorMessage", resourceCulture);
            }
        }
        
        public static string LoginErrorMessage {
            get {
                return ResourceManager.GetString("LoginErrorMessage", resourceCulture);
            }
        }
        

        public static string LoginExceptionMessage {
            get {
                return ResourceManager.GetString("LoginExceptionMessage", resourceCulture);
            }
        }

        public static string LogoutText {
            get {
                return ResourceManager.GetString("LogoutText", resourceCulture);
            }
        }
        
        public static string MenuTitle {
            get {
                return ResourceManager.GetString("MenuTitle", resourceCulture);
            }
        }
        
        public static string ModelNumberTabTitle {
            get {
                return ResourceManager.GetString("ModelNumberTabTitle", resourceCulture);
            }
        }
        
        public static string ModelsTitle {
            get {
                return ResourceManager.GetString("ModelsTitle", resourceCulture);
            }
        }

        public static string ModelText {
            get {
                return ResourceManager.GetString("ModelText", resourceCulture);
            }
        }
        
        public static string Network {
            get {
                return ResourceManager.GetString("Network", resourceCulture);
            }
        }
        
        public static string NewVersionLabelText {
            get {
                return ResourceManager.GetString("NewVersionLabelText", resourceCulture);
            }
        }
        
        public static string NextButtonText {
            get {
                return ResourceManager.GetString("NextButtonText", resourceCulture);
            }
        }
        
        public static string NoData {
            get {
                return ResourceManager.GetString("NoData", resourceCulture);
            }
        }
        

        public static string NoDownloadData {
            get {
                return ResourceManager.GetString("NoDownloadData", resourceCulture);
            }
        }
        

        public static string NoModelAvailableInServerErrorMessage {
            get {
                return ResourceManager.GetString("NoModelAvailableInServerErrorMessage", resourceCulture);
            }
        }
        

        public static string NoModelFoundDataText {
            get {
                return ResourceManager.GetString("NoModelFoundDataText", resourceCulture);
            }
        }
        

        public static string NoModelNumberErrorMessage {
            get {
                return ResourceManager.GetString("NoModelNumberErrorMessage", resourceCulture);
            }
        }
        

        public static string NoModelsAvailableForDownloadErrorText {
            get {
                return ResourceManager.GetString("NoModelsAvailableForDownloadErrorText", resourceCulture);
            }
        }
        

        public static string Nooffaileddownloads {
            get {
                return ResourceManager.GetString("Nooffaileddownloads", resourceCulture);
            }
        }
        

        public static string Nooffilesdownloaded {
            get {
                return ResourceManager.GetString("Nooffilesdownloaded", resourceCulture);
            }
        }
        

        public static string NoResponseFromApplianceTextMessage {
            get {
                return ResourceManager.GetString("NoResponseFromApplianceTextMessage", resourceCulture);
            }
        }
        

        public static string Nosuchmodelnumberexists {
            get {
                return ResourceManager.GetString("Nosuchmodelnumberexists", resourceCulture);
            }
        }
        

        public static string NoUpdatesAvailable {
            get {
                return ResourceManager.GetString("NoUpdatesAvailable", resourceCulture);
            }
        }
        
        public static string NoValueString {
            get {
                return ResourceManager.GetString("NoValueString", resourceCulture);
            }
        }

        public static string OfTextDiagTestNumber {
            get {
                return ResourceManager.GetString("OfTextDiagTestNumber", resourceCulture);
            }
        }

        public static string OkButtonText {
            get {
                return ResourceManager.GetString("OkButtonText", resourceCulture);
            }
        }
        

        public static string OldVersionLabelText {
            get {
                return ResourceManager.GetString("OldVersionLabelText", resourceCulture);
            }
        }
        
        public static string OperationFailedText {
            get {
                return ResourceManager.GetString("OperationFailedText", resourceCulture);
            }
        }
        
        public static string OperationSuccessText {
            get {
                return ResourceManager.GetString("OperationSuccessText", resourceCulture);
            }
        }
        

        public static string PasswordPlaceHolderText {
            get {
                return ResourceManager.GetString("PasswordPlaceHolderText", resourceCulture);
            }
        }
        

        public static string Pleaseclicktodownoad {
            get {
                return ResourceManager.GetString("Pleaseclicktodownoad", resourceCulture);
            }
        }
        

        public static string PleaseConnectInternetText {
            get {
                return ResourceManager.GetString("PleaseConnectInternetText", resourceCulture);
            }
        }
        

        public static string PleasePlaceTheCodeInsideTheFrame {
            get {
                return ResourceManager.GetString("PleasePlaceTheCodeInsideTheFrame", resourceCulture);
            }
        }

        public static string PleaseSelectRegionTitle {
            get {
                return ResourceManager.GetString("PleaseSelectRegionTitle", resourceCulture);
            }
        }
        
        public static string PleaseWaitText {
            get {
                return ResourceManager.GetString("PleaseWaitText", resourceCulture);
            }
        }

        public static string ProductInfoHeaderText {
            get {
                return ResourceManager.GetString("ProductInfoHeaderText", resourceCulture);
            }
        }
        
        public static string ReadErrorButtonText {
            get {
                return ResourceManager.GetString("ReadErrorButtonText", resourceCulture);
            }
        }
        
        public static string ReadErrorHeaderText {
            get {
                return ResourceManager.GetString("ReadErrorHeaderText", resourceCulture);
            }
        }
        

        public static string RegionModelSerialNumberErrorMsg {
            get {
                return ResourceManager.GetString("RegionModelSerialNumberErrorMsg", resourceCulture);
            }
        }
        
        public static string RegionPickerTitle {
            get {
                return ResourceManager.GetString("RegionPickerTitle", resourceCulture);
            }
        }
        
        public static string RegionSelectionTitle {
            get {
                return ResourceManager.GetString("RegionSelectionTitle", resourceCulture);
            }
        }
        
        public static string RegionTitle {
            get {
                return ResourceManager.GetString("RegionTitle", resourceCulture);
            }
        }
        
        public static string RegionUpdate {
            get {
                return ResourceManager.GetString("RegionUpdate", resourceCulture);
            }
        }

        public static string ReleaseDateLabelText {
            get {
                return ResourceManager.GetString("ReleaseDateLabelText", resourceCulture);
            }
        }
        
        public static string RemembermeText {
            get {
                return ResourceManager.GetString("RemembermeText", resourceCulture);
            }
        }
        

        public static string RemoveModelNumber {
            get {
                return ResourceManager.GetString("RemoveModelNumber", resourceCulture);
            }
        }
        
        public static string ReportButtonText {
            get {
                return ResourceManager.GetString("ReportButtonText", resourceCulture);
            }
        }

        public static string ReportsTitle {
            get {
                return ResourceManager.GetString("ReportsTitle", resourceCulture);
            }
        }
        

        public static string RetryButtonText {
            get {
                return ResourceManager.GetString("RetryButtonText", resourceCulture);
            }
        }

        public static string ScanError {
            get {
                return ResourceManager.GetString("ScanError", resourceCulture);
            }
        }

        public static string ScannedValue {
            get {
                return ResourceManager.GetString("ScannedValue", resourceCulture);
            }
        }
        
        public static string SearchDiagStepsText {
            get {
                return ResourceManager.GetString("SearchDiagStepsText", resourceCulture);
            }
        }

        public static string SearchPlaceholder {
            get {
                return ResourceManager.GetString("SearchPlaceholder", resourceCulture);
            }
        }
        

        public static string SelectRegin {
            get {
                return ResourceManager.GetString("SelectRegin", resourceCulture);
            }
        }
        
        public static string SerialNumberEntryPlaceHolder {
            get {
                return ResourceManager.GetString("SerialNumberEntryPlaceHolder", resourceCulture);
            }
        }
        
        public static string SerialNumberInvalidMessage {
            get {
                return ResourceManager.GetString("SerialNumberInvalidMessage", resourceCulture);
            }
        }
        
        public static string ServerErrorText {
            get {
                return ResourceManager.GetString("ServerErrorText", resourceCulture);
            }
        }

        public static string ServerResponseFailMessage {
            get {
                return ResourceManager.GetString("ServerResponseFailMessage", resourceCulture);
            }
        }
        

        public static string ServiceModuleFirmwareDownloading {
            get {
                return ResourceManager.GetString("ServiceModuleFirmwareDownloading", resourceCulture);
            }
        }
        

        public static string ServiceModuleFirmwareFileUpdateCheck {
            get {
                return ResourceManager.GetString("ServiceModuleFirmwareFileUpdateCheck", resourceCulture);
            }
        }
        

        public static string ServiceModuleFirmwareUpdateTitle {
            get {
                return ResourceManager.GetString("ServiceModuleFirmwareUpdateTitle", resourceCulture);
            }
        }
        

        public static string ServiceModuleUpdateConfirmationMessage {
            get {
                return ResourceManager.GetString("ServiceModuleUpdateConfirmationMessage", resourceCulture);
            }
        }
        

        public static string ServiceModuleUpdateFailedMessage {
            get {
                return ResourceManager.GetString("ServiceModuleUpdateFailedMessage", resourceCulture);
            }
        }
        

        public static string ServiceModuleUpdatePleaseWaitMessage {
            get {
                return ResourceManager.GetString("ServiceModuleUpdatePleaseWaitMessage", resourceCulture);
            }
        }
        

        public static string Servicemoduleupdatesavailble {
            get {
                return ResourceManager.GetString("Servicemoduleupdatesavailble", resourceCulture);
            }
        }
        

        public static string ServiceModuleUpdateSuccessMessage {
            get {
                return ResourceManager.GetString("ServiceModuleUpdateSuccessMessage", resourceCulture);
            }
        }
        

        public static string ServiceModuleUpdateText {
            get {
                return ResourceManager.GetString("ServiceModuleUpdateText", resourceCulture);
            }
        }
        

        public static string SessionInvalidErrorMessage {
            get {
                return ResourceManager.GetString("SessionInvalidErrorMessage", resourceCulture);
            }
        }
        

        public static string SettingFileUpdateWithSamePartNumberMessage {
            get {
                return ResourceManager.GetString("SettingFileUpdateWithSamePartNumberMessage", resourceCulture);
            }
        }
        

        public static string SettingsFileUpdateAvailableLabel {
            get {
                return ResourceManager.GetString("SettingsFileUpdateAvailableLabel", resourceCulture);
            }
        }

        public static string SettingsTitle {
            get {
                return ResourceManager.GetString("SettingsTitle", resourceCulture);
            }
        }
        

        public static string SettingUpdateConfirmationMessage {
            get {
                return ResourceManager.GetString("SettingUpdateConfirmationMessage", resourceCulture);
            }
        }
        
        public static string SettingUpdateFailedText {
            get {
                return ResourceManager.GetString("SettingUpdateFailedText", resourceCulture);
            }
        }
        
        public static string SettingUpdateSuccessText {
            get {
                return ResourceManager.GetString("SettingUpdateSuccessText", resourceCulture);
            }
        }
        
        public static string SettingUpdateTitle {
            get {
                return ResourceManager.GetString("SettingUpdateTitle", resourceCulture);
            }
        }

        public static string SettingWillTakeEffectAfterApplicationRestart {
            get {
                return ResourceManager.GetString("SettingWillTakeEffectAfterApplicationRestart", resourceCulture);
            }
        }
        
        public static string SkipButtonText {
            get {
                return ResourceManager.GetString("SkipButtonText", resourceCulture);
            }
        }
        

        public static string Skipped {
            get {
                return ResourceManager.GetString("Skipped", resourceCulture);
            }
        }

        public static string SMDisconnectWhileFirmwareUpdateText {
            get {
                return ResourceManager.GetString("SMDisconnectWhileFirmwareUpdateText", resourceCulture);
            }
        }
        
        public static string StartButtonText {
            get {
                return ResourceManager.GetString("StartButtonText", resourceCulture);
            }
        }
        
        public static string SuccessButtonText {
            get {
                return ResourceManager.GetString("SuccessButtonText", resourceCulture);
            }
        }
        
        public static string SuccessModelsLabelText {
            get {
                return ResourceManager.GetString("SuccessModelsLabelText", resourceCulture);
            }
        }
        
        public static string Synchronizelabel {
            get {
                return ResourceManager.GetString("Synchronizelabel", resourceCulture);
            }
        }

        public static string TermsOfUseText {
            get {
                return ResourceManager.GetString("TermsOfUseText", resourceCulture);
            }
        }
        
        public static string TestFileParseErrorMessage {
            get {
                return ResourceManager.GetString("TestFileParseErrorMessage", resourceCulture);
            }
        }
        

        public static string TestReportSummaryHeaderText {
            get {
                return ResourceManager.GetString("TestReportSummaryHeaderText", resourceCulture);
            }
        }
        

        public static string TurnOnWifi {
            get {
                return ResourceManager.GetString("TurnOnWifi", resourceCulture);
            }
        }
        

        public static string UpdateApplianceDataFailedMessage {
            get {
                return ResourceManager.GetString("UpdateApplianceDataFailedMessage", resourceCulture);
            }
        }

        public static string UpdateApplianceDataSuccessMessage {
            get {
                return ResourceManager.GetString("UpdateApplianceDataSuccessMessage", resourceCulture);
            }
        }
        
        public static string UpdateButtonText {
            get {
                return ResourceManager.GetString("UpdateButtonText", resourceCulture);
            }
        }
        
        public static string UpdatedPartNumberText {
            get {
                return ResourceManager.GetString("UpdatedPartNumberText", resourceCulture);
            }
        }
        

        public static string UpdateNotAvailable {
            get {
                return ResourceManager.GetString("UpdateNotAvailable", resourceCulture);
            }
        }
        
        public static string UpdateRegion {
            get {
                return ResourceManager.GetString("UpdateRegion", resourceCulture);
            }
        }

        public static string UserInformation {
            get {
                return ResourceManager.GetString("UserInformation", resourceCulture);
            }
        }
        
        public static string UsernamePlaceHolderText {
            get {
                return ResourceManager.GetString("UsernamePlaceHolderText", resourceCulture);
            }
        }
        
        public static string VersionCode {
            get {
                return ResourceManager.GetString("VersionCode", resourceCulture);
            }
        }
        
        public static string VersionName {
            get {
                return ResourceManager.GetString("VersionName", resourceCulture);
            }
        }
        

        public static string WaitForDownload {
            get {
                return ResourceManager.GetString("WaitForDownload", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
    }
}
