/*
 * Tracks whether the device has a Wi-Fi connection and checks whether the server answers over
 * HTTP. RegisterConnectivityEvents hooks the Plugin.Connectivity type-change event and takes a
 * first reading. Each event then calls RefreshConnectionTypes, which stores the Wi-Fi flag under a
 * lock and calls the abstract ConnectionTypeChanged so a subclass can react. IsWifiConnection
 * reads that flag under the same lock. IsServerReachable does not use that state; it makes up to
 * three GET attempts against a ping URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

namespace ServiceApp.Core.Interface
{
    public abstract class NetworkServiceBase
    {
        /// <summary>
        /// Guards _isWifiConnection so that a read in IsWifiConnection does not interleave with an
        /// update from the connectivity event.
        /// </summary>
        readonly object theLock = new object();

        private bool _isWifiConnection;

        /// <summary>
        /// Upper bound for IsServerReachable; retryCount runs from 1 to 3.
        /// </summary>
        private readonly int _pingRetryCount = 3;

        /// <summary>
        /// Runs while theLock is held. A call to IsWifiConnection from an override on the same
        /// thread still succeeds, because Monitor locks are reentrant, and it sees the new value.
        /// </summary>
        public abstract void ConnectionTypeChanged();

        public void RegisterConnectivityEvents()
        {
            //for ensure the same event should not be fired frequently , this method first try to unregisted
            try
            {
                // Removing a handler that is not attached does nothing, so repeated calls to this
                // method still leave exactly one subscription.
                CrossConnectivity.Current.ConnectivityTypeChanged -= Current_ConnectivityTypeChanged;
            }
            catch (Exception UnregEx)
            {
                AppFactory.Resolve<ILoggerService>().LogError("Error while unregistering event.", UnregEx);
            }
            //now Register the Connectivity event
            try
            {
                CrossConnectivity.Current.ConnectivityTypeChanged += Current_ConnectivityTypeChanged;
               
                // Takes the first reading, so the flag is set before any change event fires.
                RefreshConnectionTypes();
            }
            catch (Exception RegEx)
            {
                AppFactory.Resolve<ILoggerService>().LogError("Error while Registering the event.", RegEx);

            }
        }

        private void Current_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            RefreshConnectionTypes();
        }

        public void RefreshConnectionTypes()
        {
            lock (theLock)
            {
                IEnumerable<ConnectionType> connections = CrossConnectivity.Current.ConnectionTypes;

                // Any Wi-Fi entry sets the flag: [Cellular, WiFi] gives true, and an empty list
                // gives false.
                _isWifiConnection = connections.Any(connectionType => connectionType == ConnectionType.WiFi);

                //notify those who are interested.
                ConnectionTypeChanged();

                AppFactory.Resolve<ILoggerService>().LogInfo("Connection changed. IsWifiConnection = " + _isWifiConnection);
            }
        }

        public bool IsWifiConnection()
        {
            lock (theLock)
            {
                return _isWifiConnection;
            }
        }

        public async Task<bool> IsServerReachable(bool isLoginCheck = false)
        {
            // isLoginCheck chooses which of the two ping URLs is probed.
            var pingUrl = isLoginCheck ? Constants.LoginPingUrl : Constants.DownloadPingUrl;
            int retryCount = 1;
            while (retryCount <= _pingRetryCount)
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // When the timeout expires, GetAsync throws, so the attempt lands in the
                        // catch and counts as failed.
                        client.Timeout = TimeSpan.FromSeconds(Settings.PingTimeout);
                        var response = await client.GetAsync(pingUrl);
                        if (response != null)
                        {
                            AppFactory.Resolve<ILoggerService>().LogInfo("response.IsSuccessStatusCode = " + response.IsSuccessStatusCode);

                            // A non-success status does not end the loop; it goes on to the next
                            // attempt without the 500 ms pause, which only follows an exception.
                            if (response.IsSuccessStatusCode)
                            {
                                return true;
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    await Task.Delay(500);
                    AppFactory.Resolve<ILoggerService>().LogError("IsServerReachable - Server timeout", ex);
                }
                retryCount++;

            }
            // Reached after three attempts with no success status; a server that answers 503 every
            // time yields false after three requests.
            return false;
        }
    }
}
