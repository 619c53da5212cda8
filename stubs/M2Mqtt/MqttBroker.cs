// Stand-in for M2Mqtt (not served): the MQTT broker, handed on to the MQTTnet 5 server. It listens
// on 127.0.0.1 port 1883 only, so nothing outside this machine can reach it.
using System.Buffers;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using MQTTnet.Server;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttBroker
    {
        public const int MQTT_BROKER_DEFAULT_PORT = 1883;

        private MqttServer server;

        /// <summary>
        /// The clients now connected; changes are raised as they connect and disconnect.
        /// </summary>
        public ObservableCollection<MqttClient> ConnectedClients { get; } = new ObservableCollection<MqttClient>();

        public void Start()
        {
            var options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(MQTT_BROKER_DEFAULT_PORT)
                .Build();
            server = new MqttServerFactory().CreateMqttServer(options);
            MqttServer current = server;
            server.ClientConnectedAsync += e =>
            {
                lock (ConnectedClients)
                {
                    ConnectedClients.Add(new MqttClient(current, e.ClientId, (IPEndPoint)e.RemoteEndPoint));
                }
                Utility.Trace.WriteLine(Utility.TraceLevel.Information, "{0} connected from {1}", e.ClientId, e.RemoteEndPoint);
                return Task.CompletedTask;
            };
            server.ClientDisconnectedAsync += e =>
            {
                lock (ConnectedClients)
                {
                    MqttClient client = ConnectedClients.FirstOrDefault(c => c.ClientId == e.ClientId);
                    if (client != null)
                    {
                        client.IsConnected = false;
                        ConnectedClients.Remove(client);
                    }
                }
                Utility.Trace.WriteLine(Utility.TraceLevel.Information, "{0} disconnected", e.ClientId);
                return Task.CompletedTask;
            };
            server.InterceptingPublishAsync += e =>
            {
                MqttClient client;
                lock (ConnectedClients)
                {
                    client = ConnectedClients.FirstOrDefault(c => c.ClientId == e.ClientId);
                }
                byte[] payload = e.ApplicationMessage.Payload.ToArray();
                Utility.Trace.WriteLine(Utility.TraceLevel.Frame, "RECV {0} {1} bytes from {2}", e.ApplicationMessage.Topic, payload.Length, e.ClientId);
                client?.OnPublishReceived(e.ApplicationMessage.Topic, payload);
                return Task.CompletedTask;
            };
            server.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Stops the broker; every client left is disconnected and removed.
        /// </summary>
        public void Stop()
        {
            server?.StopAsync(new MqttServerStopOptions()).GetAwaiter().GetResult();
            lock (ConnectedClients)
            {
                foreach (MqttClient client in ConnectedClients.ToList())
                {
                    client.IsConnected = false;
                    ConnectedClients.Remove(client);
                }
            }
            server?.Dispose();
            server = null;
        }
    }
}
