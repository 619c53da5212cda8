// Stand-in for Xam.Plugin.Connectivity (not served): the connection types of this machine's
// network interfaces that are up (wireless as WiFi, wired as Desktop), and their changes. The
// interface named by the host's environment variable WIFI_INTERFACE (such as lo, where a service
// module stand-in answers) stands for Wi-Fi.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public enum ConnectionType
    {
        Cellular,
        WiFi,
        Desktop,
        Wimax,
        Other,
        Bluetooth
    }

    public class ConnectivityTypeChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
        public IEnumerable<ConnectionType> ConnectionTypes { get; set; }
    }

    /// <summary>
    /// This interface offers only the connection types and their change event. The plugin's
    /// IConnectivity also has IsConnected, ConnectivityChanged and reachability checks, which code
    /// written against it cannot use here.
    /// </summary>
    public interface IConnectivity
    {
        IEnumerable<ConnectionType> ConnectionTypes { get; }
        event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        private class MachineConnectivity : IConnectivity
        {
            private EventHandler<ConnectivityTypeChangedEventArgs> changed;

            public IEnumerable<ConnectionType> ConnectionTypes =>
                NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && (n.NetworkInterfaceType != NetworkInterfaceType.Loopback || IsWifi(n)))
                    .Select(n => n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || IsWifi(n) ? ConnectionType.WiFi
                        : n.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? ConnectionType.Desktop : ConnectionType.Other)
                    .Distinct().ToList();

            private static bool IsWifi(NetworkInterface n) => n.Name == Environment.GetEnvironmentVariable("WIFI_INTERFACE");

            public event EventHandler<ConnectivityTypeChangedEventArgs> ConnectivityTypeChanged
            {
                add
                {
                    if (changed == null)
                    {
                        NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                    }
                    changed += value;
                }
                remove
                {
                    changed -= value;
                    if (changed == null)
                    {
                        NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
                    }
                }
            }

            private void OnNetworkAddressChanged(object sender, EventArgs e)
            {
                var types = ConnectionTypes;
                changed?.Invoke(this, new ConnectivityTypeChangedEventArgs { IsConnected = types.Any(), ConnectionTypes = types });
            }
        }
    }
}
