using System;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    /// <summary>
    /// To make the connection with Service Module
    /// </summary>
    public interface IServiceModuleComm : IServiceModHelper
    {
        /// <summary>
        /// Raised when the set of found service modules changes during a scan.
        /// </summary>
        event EventHandler ServiceBoxCollectionChanged;

        event EventHandler ClientConnected;

        event EventHandler ClientDisConnected;

        /// <summary>
        /// Returns the platform device object, so callers must cast it.
        /// </summary>
        object GetDevice();
        /// <summary>
        /// To create the Scanner and start scanning
        /// </summary>
        /// <returns></returns>
        Task<bool> Scan();

        /// <summary>
        /// To connect to a particular device
        /// </summary>
        void Connect();

        /// <summary>
        /// To check the current connection status
        /// </summary>
        /// <returns></returns>
        bool IsConnected();

        /// <summary>
        /// For Simulation mode
        /// </summary>
        void SimulateDisConnect();

        string GetFirmwareVersionDetails();

        /// <summary>
        /// Returns false when the update request is not accepted.
        /// </summary>
        bool UpdateServiceModFirmware(string crcValue, string url);

        string GetConnectedServiceBoxIPAddress();

        bool SendCommandDisableLowPowerMode();

    }
}
