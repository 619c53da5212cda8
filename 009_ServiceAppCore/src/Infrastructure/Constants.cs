/*
 * Gathers the app's compile-time values in one static class with nested groups. These cover the
 * API version and client type, input and media limits, endpoint paths by area, keys for settings
 * and token storage, server error strings, file endings, MIME types, cache lifetimes, help
 * template names and image compression levels. Every member is a const or a nested static class of
 * consts, so there is no state and no call order. Each value is copied into calling code at
 * compile time, so a change only takes effect in assemblies rebuilt against it.
 */
using System;

namespace ServiceApp.Core.Infrastructure
{
    public static class Constants
    {
        #region API Constants

        public static class ApiConfig
        {
            public const string Version = "4.18";

            public const string ClientType = "ServiceApp";
        }

        #endregion

        #region Business Constants

        public const int TitleMaxLength = 255;
        public const int DescriptionMaxLength = 5000;
        /// <summary>
        /// Alias for DescriptionMaxLength, so it always equals 5000 and follows any change made to
        /// that constant.
        /// </summary>
        public const int TEXT_FIELD_MAXLENGTH = DescriptionMaxLength;
        public const int MaxNumberOfAttachments = 3;

        public const int VisualAssistanceTimeFrame = 60;

        public const int SolutionGuideDaysFrame = 14;

        /// <summary>
        /// The video limits are 30 seconds, 40,000,000 bytes (decimal, about 38.1 MiB), a 720
        /// height and a 3,000,000 bit rate. If that rate is bits per second, a full 30-second clip
        /// carries about 3,000,000 × 30 / 8 = 11,250,000 bytes of video, well under the size cap.
        /// </summary>
        public const int MaxVideoLengthInSeconds = 30;
        public const int MaxVideoFileSizeInBytes = 40000000; // 40 MB
        public const int MaxVideoResolution = 720; // Videos are taken with a max height of 720
        public const int MaxVideoBitRate = 3000000;

        /// <summary>
        /// Full culture name and its two-letter language code; the code must stay the language part
        /// of the name, en of en-US, if either is changed.
        /// </summary>
        public const string FallbackCultureName = "en-US";
        public const string FallbackCultureCode = "en";

        public const string DefaultImage = "default_image";

        /// <summary>
        /// Allowed characters for OAuth PKCE code verifiers, the unreserved URI set that needs no
        /// percent-encoding: 66 in total, made of 4 symbols, 26 upper-case letters, 26 lower-case
        /// letters and 10 digits.
        /// </summary>
        public const string OAuthCodeVerificationCharacters =
            "-._~ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static class CountrySettings
        {
            // Callback/ and CAIIC
            public const int NumberOfDaysToShowClosedCalls = 30;

            // Callback
            public const int MaxTwoOpenCasesPer48Hours = 48;

            // Callback
            public const int MaxTwoOpenCasesPer48HoursCounterModifier = 1;
        }

        #endregion

        #region Crashes and Analytics

        public static class Push
        {
            public static class Data
            {
                // ID for extracting write permissions for a service call from push data
                public const string ServiceCallId = "ServiceCallId";

                // equipment 
                public const string EquipmentId = "EquipmentNumber";

                public const string Badge = "Badge";
                public const string Flags = "Flags";
            }

            public static class Flag
            {
                // Flag for enabling oculavis sessions
                public const string OculavisSessionStarted = "OculavisSessionStarted";
            }

            public const int MaxFirebaseTimeout = 10000;
        }
        
        public static class ServiceReport
        {
            // Filename for service report inventories
            public const string FileName = "ServiceReport";
        }

        #endregion

        #region Requests

        /// <summary>
        /// Every value keeps literal double quotes around its text, so it only equals text that
        /// still has them, such as a JSON string body read raw. An already deserialized string
        /// without quotes would not match. Casing differs between entries and must be kept exactly
        /// as written.
        /// </summary>
        public static class ResponseException
        {
            // Client is too old, client update required
            public const string ClientUpdateRequired = "\"CLIENT_UPDATE_REQUIRED\"";

            // User wanted to create a request but is not from germany
            public const string NotAvailableForCountry = "\"SERVICE_NOT_AVAILABLE_FOR_THIS_COUNTRY\"";

