/*
 * Fixed values shared across the app: preference keys that AppFactory reads, database file names,
 * server endpoint URLs, file-type codes and names of value comparison types. The region URLs carry
 * a REGIONCODE token that the downloaders replace with a region before requesting. The URLs are
 * built once, from Settings, when the class first loads.
 */
using System.Text.RegularExpressions;

namespace ServiceApp.Core.Common
{
    public static class Constants
    {
        /// <summary>
        /// The regions, numbered as Region.RegionID in the static database.
        /// </summary>
        public enum RegionId
        {
            US = 1,
            APAC = 2,
            CSA = 3,
            EMEA = 4,
            JPN = 5
        }

        public const string TYPE_OF_ACTION_AA = "Automatic-Automatic";
        public const string TYPE_OF_ACTION_AM = "Automatic-Manual";
        public const string TYPE_OF_ACTION_AMA = "Automatic-MonitorAutomatic";
        public const string TYPE_OF_ACTION_AMM = "Automatic-MonitorManual";
        public const string TYPE_OF_ACTION_AMV = "Automatic-ManualVerification";
        public const string TYPE_OF_ACTION_AMAT = "Automatic-MonitorAutomatic-Touch";
        public const string TYPE_OF_ACTION_MMA = "Manual-MonitorAutomatic";
        public const string TYPE_OF_ACTION_MA = "Manual-Automatic";
        public const string TYPE_OF_ACTION_AAM = "Automatic-Automatic-Manual";
        /// <summary>
        /// Two-letter file-type codes; SMFirmwareDownloader passes ServiceModuleFileType to both
        /// the platform file deletion and the module download.
        /// </summary>
        public const string TestScriptFileType = "TS";
        public const string FlashFileType = "FW";
        public const string SettingFileType = "SF";
        public const string ServiceModuleFileType = "SM";
        public const string TIME_OUT = "SettingFileTimeout";
        public const string SuperNova = "NUCLEUS";

        /// <summary>
        /// Each URL is made from Settings.ServerUrl, with its Target segment filled from
        /// Settings.Target, once, when the class first loads, so a later change to either does not
        /// rebuild these strings.
        /// </summary>
        static string ServerUrl(string path) => (Settings.ServerUrl + path).Replace("<Target>", Settings.Target);

        public static readonly string LoginPingUrl = ServerUrl("ws5/ping");
        public static readonly string DownloadPingUrl = ServerUrl("ws3/ping");
        public static readonly string LoginUrl = ServerUrl("ws5/authenticate");
        public static readonly string LoginAPIKey = "<LOGIN_API_KEY>";
        public static readonly string DownloadAPIKey = "<DOWNLOAD_API_KEY>";
        /// <summary>
        /// RegionDownloader replaces REGIONCODE through RegionCodeString, so region "NAR" turns
        /// this into a URL ending in ws3/hash/regions/NAR.
        /// </summary>
        public static readonly string GetRegionHashUrl = ServerUrl("ws3/hash/regions/REGIONCODE");
        public static readonly string GetAllModelsHashUrl = ServerUrl("ws3/hash/regions/REGIONCODE/models");
        /// <summary>
        /// This and GetFileUrl yield the same string; both end with a slash, unlike the two region
        /// URLs above.
        /// </summary>
        public static readonly string GetModelStructureUrl = ServerUrl("ws3/hash/regions/REGIONCODE/models/");
        public static readonly string GetFileUrl = ServerUrl("ws3/hash/regions/REGIONCODE/models/");

        //Service Module URL.
        public static readonly string GetServiceModuleDetailsUrl = ServerUrl("ws3/servicemodule/details");
        public static readonly string GetServiceModuleFileUrl = ServerUrl("ws3/servicemodule/download");
        public static readonly string ServiceModuleFileFolder = "SM";

        public static readonly string TYPE_COMP_HEX = "HEX";
        public static readonly string TYPE_COMP_DEC = "DECIMAL";
        public static readonly string TYPE_COMP_ASC = "ASCII";
        public static readonly string TYPE_COMP_FLOAT = "FLOAT";
        public static readonly string TYPE_COMP_UINT8 = "UINT8";
        public static readonly string TYPE_COMP_UINT16 = "UINT16";
        public static readonly string TYPE_COMP_SINT16 = "SINT16";
        public static readonly string TYPE_COMP_BYTE = "BYTE";
        public static readonly string TYPE_COMP_DOUBLE = "DOUBLE";
        public static readonly string APP_DB = "gstStatic.db3";
        /// <summary>
        /// File name of the user database that AppFactory.GetDb opens through the platform
        /// service's local path.
        /// </summary>
        public static readonly string USER_DB = "PeltaRenSQLite.db3";
        public static readonly string LOCAL_DB = "ServiceApp";
        /// <summary>
        /// Preference keys looked up by AppFactory when it reads the EULA, login and login-date
        /// flags.
        /// </summary>
        public static readonly string EULA_SHOWED = "Eula";
        public static readonly string LOGIN_SCREEN = "Login";
        public static readonly string LOGIN_DATE = "LoginDate";
        public static readonly string VERSION_CODE = "AppVersionCode";
        public static readonly string REGION = "Region";
        public static readonly string TestFileFormat = "json";
        public static readonly string ContentTypeValue = "application/json";
        public static readonly string LoaderLoginColor = "#deb11a";
        public static readonly string LoaderDiagColor = "#deb11a";
        public static readonly string LoaderClearErrorColor = "#deb11a";
        public static readonly string ReadErrorCodeText = "Read Error Codes";
        public static readonly string ClearErrorCodeText = "Clear Error Codes";
        public static readonly byte requestSource = 7;
        /// <summary>
        /// Exact text compared with string.Equals when reading flags, so a stored "true" in lower
        /// case does not count as enabled.
        /// </summary>
        public static readonly string TRUE = "True";
        public static readonly string FALSE = "False";
        public static readonly int DemoStartPercent = 20;
        public static readonly string FirmwareBinFormate = ".bin";
        /// <summary>
        /// Matches only non-empty strings of ASCII letters and digits: "AB12" matches, while
        /// "AB-12" and "" do not.
        /// </summary>
        public static readonly Regex AlphaNumeriRegex = new Regex("^[0-9a-zA-Z]+$");
        public static byte NucleusPlatformACUTarget = 1;
        public static byte NucleusPlatformMHITarget = 4;
        public static readonly string Downloads = "Downloads";
        public static readonly string APIKeyName = "X-Peltaren-Client-ID";
        public static readonly string ServerSessionName = "Service-Session";
        /// <summary>
        /// Token replaced in the region URLs; this field is not readonly, and a different value
        /// would no longer match the text built into those URLs.
        /// </summary>
        public static string RegionCodeString = "REGIONCODE";
        /// <summary>
        /// Fallback name that SMFirmwareDownloader uses when the server's details carry a blank
        /// file name.
        /// </summary>
        public static string DefaultSMFirmwareFileName = "";
    }
}
