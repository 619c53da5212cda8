/*
 * Simulates finding and connecting a service box without a network. Scan waits 3 seconds, raises
 * ServiceBoxCollectionChanged with a fixed address and marks the helper connected; Connect and
 * SimulateDisConnect return at once and raise ClientConnected or ClientDisConnected later on a
 * thread-pool task. Events are invoked without a null check, so handlers must be attached before
 * these delays end. The _isConnected flag is the only shared state: Scan sets it and Close clears
 * it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ZalreLin.Packets;
namespace ServiceModuleLibrary
{
    /// <summary>
    /// Mock service box helper
    /// </summary>
    internal class MockServiceBoxHelper : IServiceModuleComm, IServiceModHelper
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="T:ServiceModuleLibrary.MockServiceBoxHelper"/> class.
        /// </summary>
        public MockServiceBoxHelper()
        {
            // Starting the broker here only writes a log line; no listener is opened.
            startBroker();
        }

        #endregion
        /// <summary>        
        /// Client Connected event
        /// </summary>
        public event EventHandler ClientConnected;

        /// <summary>        
        /// Client Disconnect event
        /// </summary>
        public event EventHandler ClientDisConnected;

        #region IServiceModuleComm implementation
        const string _tag = "MockServiceLib";
        /// <summary>
        /// True only after SimulateScan finishes and until Close; Connect and the disconnect
        /// simulation leave it unchanged.
        /// </summary>
        private bool _isConnected;
        private CancellationTokenSource _cts;
        public void Close()
        {
            _isConnected = false;
        }

        public void Connect()
        {
            // Returns immediately; ClientConnected fires about one second later on a thread-pool
            // thread, so handlers that touch UI must switch threads themselves.
            Task.Run(async () => await SimulateConnect());
        }

        /// <summary>
        /// Simulates service module device disconnection.
        /// </summary>
        public void SimulateDisConnect()
        {
            Task.Run(async () => await DisConnect());
        }
        
        /// <summary>
        /// Disconnect Service module device
        /// </summary>
        private async Task DisConnect()
        {
            // The delay length comes from Settings.SimulateDeviceDisconnectSeconds.
            await DelayTask(Settings.SimulateDeviceDisconnectSeconds);
            SimulatorLog("Raising ClientDisConnected event.");
            // With no subscriber this throws inside the background task, not in the caller of
            // SimulateDisConnect.
            ClientDisConnected(this, new EventArgs());
        }

        private async Task SimulateConnect()
        {
            await DelayTask(1);
            SimulatorLog("Raising ClientConnected event.");
            ClientConnected(this, new EventArgs());
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Starts the mock broker.
        /// </summary>
        private void startBroker()
        {
            SimulatorLog("Starting Broker.");
        }

        /// <summary>
        /// Event raised when collection of service box changed.
        /// </summary>
        public event EventHandler ServiceBoxCollectionChanged;

        /// <summary>
        /// Scan service modules in the environment
        /// </summary>
        public async Task<bool> Scan()
        {
            // Dispose only logs, so calling it before each scan does not reset _isConnected or any
            // events.
            Dispose();
            SimulatorLog("Starting Scan");
            return await SimulateScan();
        }

        private async Task<bool> SimulateScan()
        {
            await DelayTask(3);
            string ipAddress = "192.168.2.1";
            SimulatorLog("Raising ServiceBoxCollectionChanged event.");
            // Unlike the connect events, this runs in the awaited path, so a missing handler
            // throws back to the caller of Scan.
            ServiceBoxCollectionChanged(this, new ServiceBoxCollectionEventArgs { IpAddress = ipAddress });
            _isConnected = true;
            return true;
        }

        /// <summary>
        /// Converts whole seconds to a delay, e.g. 3 becomes 3000 ms.
        /// </summary>
        private async Task DelayTask(int seconds)
        {
            await Task.Delay(TimeSpan.FromSeconds(seconds));
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        #endregion

        #region IServiceModHelper implementation

        /// <summary>
        /// Log simulator messages
        /// </summary>
        /// <param name="message">Message.</param>
        private void SimulatorLog(string message)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo(_tag + " : " + message);
        }

        public object GetDevice()
        {
            // The mock has no device object, so callers always receive null.
            return null;
        }

        public void Dispose()
        {
            SimulatorLog("Calling dispose function.");
        }
        #endregion

        #region IServiceModuleComm implementation

        public string GetFirmwareVersionDetails()
        {
            return "10.0.0";
        }

        /// <summary>
        /// Reports success without using the CRC or URL.
        /// </summary>
        public bool UpdateServiceModFirmware(string crcValue, string url)
        {
            return true;
        }

        public string GetConnectedServiceBoxIPAddress()
        {
            // Same fixed address that SimulateScan reports in its event.
            return "192.168.2.1";
        }

        public bool SendCommandDisableLowPowerMode()
        {
            return true;
        }

		#endregion
	}
}
