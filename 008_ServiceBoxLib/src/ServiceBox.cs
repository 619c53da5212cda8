using ServiceBoxLib.Packets.ControlMessages;
using ServiceBoxLib.Packets.ServiceBoxCommands;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using ZalreLin;
using ZalreLin.Packets;

using ZalreLin.Utilities.Logger;
using ServiceBoxLib.Packets;
using System.Net.Sockets;
using System.Net;
using System.ComponentModel;

namespace ServiceBoxLib
{

    /// <summary>
    /// A Service Box device connected via MQTT
    /// </summary>
    public class ServiceBox :   IDevice, IDisposable, INotifyPropertyChanged
    {
        
        private ILogger logger;

        /// <summary>
        /// Connected MQTT client
        /// </summary>
        MqttClient connectedMqtt = null;

        /// <summary>
        /// Maximum message packets in the incoming queue
        /// </summary>
        private int maxIncomingMessages = 50000;

        /// <summary>
        /// the ID of this node
        /// </summary>
        byte nodeID = 7;

        /// <summary>
        /// Blocking collection as a internal packet queue
        /// </summary>
        private BlockingCollection<IMessage> internalQueue = null;

        /// <summary>
        /// Information about the connected device
        /// </summary>
        private ConnectedDeviceInfo deviceInfo;

        /// <summary>
        /// Commands supported by the service box
        /// </summary>
        private List<IServiceBoxCommand> serviceBoxCommands;