            // Wrong username or password
            public const string InvalidCredentials = "\"invalid credentials\"";

            // The user given in the API key is unknown
            public const string InvalidEffectiveUser = "\"UserSimulationDenied\"";

            // The machine selection is true but we are not allowed
            public const string NotAllowedOci = "\"Not allowed for OCI\"";

            // Not allowed for MyValdano account
            public const string NotAllowedMyValdano = "\"MyVALDANOAccessDenied\"";

            // No customer data exist
            public const string NoCustomerData = "\"NoCustomer\"";

            // Customer is in compliance lock
            public const string ComplianceLock = "\"CustomerComplianceLock\"";

            // Creating a new case was denied because a callback already exists
            public const string TooManyCallbacks = "\"A callback already exists. Please wait until it is closed to create a new one.\"";

            // User is not verified in MyValdano and service app is therefore blocked
            public const string UserNotApproved = "\"MyVALDANOApproval\"";

            // User did not confirm their mail address
            public const string MailUnconfirmed = "\"MyVALDANOMailUnconfirmed\"";
        }

        /// <summary>
        /// Endings include the leading dot, so a base name plus an ending gives a full file name,
        /// e.g. ServiceReport + .html = ServiceReport.html.
        /// </summary>
        public static class FileEnding
        {
            public const string Image = ".jpg";
            public const string Video = ".mp4";
            public const string Html = ".html";
        }

        /// <summary>
        /// MIME types for the same media as FileEnding: .jpg pairs with image/jpeg and .mp4 with
        /// video/mp4, while OctetStream is the generic binary type.
        /// </summary>
        public static class MimeType
        {
            public const string Jpg = "image/jpeg";
            public const string Mp4 = "video/mp4";
            public const string Json = "application/json";
            public const string OctetStream = "application/octet-stream";
        }

        /// <summary>
        /// Fixed numeric error type ids; Software is the only negative one (-100), and the others
        /// rise from 50 to 190.
        /// </summary>
        public static class ErrorType
        {
            public const int Software = -100;
            public const int Clarification = 50;
            public const int Programming = 80;
            public const int Order = 140;
            public const int Predictive = 190;
        }

        public static class FileTemplate
        {
            public const string ServiceCallDraft = "draft.json";
        }

        #endregion

        /// <summary>
        /// Endpoint paths grouped by area. A group's name does not always match its path segment:
        /// PatternRecognition.GetMaterialUsage uses /equipment/ and GetShopUrlForMatNo uses
        /// /article/. Search by path when tracing a server call.
        /// </summary>
        public static class Request
        {
            public static class Appointment
            {
                public const string FindItems = "/appointment/findmissionitems";
                public const string FindMission = "/appointment/findmissionbyid";
                public const string SendFeedback = "/appointment/sendfeedback";
            }

            public static class Document
            {
                public const string GetDocumentsForMachine = "/document/getdocumentsformachine";
                public const string GetDocumentsForMission = "/document/getdocumentsformission";
                public const string DownloadDocument = "/document/downloaddocument";
            }

            /// <summary>
            /// Header name string; it equals the TbdbToken property name on ISession.
            /// </summary>
            public static class Headers
            {
                public const string TbdbToken = "TbdbToken";
            }

            public static class MachineLogbook
            {
                public const string CreateEntry = "/machinelogbook/createentry";
                public const string EntriesForEquipment = "/machinelogbook/entriesformachine";
                public const string AddAttachment = "/machinelogbook/addattachment";
                public const string DownloadAttachment = "/machinelogbook/downloadattachment";
            }

            /// <summary>
            /// Logout sits under /oidc/ while Authorize and Token sit under /oauth2/.
            /// </summary>
            public static class OAuth2
            {
                public const string Authorize = "/oauth2/authorize";
                public const string Token = "/oauth2/token";
                public const string Logout = "/oidc/logout";
            }

            public static class PatternRecognition
            {
                public const string GetPartsForCategoryId = "/patternrecognition/getpartsforcategoryid";
                public const string GetSparesInfoForMatNos = "/patternrecognition/getsparesinfoformaterialnumbers";
                public const string GetCategoriesForMatNo = "/patternrecognition/getcategoriesformaterialnumber";
                public const string GetLocalizedCategories = "/patternrecognition/getlocalizedcategories";
                public const string GetMaterialUsage = "/equipment/getmaterialusage";
                public const string GetShopUrlForMatNo = "/article/getshopurl";
            }

