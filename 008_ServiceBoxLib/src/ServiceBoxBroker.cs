/*
 * Runs a local MQTT broker and a UDP listener together to find devices and bind them to their MQTT
 * connections. Scan sends "hello" to the devices' UDP port. Replies that carry a valid MAC become
 * ServiceBox entries, keyed by source IP. When an MQTT client connects, it is matched to an entry
 * by IP, or by IP and port, or gets a new entry, and is handed over through SetMqttClient.
 * Start(timeout) tries each local IPv4 address until a box appears, and Close stops the broker and
 * listener, disposes every box and empties the collection. The network helpers derive broadcast,
 * gateway and subnet addresses for the chosen local interface.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Collections.Specialized;
using uPLibrary.Networking.M2Mqtt;
using ServiceBoxLib.Packets;
using uPLibrary.Networking.M2Mqtt.Messages;
using ZalreLin.Utilities.Logger;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Linq;

namespace ServiceBoxLib
{
    public class ServiceBoxBroker
    {
        private MqttBroker mqttBroker;
        private UdpClient udpListener;
        private Task udpListenerTask;
        private bool isRunning;
        /// <summary>
        /// One entry per device. Entries are added from UDP replies and MQTT connections, and
        /// cleared by Close.
        /// </summary>
        private ObservableCollection<ServiceBox> serviceboxes;
        private ILogger logger;
        private IPAddress localIP;
        /// <summary>
        /// Guards adding boxes and the iteration in SetLogger.
        /// </summary>
        private object serviceboxlock = new object();
        public ObservableCollection<ServiceBox> ServiceBoxes
        {
            get
            {
                // The lock covers only reading the field; callers enumerate the returned
                // collection outside it.
                lock (serviceboxlock)
                {
                    return this.serviceboxes;
                }
            }
        }
        public ServiceBoxBroker()
        {
            this.mqttBroker = new MqttBroker();
            this.serviceboxes = new ObservableCollection<ServiceBox>();
        }
        public void SetLogger(ILogger logger)
        {
            this.logger = logger;
            if (logger != null)
            {
                // M2Mqtt tracing is set through the static Trace class, so it applies
                // process-wide. Error, warning, verbose and frame output all go to this logger,
                // and a null logger sets the level to 0.
                uPLibrary.Networking.M2Mqtt.Utility.Trace.TraceLevel = uPLibrary.Networking.M2Mqtt.Utility.TraceLevel.Error | uPLibrary.Networking.M2Mqtt.Utility.TraceLevel.Warning | uPLibrary.Networking.M2Mqtt.Utility.TraceLevel.Verbose | uPLibrary.Networking.M2Mqtt.Utility.TraceLevel.Frame;
                uPLibrary.Networking.M2Mqtt.Utility.Trace.TraceListener = (format, objects) =>
                {
                    logger?.Trace(format, objects);
                };
            }
            else
            {
                uPLibrary.Networking.M2Mqtt.Utility.Trace.TraceLevel = 0;
            }
            lock (serviceboxlock)
            {
                // Boxes that already exist get the new logger here; boxes created later get it
                // when they are made.
                foreach (var sb in serviceboxes)
                {
                    sb.SetLogger(this.logger);
                }
            }
        }
        public async Task<bool> Start(int timeout = 5000, bool isuAP = true)
        {
            bool foundServicebox = false;
            List<System.Net.IPAddress> localIPs = GetLocalIPAddressList();
            // With a single IPv4 address, localIP stays null and Scan uses 255.255.255.255. With
            // several, each address is bound and scanned in turn.
            if (localIPs.Count == 1)
            {
                Start(null);
                Scan(isuAP);
                foundServicebox = await Task.Run(() =>
                {
                    // Polls timeout/100 times at 100 ms each, so 5000 gives 50 checks. A timeout
                    // below 100 gives no checks and returns false at once.
                    for (int i = 0; i < (timeout / 100); ++i)
                    {
                        if (ServiceBoxes.Count > 0)
                        {
                            return true;
                        }
                        Task.Delay(100).Wait();
                    }
                    return false;
                });
                if (!foundServicebox)
                {
                    // Close disposes the broker state and clears the boxes so the next attempt
                    // starts empty.
                    Close();
                }
            }
            else
            {
                // If there is no IPv4 address, this loop does not run and false is returned.
                foreach (var ip in localIPs)
                {
                    Start(ip.ToString());
                    Scan(isuAP);
                    foundServicebox = await Task.Run(() =>
                    {
                        for (int i = 0; i < (timeout / 100); ++i)
                        {
                            if (ServiceBoxes.Count > 0)
                            {
                                return true;
                            }
                            Task.Delay(100).Wait();
                        }
                        return false;
                    });
                    if (!foundServicebox)
                    {
                        Close();
                        continue;
                    }
                    // Stops at the first address that yields a box, leaving the broker and
                    // listener running bound to it.
                    break;
                }
            }
            return foundServicebox;
        }
        public void Start(string localIPAddress = null)
        {
            if (isRunning)
            {
                // Restarting calls Close first, which disposes and clears the existing boxes and
                // removes the handler so it is not attached twice.
                Close();
            }
            isRunning = true;
            mqttBroker.ConnectedClients.CollectionChanged += ConnectedClients_CollectionChanged;
            mqttBroker.Start();
            if (string.IsNullOrEmpty(localIPAddress))
            {
                this.localIP = null;
            }
            else
            {
                this.localIP = IPAddress.Parse(localIPAddress);
            }
            // This one socket, bound to BrokerUDPPort, both receives replies and sends the hello
            // in Scan.
            this.udpListener = new UdpClient(ServiceBoxConstants.BrokerUDPPort);
            // The loop reads from this local copy, so it keeps reading the socket it was started
            // with even if a later Start replaces the field.
            var listener = this.udpListener;
            this.udpListenerTask = new Task(async () =>
            {
                while (isRunning)
                {
                    try
                    {
                        var result = await listener.ReceiveAsync();
                        ExtendedUdpMessage msg = new ExtendedUdpMessage();
                        msg.Data = result.Buffer;
                        msg.Source = result.RemoteEndPoint.Address;
                        ConnectedDeviceInfo deviceInfo = new ConnectedDeviceInfo();
                        // Datagrams whose first field is not a MAC are ignored.
                        if (deviceInfo.ParseUDPMessage(msg.Source.ToString(), msg.DataAsString))
                        {
                            // Matches by source IP, ignoring case. A known box is re-parsed in
                            // place, so its MAC and version are refreshed.
                            var serviceBox = serviceboxes.FirstOrDefault(i => msg.Source.ToString().ToLower() == i.ServiceBoxInformation.IPAddress.ToLower());
                            if (serviceBox == null)
                            {
                                lock (serviceboxlock)
                                {
                                    serviceBox = new ServiceBox(deviceInfo);
                                    serviceBox.SetLogger(logger);
                                    serviceboxes.Add(serviceBox);
                                }
                            }
                            else
                            {
                                serviceBox.ServiceBoxInformation.ParseUDPMessage(msg.Source.ToString(), msg.DataAsString);
                            }
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // Close has closed the socket, so the loop ends. Any other exception is
                        // logged and receiving continues.
                        this.logger?.Info("Udp listener has been closed");
                        break;
                    }
                    catch (Exception ex)
                    {
                        this.logger?.Error(ex, ex.Message);
                    }
                }
            });
            this.udpListenerTask.Start();
        }
        public void Scan(bool isuAP = true)
        {
            // Sends the UTF-8 bytes of "hello" to ClientUDPPort and blocks until they are sent. It
            // needs Start to have created udpListener.
            udpListener.SendAsync(Encoding.UTF8.GetBytes("hello"), "hello".Length, new IPEndPoint(GetBroadcastIPAddress(localIP, isuAP), ServiceBoxConstants.ClientUDPPort)).Wait();
        }
        public void Close()
        {
            // The broker is stopped only while running, so a second Close does not stop it again.
            if (isRunning)
            {
                mqttBroker.Stop();
            }
            isRunning = false;
            udpListener?.Close();
            // Unsubscribing here lets the next Start subscribe exactly once.
            mqttBroker.ConnectedClients.CollectionChanged -= ConnectedClients_CollectionChanged;
            foreach (var serviceBox in ServiceBoxes)
            {
                serviceBox.Dispose();
            }
            ServiceBoxes.Clear();
            udpListenerTask?.Wait();
        }
        public void Connect(string macAddress)
        {
            // The MAC is matched ignoring case and is known only after a UDP reply or ID_DATA
            // payload. Otherwise this throws KeyNotFoundException.
            var sb = ServiceBoxes.FirstOrDefault((o) => o.ServiceBoxInformation.MacAddress?.ToLower() == macAddress.ToLower());
            if (sb != null)
            {
                sb.Connect();
            }
            else
            {
                throw new KeyNotFoundException($"{macAddress} not found in the collection. Try Scan() again.");
            }
        }
        private async void ConnectedClients_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (MqttClient client in e.NewItems)
                {
                    // Matching goes through CompareClients, so a box found by UDP with Port 0 is
                    // picked up by IP alone.
                    var serviceBox = serviceboxes.FirstOrDefault(i => CompareClients(client, i.ServiceBoxInformation));
                    if (serviceBox == null)
                    {
                        lock (serviceboxlock)
                        {
                            // An unknown client gets a box holding its IP and port. Scan then
                            // broadcasts hello so the device's UDP reply fills in the MAC and
                            // version.
                            serviceBox = new ServiceBox(new ConnectedDeviceInfo()
                            {
                                IPAddress = client.ClientIP.ToString(),
                                Port = client.ClientPort
                            });
                            serviceBox.SetLogger(logger);
                            serviceboxes.Add(serviceBox);
                            Scan();
                        }
                        // The client is bound after the box is in the collection.
                        await serviceBox.SetMqttClient(client);
                    }
                    else
                    {
                        await serviceBox.SetMqttClient(client);
                    }
                    logger?.Trace("{0}:{1} connected", client.ClientIP.ToString(), client.ClientPort.ToString());
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (MqttClient client in e.OldItems)
                {
                    // When true, the box is removed. When false, it stays with its client cleared,
                    // so a reconnect binds it again.
                    if (ClearDisconnectedServiceBox)
                    {
                        ServiceBoxes.Remove(serviceboxes.FirstOrDefault(i => CompareClients(client, i.ServiceBoxInformation)));

                    }
                    else
                    {
                        var sb = serviceboxes.FirstOrDefault(i => CompareClients(client, i.ServiceBoxInformation));
                        if (sb != null)
                        {
                            await sb.SetMqttClient(null);
                        }
                    }
                    logger?.Trace("{0}:{1} disconnected", client.ClientIP.ToString(), client.ClientPort.ToString());
                }
            }
        }
        private bool CompareClients(MqttClient mqttClient, ConnectedDeviceInfo devInfo)
        {
            if (devInfo.Port == 0)
            {
                return devInfo.IPAddress.Equals(string.Format("{0}", mqttClient.ClientIP));
            }
            else
            {
                return devInfo.IPAddressAndPort.Equals(string.Format("{0}:{1}", mqttClient.ClientIP, mqttClient.ClientPort));
            }
        }
        public bool ClearDisconnectedServiceBox
        {
            get;
            set;
        }
        public static List<System.Net.IPAddress> GetLocalIPAddressList()
        {
            List<System.Net.IPAddress> ipadress_list = new List<System.Net.IPAddress>();
            // Blocks on a DNS lookup of this host's name; only IPv4 entries are kept.
            System.Net.IPAddress[] ipaddress_list = System.Net.Dns.GetHostEntryAsync(System.Net.Dns.GetHostName()).GetAwaiter().GetResult().AddressList;

            foreach (System.Net.IPAddress ip in ipaddress_list)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    ipadress_list.Add(ip);
                }
            }
            return ipadress_list;
        }
        /// <summary>
        /// Searches every adapter for an IPv4 unicast address equal to address and returns its
        /// mask. If none matches, it throws ArgumentException, which callers catch and treat as
        /// 255.255.255.0.
        /// </summary>
        public static IPAddress GetSubnetMask(IPAddress address)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }
        public static IPAddress GetDefaultGateway(IPAddress address)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            // An adapter that matches but has no gateway does not end the search.
                            // If nothing is found, ArgumentException is thrown, and
                            // GetBroadcastIPAddress catches it.
                            if (adapter.GetIPProperties().GatewayAddresses.Count > 0)
                            {
                                return adapter.GetIPProperties().GatewayAddresses[0].Address;
                            }
                        }
                    }
                }
            }
            throw new ArgumentException(string.Format("Can't find subnetmask for IP address '{0}'", address));
        }
        private IPAddress GetBroadcastIPAddress(IPAddress localAddress, bool isuAP = true)
        {
            // With no local IP, the hello goes to the limited broadcast 255.255.255.255.
            IPAddress address = localAddress ?? IPAddress.Broadcast;
            // A loopback address has neither gateway nor broadcast: its box is on this machine.
            if (address == IPAddress.Broadcast || IPAddress.IsLoopback(address))
            {
                return address;
            }
            // When isuAP is true, the hello is sent straight to the default gateway of the
            // matching adapter. If the lookup fails, the error is logged and limited broadcast is
            // used.
            if (isuAP)
            {
                IPAddress defaultGateway = IPAddress.Broadcast;
                try
                {
                    defaultGateway = GetDefaultGateway(address);
                }
                catch (Exception ex)
                {
                    logger?.Error(ex, ex.Message);
                }
                return defaultGateway;
            }
            else
            {
                byte[] ipAdressBytes = address.GetAddressBytes();
                byte[] subnetMaskBytes = new byte[0];
                try
                {
                    subnetMaskBytes = GetSubnetMask(address).GetAddressBytes();
                }
                catch (ArgumentException)
                {
                    //assume 255.255.255.0 if not matching subnet found.
                    subnetMaskBytes = new byte[] { 255, 255, 255, 0 };
                }
                if (ipAdressBytes.Length != subnetMaskBytes.Length)
                {
                    throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
                }

                byte[] broadcastAddress = new byte[ipAdressBytes.Length];
                for (int i = 0; i < broadcastAddress.Length; i++)
                {
                    broadcastAddress[i] = (byte)(ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
                }
                return new IPAddress(broadcastAddress);
            }
        }
        /// <summary>
        /// Lists addresses in the subnet of localAddress, starting from the network address.
        /// </summary>
        private static IPAddress[] GetLoopIPAddress(IPAddress localAddress)
        {
            IPAddress localIP = localAddress;
            byte[] hostAddressBytes = localIP.GetAddressBytes();
            byte[] subnetMaskBytes = new byte[0];
            try
            {
                subnetMaskBytes = GetSubnetMask(localIP).GetAddressBytes();
            }
            catch (ArgumentException)
            {
                //assume 255.255.255.0 if not matching subnet found.
                subnetMaskBytes = new byte[] { 255, 255, 255, 0 };
            }
            if (hostAddressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }
            int maxAddress = 1;
            for (int i = (subnetMaskBytes.Length - 1); i >= 0; --i)
            {
                byte hostBits = (byte)~subnetMaskBytes[i];
                byte byteSeriel = (byte)((subnetMaskBytes.Length - 1) - i);
                maxAddress |= hostBits << (8 * byteSeriel);
            }
            List<IPAddress> addressList = new List<IPAddress>();
            for (int i = 0; i < maxAddress; ++i)
            {
                byte[] newAddressBytes = new byte[hostAddressBytes.Length];
                for (int j = newAddressBytes.Length - 1; j >= 0; --j)
                {
                    byte byteSerial = (byte)((newAddressBytes.Length - 1) - j);
                    // Shifts by 0, 8, 16 and 24 for the last through first byte; % 0xFF leaves
                    // these values unchanged, and the cast keeps the low 8 bits.
                    byte currentbyte = (byte)(i >> (8 * byteSerial % 0xFF));

                    newAddressBytes[j] = (byte)((hostAddressBytes[j] & subnetMaskBytes[j]) + currentbyte);
                }
                addressList.Add(new IPAddress(newAddressBytes));
            }
            return addressList.ToArray();
        }
    }
}
