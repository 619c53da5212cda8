// Stand-in for M2Mqtt (not served): a client connected to the MqttBroker, seen from the broker.
using System;
using System.Net;
using MQTTnet.Server;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttClient
    {
        private readonly MqttServer server;

        internal MqttClient(MqttServer server, string clientId, IPEndPoint endPoint)
        {
            this.server = server;
            ClientId = clientId;
            ClientIP = endPoint.Address.IsIPv4MappedToIPv6 ? endPoint.Address.MapToIPv4() : endPoint.Address;
            ClientPort = endPoint.Port;
            IsConnected = true;
        }

        public string ClientId { get; }
        public IPAddress ClientIP { get; }
        public int ClientPort { get; }
        public bool IsConnected { get; internal set; }

        /// <summary>
        /// Raised for each message this client publishes.
        /// </summary>
        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;

        internal void OnPublishReceived(string topic, byte[] message)
        {
            MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message));
        }

        /// <summary>
        /// Publishes a message on the broker, where this client (and any other subscriber of the
        /// topic) receives it.
        /// </summary>
        public ushort Publish(string topic, byte[] message)
        {
            var msg = new MQTTnet.MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(message).Build();
            server.InjectApplicationMessage(new InjectedMqttApplicationMessage(msg), default).GetAwaiter().GetResult();
            Utility.Trace.WriteLine(Utility.TraceLevel.Frame, "SEND {0} {1} bytes", topic, message?.Length ?? 0);
            return 0;
        }

        public void Disconnect()
        {
            if (IsConnected)
            {
                IsConnected = false;
                server.DisconnectClientAsync(ClientId, new MqttServerClientDisconnectOptions()).GetAwaiter().GetResult();
            }
        }
    }
}