            /// <summary>
            /// Several names differ from their paths: GetCalls is /getcases, CreateCall
            /// /createcase, DeleteRequest /deletecase and GetErrorTypes /getnotificationtypes.
            /// </summary>
            public static class ServiceCall
            {
                public const string GetProducts = "/servicecall/getproducts";
                public const string GetSoftware = "/servicecall/getsoftware";
                public const string GetCalls = "/servicecall/getcases";
                public const string CreateCall = "/servicecall/createcase";
                public const string CreateCallback = "/servicecall/createcallback";
                public const string DeleteRequest = "/servicecall/deletecase";
                public const string CloseRequest = "/servicecall/closerequest";
                public const string AmendCase = "/servicecall/amendcase";
                public const string RequestVisualAssistance = "/servicecall/requestassistance";
                public const string AddErrorNumbers = "/servicecall/adderrornumbers";
                public const string GetErrorTypes = "/servicecall/getnotificationtypes";
                public const string UploadMedia = "/servicecall/uploadmedia";
                public const string RegisterForPush = "/servicecall/registerforpushnotification";
                public const string UnregisterForPush = "/servicecall/unregisterforpushnotification";
                public const string GetDocumentForActionLogEntry = "/servicecall/getdocumentforactionlogentry";
                public const string UpdateActionLogEntryType = "/servicecall/updateactionlogentrytype";
                public const string IsAvailableForCountry = "/servicecall/isserviceappavailableforcountry";
                public const string SetServiceAppFlag = "/servicecall/setserviceappflagforcustomer";
                public const string GetMissionForActionLogEntry = "/servicecall/getmissionforactionlogentry";
                public const string GetApplicationOptions = "/servicecall/getapplicationtopicoptions";
            }

            public static class SparePartsOrder
            {
                public const string GetSparePartsOrder = "/sparepartorder/getsparepartorder";
            }

            public static class TechnicalGuide
            {
                public const string GetAllForCase = "/technicalguide/getallforcase";
                public const string GetGuideFile = "/technicalguide/getguidefile";
                public const string SendFeedback = "/technicalguide/sendfeedback";
            }

            public static class User
            {
                public const string CreateTicket = "/user/createticket";
                public const string GetUserDetails = "/user/getuserdetails";
                public const string GetCountryConfiguration = "/user/getcountryconfiguration";
                public const string GetPreferredMachines = "user/getpreferredmachines";
                public const string SetPreferredMachines = "user/setpreferredmachines";
                public const string ActivatePreferredMachines = "user/setpreferredmachinesactive";
                public const string PreferredMachinesActive = "user/getpreferredmachinesactive";
            }
        }

        #region Db Constants

        /// <summary>
        /// Status and salutation values stored as strings; salutation is a code, 1 for female and 2
        /// for male, not a word.
        /// </summary>
        public static class Database
        {
            public const string UserStatusActivated = "Activated";
            public const string UserStatusConfirmed = "Confirmed";

            public const string UserSalutationFemale = "1";
            public const string UserSalutationMale = "2";
        }

        #endregion

        #region Cache Configuration

        /// <summary>
        /// Per-entity cache lifetimes in the unit noted inside the class: 30 for error types,
        /// products and software, 60 for disruption info and 120 for application options.
        /// </summary>
        public static class CacheExpiration
        {
            // days
            public const int ErrorTypes = 30;
            public const int Products = 30;
            public const int Software = 30;
            public const int DisruptionInfo = 60;
            public const int ApplicationOptions = 120;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Key names for the settings store. Values already saved on a device are found only
        /// through the exact key string, so changing a string loses them. PendingMediaUploads uses
        /// the string PendingImageUploads. MigrationVersionKey holds only a key name, while
        /// MigrationVersion at the end of this class holds a number.
        /// </summary>
        public static class Settings
        {
            public const string PendingMediaUploads = "PendingImageUploads";
            public const string CustomerCountry = "CustomerCountry";
            public const string CustomerLanguage = "CustomerLanguage";
            public const string ErrorTypesCountry = "ErrorTypesCountry";
            public const string MachineSelection = "MachineSelection";
            public const string MachineFilterIsDisabled = "MachineFilterIsDisabled";
            public const string MigrationVersionKey = "MigrationVersion";
            public const string ServiceAppFlagIsSet = "ServiceAppFlagIsSet";
            public const string AlwaysUploadMedia = "AlwaysUploadMedia";
            public const string SkipPatternRecognitionTipsPage = "SkipPatternRecognitionTipsPage";
            public const string IgnoreUpdateInfo = "IgnoreUpdateInfo";
            public const string LastVersionUpdateInfoCheck = "LastVersionUpdateInfoCheck";
            public const string LastLoggedInUserName = "LastLoggedInUserName";
            public const string LastLoggedInUserCountry = "LastLoggedInUserCountry";
            public const string PrivacyPolicyAccepted = "PrivacyPolicyAccepted";
            public const string LastLoggedInUserRoles = "LastLoggedInUserRoles";
        }

