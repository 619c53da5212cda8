using System;

namespace ServiceApp.Core.Models.Enums
{
    // Member names go over the wire (StringEnumConverter, Enum.Parse of server strings): keep them.

    /// <summary>Distinct bits: the call filters test a set of states with HasFlag.</summary>
    [Flags]
    public enum ServiceCallState
    {
        CallUndefined = 0,
        CallOpen = 1,
        CallWaitingForCustomer = 2,
        CallInProcess = 4,
        CallClosed = 8,
        CallTransmitting = 16,
        CallDraft = 32,
        CallInMyValdano = 64,
        CallDeleted = 128
    }

    public enum ActionLogEntryType
    {
        Undefined,
        CaseCreated,
        CaseTaken,
        CaseAmended,
        CaseClosed,
        CloseRequest,
        CallbackRequest,
        ChatMessage,
        ChatMessageHandled,
        ChatAttachment,
        ChatAttachmentHandled,
        HmiError,
        ImageUploaded,
        VideoUploaded,
        MailSent,
        PhoneOut,
        Mission,
        MissionFeedbackPositive,
        MissionFeedbackNegative,
        PrFeedbackPositive,
        PrFeedbackNegative,
        OculavisSessionStarted,
        VisualAssistanceRequested,
        ServiceAppDecisionTreeUrl,
        SparePartOrder,
        TeleService
    }

    /// <summary>Functions a country has; CountrySettingsService combines them with |.</summary>
    [Flags]
    public enum CountryFunctions
    {
        None = 0,
        AllowChangingLanguage = 1,
        RequestVisualAssistance = 2,
        ShowDataUsageHint = 4,
        EnableShop = 8,
        ShowApplicationOptions = 16,
        ShowServiceAgreementInformation = 32,
        HideClosedCallsAfter30Days = 64,
        MaxTwoOpenCasesPer48Hours = 128,
        DisablePatternRecognition = 256,
        DisableOrderTabPatternRecognition = 512
    }

    /// <summary>Two-letter ISO region names.</summary>
    public enum Country
    {
        Unknown,
        AT, BG, BR, CA, CH, CN, CZ, DE, DK, ES, FR, GB, HK, ID, IT, JP, LI, MX, NL, PT, RO, SK, TH, TR, TW, US, VN
    }

    public enum ProductTechnology
    {
        Undefined,
        Laser,
        Punching,
        Combined,
        Bending,
        Software,
        Co2Laser,
        /// <summary>The application options spell Co2Laser this way: the same technology.</summary>
        CO2Laser = Co2Laser,
        DoubleCO2Laser,
        SolidStateLaser,
        MarkingLaser,
        LongPulsedLaser,
        NdYagLaser,
        AquaCut,
        Shear,
        Automation,
        LaserCutting2D,
        LaserCutting3D,
        Printing3D,
        Cooler,
        DiodeLaser,
        DiskLaser,
        FiberLaser,
        PulsedLaser,
        ShortPulsedLaser,
        Welding,
        StorageSystem,
        LaserTubeCutting,
        Electronics
    }

    public enum CallStateFilterEnum
    {
        All,
        Active,
        Open,
        Transmitting,
        InProcess,
        WaitingForCustomer,
        CallClosed,
        Predictive
    }

    public enum ServiceCallType
    {
        Undefined,
        Request,
        Software,
        SoftwareIncident,
        Clarification,
        ClarificationAppointment,
        ClarificationEngineering,
        Maintenance,
        Miscellaneous,
        Order
    }

    /// <summary>Where a machine's error numbers come from; each has its own number format. The default is no
    /// source: ErrorNumberService reads it as "no format matched" and ErrorNumberRequest leaves it out.</summary>
    public enum ErrorSource
    {
        Undefined,
        MMC,
        TruControl,
        AM_HMI,
        AM_DESKTOP,
        AM_TITP
    }

    /// <summary>Names of the overlay icons of a call's state (used through nameof).</summary>
    public enum IconStateOverlay
    {
        CallDraft,
        CallTransmitted,
        CallTransmissionFailed,
        CallInProcess,
        CallWaitingForCustomer,
        CallClosed,
        CallPredictive,
        CallChatMessage,
        CallPendingMediaUpload,
        VisualAssistance
    }

    /// <summary>Mission types of appointments and reports; Undefined shows all.</summary>
    public enum AssignmentTypeFilter
    {
        Undefined,
        RW,
        WA,
        RP
    }

    public enum CustomerInfoType
    {
        NoInfo,
        DisruptionInfo,
        GeneralInfo,
        MarketingInfo
    }

    public enum UserRole
    {
        Unknown,
        ServiceRead,
        ServiceFull
    }

    public enum MyValdanoType
    {
        None,
        Global
    }

    public enum MediaType
    {
        Undefined,
        None,
        Image,
        Video
    }

    /// <summary>Undefined is the "nothing chosen yet" of a new logbook entry.</summary>
    public enum LogbookEventType
    {
        Undefined,
        Event,
        Info,
        Order,
        Other
    }

    public enum ValidationType
    {
        Email,
        Phone,
        ErrorNumber
    }

    public enum UploadCellular
    {
        Cancel,
        Yes,
        No,
        Always
    }

    public enum UploadMedia
    {
        Cancel,
        Yes,
        No
    }

    public enum SisErrorCode
    {
        Undefined,
        CannotCreateCaseForBlockedCustomer,
        EquipmentDoesNotExist
    }

    public enum MissionRating
    {
        Good,
        Bad
    }

    public enum TechnicalGuideRating
    {
        Good,
        Bad
    }

    /// <summary>The push service a device token belongs to.</summary>
    public enum PushMessageServiceType
    {
        Fcm,
        Apns
    }
}
