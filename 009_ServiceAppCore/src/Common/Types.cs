/*
 * Declares the enums shared by the diagnostics flow: which diagnostic family runs, which feature
 * is in use, download and server-sync outcomes, page identifiers, information statuses and
 * per-test results. None of them sets explicit values, so each member's number is its position
 * counted from 0, and inserting or reordering members changes any number stored or compared
 * elsewhere.
 */
namespace ServiceApp.Core.Common
{
    /// <summary>
    /// Diag type.
    /// </summary>
    public enum DiagType
    {
        VSIDIAG,
        SUPERNOVADIAG
    }

    /// <summary>
    /// Diag functionality.
    /// </summary>
    public enum DiagFunctionality
    {
        Diagnosis,
        SettingFileUpdate,
        FirmwareFileUpdate,
        SettingProgress,
        FirmwareProgress,
        ServiceModuleUpdateProgress,
        ApplianceDataUpdate
    }

    public enum DownloadResultStatus
    {
        /// <summary>
        /// Being first, Success is the value of default(DownloadResultStatus).
        /// </summary>
        Success,
        AlreadyExists,
        ModelNotExistsInServer,
        NoModelInRegion,
        Updated,
        Failed,
        UnAuthorised,
        Cancelled,
        NoInternet
    }

    public enum ServerModelStatus
    {
        Insert,
        Update,
        Nochange,
        UnAuthorised,
        NoModelsInRegion,
        Error
    }

    public enum PageName
    {
        DiagPage,
        DeviceConnectionErrorPage,
        ReadErrorPage,
        DiagDeviceConnectionPage,
        DiagSequenceWelcomePage,
        DiagSequenceResultPage,
        UserInstructionPage,
        UserConfirmationPage,
        PropertyDisplayPage,
        TestReport,
        LoginPage,
        Eula,
        Home,
        InformationView,
        DiagHomePage,
        UpdateProgressPage,
        CommonBlankPage,
        ApplianceDataUpdatePage,
        AdvancedFeaturesPage,
        JumbingTestPage
    }

    public enum InfoStatus
    {
        ClearError,
        SettingFileUpdate,
        FirmwareFileUpdate,
        ApplianceDataUpdate,
        AutoScan
    }

    /// <summary>
    /// Test status.
    /// </summary>
    public enum TestStatus
    {
        /// <summary>
        /// Success is 0, so an unassigned TestStatus reads as Success.
        /// </summary>
        Success,
        Failed,
        Skipped
    }
}
