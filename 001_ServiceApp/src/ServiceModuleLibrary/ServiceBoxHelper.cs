/*
 * Discovers and connects one ServiceBox through a ServiceBoxBroker. Scan tears down any earlier
 * broker and box, then starts a new broker on the first local address that matches the configured
 * prefix. The broker's collection-changed event stores each added box, subscribes to its connect
 * and disconnect events, and raises ServiceBoxCollectionChanged with the box's IP. Connect depends
 * on that stored box, so it must run after discovery. A disconnect forwards ClientDisConnected and
 * then disposes the broker and box, so the next Scan starts from scratch.
 */
using System;
using System.Threading.Tasks;
using ZalreLin.Packets;
using ServiceBoxLib;
using ZalreLin;
using ServiceApp.Core.Model;
using System.Collections.Specialized;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Common;
using System.Text;
using System.Collections.Generic;
using System.Net;
namespace ServiceModuleLibrary
{
    /// <summary>
    /// File contains servicebox API
    /// </summary>
    class ServiceBoxHelper: IServiceModuleComm, IServiceModHelper
    {
        #region Class Data Members
        /// <summary>
        /// Service box broker reference
        /// </summary>
        private ServiceBox _connectedBox;

        /// <summary>
        /// Service Module Broker reference
        /// </summary>
        private ServiceBoxBroker _serviceBoxbroker;
        #endregion

        #region Class Events
        /// <summary>
        /// These are raised from the stored box's own ClientConnected and ClientDisconnected
        /// handlers, with the original sender passed through.
        /// </summary>
        public event EventHandler ClientConnected;
        public event EventHandler ClientDisConnected;

        /// <summary>
        /// This event will be raised when servicebox is ready.
        /// </summary>
        public event EventHandler ServiceBoxCollectionChanged;

        #endregion

        #region Public method for uitls

        /// <summary>
        /// Returns null before a box is discovered and after Dispose.
        /// </summary>
        public object GetDevice()
        {
            return _connectedBox;
        }
        /// <summary>
        /// Get Connected ServiceBox IP Address.
        /// </summary>
        /// <returns> IP Address</returns>
        public string GetConnectedServiceBoxIPAddress()
        {
            // Returns null unless a box is stored and reports itself connected.
            if (_connectedBox != null && _connectedBox.IsConnected)
            {
                return _connectedBox.ServiceBoxInformation.IPAddress;
            }

            return null;
        }
        #endregion

        #region ServiceBox Communication

        /// <summary>
        /// Start the broker
        /// </summary>
        private async  Task<bool> StartBroker()
        {
            // Stays false unless a matching local address is found and Start and Scan complete
            // without throwing.
            bool connectionStatus = false;
            try
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("StartBroker(), Starting servicebox broker");
                _serviceBoxbroker = new ServiceBoxBroker();

                // The handler is attached before Start and Scan, so a box added during the scan
                // reaches ServiceBoxes_CollectionChanged.
                _serviceBoxbroker.ServiceBoxes.CollectionChanged += ServiceBoxes_CollectionChanged;

                AppFactory.Resolve<ILoggerService>().LogInfo("StartBroker(), Waiting for ServiceBoxes CollectionChanged Event from ServiceBox Lib...");

                // Get Connected Service Module IP Address to Scan.
                string serviceModuleIPAddress = GetConnectedServiceModuleIPAddress(Settings.ServiceModuleAddressPrefix);

                // Start the broker only if service module IP address is not empty.
                if (!string.IsNullOrEmpty(serviceModuleIPAddress))
                {

                    _serviceBoxbroker.Start(serviceModuleIPAddress);
                    // A true result means only that the broker started and scanned after fixed
                    // one-second pauses; the box itself arrives later through the
                    // collection-changed event.
                    await Task.Delay(1000);

                    // Do scan for Service module hardware.
                    _serviceBoxbroker.Scan(true);
                    await Task.Delay(1000);

                    connectionStatus = true;
                }
            }
            catch(Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("StartBroker() Exception, Failed to connect with Service Module : "+connectionStatus.ToString(), ex);
            }

            return connectionStatus;
           
        }