        #endregion

        #region Technical Guide

        public static class TechnicalGuides
        {
            // 60 minutes of timespan to prompt for feedback for teh technical guide
            public const int RequireFeedbackTimespan = 60;

            // All technical guides for a case are downloaded here
            public const string Folder = nameof(TechnicalGuides);

            // Actual filename for a technical guide
            public const string FileName = "technical_guide.html";

            // Disclaimers differ in their language, take placeholder charactere for inserting the language code
            public const string DisclaimerFile = "technical_guide_disclaimer_{0}.html";
        }

        #endregion

        #region Helper Templates

        /// <summary>
        /// Base names of the helper templates for tutorial, FAQ, privacy policy and legal notice,
        /// given without a file ending.
        /// </summary>
        public static class HelperTemplate
        {
            public const string AssistanceInfo = "tva_tutorial";
            public const string Faq = "service_app_faq";
            public const string PrivacyPolicy = "service_app_privacy_policy";
            public const string LegalNotice = "service_app_legal_notice";
        }

        #endregion

        #region Urls

        public static class Urls
        {
            public const string ArticleImageUrl =
                "https://www.vendor.example/filestorage/ServiceApp/PatternRecognition/Article/Mobile/";

            public const string OAuthRedirectUrl = "com.valdano.serviceapp://authorize";

            public static class StoreUrl
            {
                /// <summary>
                /// {0} fills the id query parameter, e.g. via string.Format.
                /// </summary>
                public const string Android = "https://play.google.com/store/apps/details?id={0}";
                public const string Ios = "itms-apps://itunes.apple.com/app/valdano-service-app/id1102713419";
                public const string China = "https://vendor.example/index.php?id=6244&amp;L=30";
            }
        }

        #endregion

        #region Texts

        public static class Texts
        {
            /// <summary>
            /// German text kept as a literal here, not taken from localized resources.
            /// </summary>
            public const string NyrisNoCategoryInformation = "keine Angabe";

            /// <summary>
            /// The {0} placeholder must be filled by string.Format before the text is used.
            /// </summary>
            public const string Copyright = "© {0} VALDANO";
        }

        #endregion

        #region Tokens

        /// <summary>
        /// nameof makes each value equal its own name, e.g. OAuthToken is the string OAuthToken.
        /// Renaming a constant therefore changes its storage key, and values saved under the old
        /// name are no longer found.
        /// </summary>
        public static class TokenKeys
        {
            public const string OAuthRefreshToken = nameof(OAuthRefreshToken);
            public const string OAuthToken = nameof(OAuthToken);
            public const string OAuthTokenExpiry = nameof(OAuthTokenExpiry);
            public const string OAuthIdToken = nameof(OAuthIdToken);
            public const string DeviceId = nameof(DeviceId);
        }

        #endregion

        #region Resources

        /// <summary>
        /// Image compression settings; Jpeg 85 sits on the usual 0 to 100 quality scale.
        /// </summary>
        public static class CompressionQuality
        {
            public const int Jpeg = 85;
            public const int Png = 5;
        }

        #endregion Resources

        /// <summary>
        /// Current migration level as a plain number; Settings.MigrationVersionKey is only the name
        /// of the setting, not this value.
        /// </summary>
        public const int MigrationVersion = 3;
    }
}
