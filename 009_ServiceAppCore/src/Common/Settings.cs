namespace ServiceApp.Core.Common
{
    /// <summary>
    /// Settings.
    /// </summary>
    public static class Settings
    {
        public static bool UseMockScriptParser = false;
        public static bool UseMockServiceLib = false;
        public static readonly int PingTimeout = 10;
        public static readonly int DownloadServerTimeout = 60;
        public static readonly int LoginServerTimeout = 15;
        public static readonly int DefaultResponseTimeoutSeconds = 5;

        public static readonly int DownloadSMFirmwareTimeout = 100;
        /// <summary>
        /// These values are mutable rather than readonly, so they can be changed at runtime.
        /// </summary>
        public static int ServiceModuleConnectTimeout = 20;

        // Change to 120 seconds. SM firmware flashing takes around 100 seconds for VSI-2 device.Adding 20 extra seconds.
        public static int ServiceModuleFirmwareUpdateTimeout = 120;
        public static readonly int ACUFirmwareSuccessDelaySeconds = 15;
        public static readonly int ACUSettingsUpdateSuccessDelaySeconds = 2;

        /// <summary>
        /// This value is a short token compared or sent elsewhere, and it is not described here.
        /// </summary>
        public static readonly string Target = "svr";

        /// <summary>
        /// The web server of the login, region and model downloads, with its Target placeholder.
        /// The URLs of Constants are made from it when Constants is first used, so a host that
        /// points the app at another server sets it before that.
        /// </summary>
        public static string ServerUrl = "https://service-sw-<Target>.appliance-service.example/";
        public static bool IsLogWrite = true;

        /// <summary>
        /// The start of the local address on the service module's network: the broker is started
        /// on that address. A host off a device points it at this machine.
        /// </summary>
        public static string ServiceModuleAddressPrefix = "192.168.10";

        public static bool SimulateDeviceDisconnect = false;
        /// <summary>
        /// This is the delay in seconds used when a simulated disconnect is enabled.
        /// </summary>
        public static int SimulateDeviceDisconnectSeconds = 8;
    }
}