        /// <summary>
        /// Servicebox Scan.
        /// </summary>
        public async Task<bool> Scan()
        {
            // If the stored box reports connected, the method returns true without rescanning.
            if (IsConnected())
            {
                return true;
            }
            try
            {
                if (_serviceBoxbroker != null)
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("ServiceBoxHelper::Scan - _connectedBox Disconnected...Reconnecting");
                    // The handler is detached before Close, so the old broker's collection can no
                    // longer call into this instance.
                    _serviceBoxbroker.ServiceBoxes.CollectionChanged -= ServiceBoxes_CollectionChanged;
                    _serviceBoxbroker.Close();
                    _serviceBoxbroker = null;
                    if (_connectedBox != null)
                        _connectedBox.Dispose();
                    _connectedBox = null;
                }

                //Start broker to connect with Service Module again
                return await StartBroker();
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ServiceBoxHelper::Scan,  Exception", ex);
            }
            // Reached only when the teardown throws, because StartBroker catches its own
            // exceptions and returns false.
            return false;
        }

        /// <summary>
        /// This event will be raised when serviceboxes collection has changed
        /// (ie when the ServiceBox Connected to the system).
        /// </summary>
        private void ServiceBoxes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                // Only Add actions are handled, so a box removed from the collection stays stored
                // until Dispose.
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    // If several boxes arrive in one event, each overwrites _connectedBox, so the
                    // last one is kept. Every box still gets its own subscriptions and its own
                    // ServiceBoxCollectionChanged event.
                    foreach (ServiceBox box in e.NewItems)
                    {
                        _connectedBox = box;
                        // Blocks the event thread for 2 seconds per box before its IP is read.
                        Task.Delay(2000).Wait();
                        string _ipAddress = box.ServiceBoxInformation.IPAddress.ToString();
                        AppFactory.Resolve<ILoggerService>().LogInfo("ServiceBoxes_CollectionChanged(), Received ServiceBoxes CollectionChanged Event from ServiceBox Lib");

                        // Subscribe ServiceBox connect and disconnect event
                        _connectedBox.ClientConnected += _connectedBox_ClientConnected;
                        _connectedBox.ClientDisconnected += _connectedBox_ClientDisconnected;

                        // Subscribers receive plain EventArgs and must cast it to
                        // ServiceBoxCollectionEventArgs to read IpAddress.
                        ServiceBoxCollectionChanged?.Invoke(this, new ServiceBoxCollectionEventArgs()
                        {
                            IpAddress = _ipAddress
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ServiceBoxHelper::ServiceBoxes_CollectionChanged(),  Exception", ex);
            }
        }

        /// <summary>
        /// Servicebox connect
        /// </summary>
        public void Connect()
        {
            try
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("Connect(), Waiting for ServiceBox ClientConnected Event from ServiceBox Lib...");
                // If no box has been discovered, _connectedBox is null; the resulting exception is
                // caught and logged, so Connect never throws.
                _connectedBox.Connect();
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ServiceBoxHelper::Connect(),  Exception", ex);
            }
        }

        /// <summary>
        /// This event will be raised when serivcebox is connected.
        /// </summary>
        private void _connectedBox_ClientConnected(object sender, EventArgs e)
        {
            try
            {
                // ClientConnected is forwarded only when the sender reports connected, after a
                // blocking 2-second pause. A sender that is not a ServiceBox causes an exception,
                // which is logged.
                if ((sender as ServiceBox).IsConnected)
                {
                    Task.Delay(2000).Wait(); // Sleep, connected to hardware 
                    AppFactory.Resolve<ILoggerService>().LogInfo("Connect(), Received ServiceBox ClientConnected Event from ServiceBox Lib");
                    ClientConnected?.Invoke(sender, e);
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ServiceBoxHelper::_connectedBox_ClientConnected(), Exception", ex);
            }
        }

        public bool IsConnected()
        {
            if (_connectedBox != null)
            {
                return _connectedBox.IsConnected;
            }
            return false;
        }

        //Disconnected Event for servicemodule.
        private void _connectedBox_ClientDisconnected(object sender, EventArgs e)
        {
            try
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("ServiceBox Disconnected Event received from ServiceBox Lib!!!");
                // Subscribers run before Dispose, while the broker and box still exist; afterwards
                // IsConnected returns false and Scan rebuilds everything.
                ClientDisConnected?.Invoke(sender, e);


                //Flush the servicebox objects for re-connect.
                Dispose();
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("ServiceBoxHelper::_connectedBox_ClientDisconnected(), Exception", ex);
            }
        }

        #region Implementing IDisposable
        /// <summary>
        /// Detaches the handler, closes the broker, disposes the box and nulls both. A repeated
        /// call only logs.
        /// </summary>
        public void Dispose()
        {
            if (_serviceBoxbroker != null)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("Disposing serviceboxbroker objects!!!");
                _serviceBoxbroker.ServiceBoxes.CollectionChanged -= ServiceBoxes_CollectionChanged;
                _serviceBoxbroker.Close();
                _serviceBoxbroker = null;
            }

            AppFactory.Resolve<ILoggerService>().LogInfo("Disposing servicebox objects!!!");
            if (_connectedBox != null)
                _connectedBox.Dispose();
            _connectedBox = null;
        }
        #endregion

        /// <summary>
        /// The body is empty, so this method has no effect.
        /// </summary>
        public void SimulateDisConnect() { }

        #endregion


        public string GetFirmwareVersionDetails()
        {
            // Returns null when no box is stored.
            return _connectedBox?.GetServiceBoxVersion();
        }

        public bool UpdateServiceModFirmware(string crcValue, string url)
        {
            bool mStatus = false;
            if (_connectedBox != null && _connectedBox.IsConnected)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("Update ServiceModule Firmware - CRC value : " + crcValue + " Update URL : " + url);

                // crcValue is parsed as hexadecimal: "1A2B" gives 6699, and an eight-digit value
                // with the top bit set, such as "FFFFFFFF", gives -1. Text that is not valid hex
                // throws, because nothing here catches it.
                int crc = Convert.ToInt32(crcValue, 16);
                mStatus = _connectedBox.UpdateFirmware(crc, url);
            }

            AppFactory.Resolve<ILoggerService>().LogInfo("UpdateServiceModFirmware - Return value from servicebox Lib : " + mStatus.ToString());
            return mStatus;
        }

        /// <summary>
        /// Returns false on every path; the device's response is only logged. The two fixed pauses
        /// make the call block for about 2 seconds.
        /// </summary>
        public bool SendCommandDisableLowPowerMode()
        {
            try
            {
                Task.Delay(1000).Wait();

                const byte api = 0x00;
                const string disableLowPowerModeCommand = "{\"set-low-power\":0}";

                byte[] jsonData = Encoding.UTF8.GetBytes(disableLowPowerModeCommand);

                // The JSON is sent under API 0x00. If no box is stored, the null-conditional skips
                // the send and an empty result is logged.
                var responseStatus = _connectedBox?.SendCommand(api, jsonData, false, 200d);
                AppFactory.Resolve<ILoggerService>().LogInfo($"SendCommandDisableLowPowerMode() - SendCommand - Response Result : {responseStatus}");
                Task.Delay(1000).Wait();
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("SendCommandDisableLowPowerMode() - Send low power mode, Exception", ex);
            }
            return false;
        }

        private string GetConnectedServiceModuleIPAddress(string serviceModuleDafaultIP = "192.168.10")
        {
            List<IPAddress> ipAddressList = ServiceBoxBroker.GetLocalIPAddressList();

            string serviceModuleIP = string.Empty;
            foreach (IPAddress ip in ipAddressList)
            {
                string ipAddress = ip.ToString();
                AppFactory.Resolve<ILoggerService>().LogInfo("GetConnectedServiceModuleIPAddress(), List of IP from system : " + ipAddress);
                
                // Check if ip address started with default service module ip address.
                if (ipAddress.StartsWith(serviceModuleDafaultIP))
                {
                    AppFactory.Resolve<ILoggerService>().LogInfo("GetConnectedServiceModuleIPAddress(), Identified Service Module IP : " + ipAddress);
                    serviceModuleIP = ipAddress;
                }
            }

            return serviceModuleIP;
        }
    }
}