        /// <summary>
        /// Is the service box connected
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (connectedMqtt == null)
                    return false;
                return connectedMqtt.IsConnected;
            }
        }

        /// <summary>
        /// Raised when the client connects
        /// </summary>
        public event EventHandler ClientConnected;

        /// <summary>
        /// Raised when the client disconnects
        /// </summary>
        public event EventHandler ClientDisconnected;

        /// <summary>
        /// Raises the clientconnected event
        /// </summary>
        void OnClientConnected()
        {
            ClientConnected?.Invoke(this, new EventArgs());

            OnPropertyChanged("IsConnected");
        }

        /// <summary>
        /// Raises the clientDisconnected event
        /// </summary>
        void OnClientDisconnected()
        {
            ClientDisconnected?.Invoke(this, new EventArgs());

            OnPropertyChanged("IsConnected");
        }

        /// <summary>
        /// Returns the connected device information
        /// </summary>
        public ConnectedDeviceInfo ServiceBoxInformation
        {
            get { return deviceInfo; }
        }

        /// <summary>
        /// List of the commands that can be sent by ID
        /// </summary>
        internal List<IServiceBoxCommand> ServiceBoxCommands
        {
            get
            {
                if (serviceBoxCommands == null)
                {
                    serviceBoxCommands = new List<IServiceBoxCommand>();
                    serviceBoxCommands.Add(new SetConfigurationCommand());
                    serviceBoxCommands.Add(new SetBaudRateCommand());
                    serviceBoxCommands.Add(new SendWifiControlCommand());
                }
                return serviceBoxCommands;
            }
        }

        /// <summary>
        /// Incoming message queue
        /// </summary>
        private BlockingCollection<IMessage> InternalQueue
        {
            get
            {
                if (internalQueue == null)
                    internalQueue = new BlockingCollection<IMessage>(maxIncomingMessages);
                return internalQueue;
            }
            set { internalQueue = value; }
        }

        /// <summary>
        /// Creates a service box for the given device
        /// </summary>
        /// <param name="deviceInfo">Connected device information</param>
        public ServiceBox(ConnectedDeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
        }

        /// <summary>
        /// Sets the MQTT client used by this service box, a null client disconnects the current one
        /// </summary>
        /// <param name="client">MQTT client</param>
        internal async Task SetMqttClient(MqttClient client)
        {
            if (client != null)
            {
                // The old client is unhooked and disconnected only when it is still connected and
                // has a different client ID, so re-setting the same client keeps its subscription.
                if (connectedMqtt != null && connectedMqtt.IsConnected && connectedMqtt.ClientId != client.ClientId)
                {
                    connectedMqtt.MqttMsgPublishReceived -= ConnectedMqtt_MqttMsgPublishReceived;
                    connectedMqtt.Disconnect();
                }
                connectedMqtt = client;
                connectedMqtt.MqttMsgPublishReceived -= ConnectedMqtt_MqttMsgPublishReceived;
                connectedMqtt.MqttMsgPublishReceived += ConnectedMqtt_MqttMsgPublishReceived;

                bool connected = await Task.Run(() =>
                {
                    while (!IsConnected)
                    {
                        if (connectedMqtt == null)
                            return false;
                    }
                    return true;
                });

                if (connected)
                    OnClientConnected();
            }
            else
            {
                if (connectedMqtt != null && connectedMqtt.IsConnected)
                {
                    connectedMqtt.MqttMsgPublishReceived -= ConnectedMqtt_MqttMsgPublishReceived;
                    connectedMqtt.Disconnect();
                }
                // Disconnected is raised even when no client was connected, so listeners may see
                // it twice.
                OnClientDisconnected();
                connectedMqtt = client;
            }
        }

        /// <summary>
        /// Disconnects the MQTT client and waits until it is disconnected
        /// </summary>
        public async Task Disconnect()
        {
            if (connectedMqtt != null && connectedMqtt.IsConnected)
            {
                connectedMqtt.MqttMsgPublishReceived -= ConnectedMqtt_MqttMsgPublishReceived;
                connectedMqtt.Disconnect();
                await Task.Run(() =>
                {
                    // Busy-waits without delay until the client reports disconnected;
                    // connectedMqtt is not cleared here, so IsConnected follows the old client.
                    while (connectedMqtt.IsConnected)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Sets the logger
        /// </summary>
        /// <param name="logger">Logger</param>
        internal void SetLogger(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Handles the messages published by the service box
        /// </summary>
        private void ConnectedMqtt_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                DeviceMessage message = new DeviceMessage() { Data = e.Message, Message = e.Topic, MessageTime = DateTime.Now };

                // The Wi-Fi control topic is tested first, so a topic containing both substrings
                // is handled as Wi-Fi control.
                if (e.Topic.Contains(ServiceBoxConstants.WifiCtrlMessageTopic))
                {
                    if (deviceInfo != null)
                    {
                        deviceInfo.ParseMqttTopicMessage(e.Topic, ConnectedDeviceInfo.JsonMessageType.SAID);
                        deviceInfo.ParseMqttTopicMessage(e.Topic, ConnectedDeviceInfo.JsonMessageType.MODEL_INFO);
                        // The payload is cut at its first zero byte before decoding, so trailing
                        // NUL padding does not reach the ID data parser.
                        deviceInfo.ParseMqttTopicMessage(Encoding.UTF8.GetString(e.Message.TakeWhile((b) => b != 0).ToArray()), ConnectedDeviceInfo.JsonMessageType.ID_DATA);
                    }

                    IServiceBoxPubCommand pubCommand = new PubConfigurationCommand();
                    if (pubCommand.ParseMessage(message))
                    {
                        // The reported node ID is later prefixed to logged outgoing messages; a
                        // value above 255 is truncated by the byte cast.
                        nodeID = (byte)((PubConfigurationCommand)pubCommand).BusConfig.NodeId;
                    }
                }
                else if (e.Topic.Contains(ServiceBoxConstants.PublishMessageTopic))
                {
                    ExtendedSimplePeltarenPacket pkt = new ExtendedSimplePeltarenPacket();
                    pkt.TimeStamp = DateTime.Now;
                    pkt.IsValid = pkt.SetSimplePeltarenPacketArray(e.Message);
                    EnqueueNewMessage(pkt);
                }

                // Every received message is queued as a DeviceMessage, so a publish-topic message
                // appears twice: once as a packet and once raw.
                EnqueueNewMessage(message);
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "Publish Receive Exception");
            }
        }
        
        /// <summary>
        /// Adds a message to the incoming queue
        /// </summary>
        /// <param name="swp">Message to add</param>
        void EnqueueNewMessage(IMessage swp)
        {
            // Add blocks once the queue holds maxIncomingMessages (50000) items, stalling the MQTT
            // receive callback until a consumer takes one.
            InternalQueue.Add(swp);
            logger?.Info("InternalQueue: {0}", swp.ToString());
            logger?.Debug("InternalQueue Count: {0}", InternalQueue.Count);
        }

        /// <summary>
        /// Gets the messages
        /// </summary>
        /// <param name="token">Cancelation toekn</param>
        /// <returns>Enumerator to the message</returns>
        public IEnumerable<IMessage> GetMessages(CancellationToken token)
        {
            // Consuming enumeration removes each item, so this competes with GetMessage for the
            // same queue.
            return InternalQueue.GetConsumingEnumerable(token);
        }

        /// <summary>
        /// Gets the next message, blocking if there aren't anymore messages to be read
        /// </summary>
        /// <returns></returns>
        public IMessage GetMessage()
        {
            return InternalQueue.Take();
        }

        /// <summary>
        /// Gets a single message, using a cancelation token, allows for breaking code out of the blocked call to this method
        /// </summary>
        /// <param name="token">Cancelation token</param>
        /// <returns>Peltaren message</returns>
        public IMessage GetMessage(CancellationToken token)
        {
            return InternalQueue.Take(token);
        }

        /// <summary>
        /// Sends a Service Box command
        /// </summary>
        /// <param name="command">Command ID</param>
        /// <param name="data">Data as a byte array</param>
        /// <returns>True/False: True if the topic was published to the network</returns>
        public bool SendCommand(byte command, byte[] data, bool blockingExecution = false, double timeout = 200)
        {
            // Only IDs 0x50, 0x07 and 0x00 are known; any other ID returns false without
            // publishing.
            var cmd = ServiceBoxCommands.FirstOrDefault((cmds) =>
            {
                return cmds.ID == command;
            });
            if (connectedMqtt != null && connectedMqtt.IsConnected && cmd != null)
            {
                // The ParseArray result is ignored, so a rejected array publishes whatever state
                // the command object last held.
                cmd.ParseArray(data);
                MqttMsgPublish mqttCommand = cmd.ToMQTT(deviceInfo);
                connectedMqtt.Publish(mqttCommand.Topic, mqttCommand.Message);


                // Log the message for viewing
                EnqueueNewMessage(new DeviceMessage() { MessageTime = DateTime.Now, Message = mqttCommand.Topic, Data = mqttCommand.Message });

                return true;

            }
            return false;
        }

        
		/// <summary>
        /// Send a command to this service box
        /// </summary>
        /// <param name="command">command string</param>
        /// <param name="data">data array</param>
        /// <returns></returns>
        public bool SendCommand(string command, byte[] data)
        {
            if (connectedMqtt != null && connectedMqtt.IsConnected)
            {
                connectedMqtt.Publish(command, data);

                // Log the message for viewing
                EnqueueNewMessage(new DeviceMessage() { Message = command, Data = data, MessageTime = DateTime.Now });

                return true;
            }

            return false;
        }
        

        public bool SendMessage( byte target, byte SAP, byte[] payload, bool blockingExecution = false, double timeout = 200)
        {
            if (connectedMqtt != null && connectedMqtt.IsConnected)
            {
                SendMessageCommand smc = new SendMessageCommand();                                              // Create a command object
                // The payload layout is target, SAP, then payload bytes; for target 3, SAP 4,
                // payload {9} it is {3,4,9}.
                List<byte> workingBytes = new List<byte>() { target, SAP };                                     // Create the array of data, target at beginning
                workingBytes.AddRange(payload);                                                                 // Add the payload
                smc.ParseArray(workingBytes.ToArray());
                var mqttCommand = smc.ToMQTT(this.deviceInfo);                                                  // Create the MQTT topic and payload for the Message command

                connectedMqtt.Publish(mqttCommand.Topic, mqttCommand.Message);

                // Log the message for viewing
                ExtendedSimplePeltarenPacket pkt = new ExtendedSimplePeltarenPacket()
                {
                    TimeStamp = DateTime.Now
                };

                // The logged copy gets this node's ID in front so it reads as a packet sent by
                // this node, e.g. {7,3,4,9}.
                workingBytes.Insert(0, nodeID);
                pkt.IsValid = pkt.SetSimplePeltarenPacketArray(workingBytes.ToArray());
                EnqueueNewMessage(pkt);

                return true;
            }
            return false;
        }

    

        /// <summary>
        /// Issues the command to begin the firmware update of the target node
        /// </summary>
        /// <param name="crc">32 bit CRC of the target payload</param>
        /// <param name="url">URL for the file to be downloaded from, in this case the webserver</param>
        /// <returns>True/False</returns>
        public bool UpdateFirmware(int crc, string url)
        {
            // Format: {"set-wifiUpdate":{"crc32":"1a2b3c4d","url":"string"}}
            return SendCommand(0x00, Encoding.UTF8.GetBytes("{\"set-wifiUpdate\":{\"crc32\":\"" + crc.ToString("X4") + "\",\"url\":" + JsonConvert.ToString(url ?? "") + "}}"));
        }

        /// <summary>
        /// Sends a connection request to the service box over UDP
        /// </summary>
        public void Connect()
        {
            SendUdp("Connect-Request");
        }

        /// <summary>
        /// Gets the version number of the service box
        /// </summary>
        /// <returns>Version number, or a notice if no device is known</returns>
        public string GetServiceBoxVersion()
        {
            if (deviceInfo != null)
                return deviceInfo.VersionNumber;
            return "Not device found";
        }

        /// <summary>
        /// Simple general UDP send method
        /// </summary>
        /// <param name="data">Data array of bytes to send</param>
        private void SendUdp(string data)
        {
            // Throws if deviceInfo is null or its IPAddress does not parse.
            SendUdp(new IPEndPoint(IPAddress.Parse(deviceInfo.IPAddress), ServiceBoxConstants.ClientUDPPort), Encoding.ASCII.GetBytes(data));
        }

        /// <summary>
        /// Simple UDP Sender that uses the creates the client port for sending and asynchronously sends the packet
        /// </summary>
        /// <param name="endPoint">Endpoint object of the service box</param>
        /// <param name="data">data to be sent via UPD</param>
        private async static void SendUdp(IPEndPoint endPoint, byte[] data)
        {
            // The local socket binds to the client port, so a second send while one is in progress
            // fails on the bind.
            try
            {
                using (var udpClient = new UdpClient(ServiceBoxConstants.ClientUDPPort))
                {
                    await udpClient.SendAsync(data, data.Length, endPoint);
                }
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            // The queue is dropped before disconnecting, so a message arriving meanwhile creates a
            // fresh queue through the getter.
            InternalQueue = null;

            // Waits at most 5 seconds for the disconnect loop.
            Disconnect().Wait(5000);
        }

        //INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }


}
