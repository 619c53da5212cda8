using System;
using System.Buffers;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using ServiceBoxLib;
using Xunit;
using ZalreLin.Packets;

namespace DeviceLibraries.Tests
{
    public class ServiceBoxTests
    {
        static async Task<T> Within<T>(Task<T> task) => await task.WaitAsync(TimeSpan.FromSeconds(10));

        /// <summary>
        /// The test plays the service box: it answers the discovery on loopback, connects to the
        /// broker on 127.0.0.1 and exchanges one bus message each way.
        /// </summary>
        [Fact]
        public async Task ServiceBoxAndBrokerExchangeAMessageOverMqtt()
        {
            var broker = new ServiceBoxBroker();
            broker.Start("127.0.0.1");
            IMqttClient box = new MqttClientFactory().CreateMqttClient();
            try
            {
                using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    byte[] hello = Encoding.ASCII.GetBytes("mac=AA:BB:CC:DD:EE:FF,version=2.0.4");
                    udp.Send(hello, hello.Length, new IPEndPoint(IPAddress.Loopback, ServiceBoxConstants.BrokerUDPPort));
                }
                for (int i = 0; i < 100 && broker.ServiceBoxes.Count == 0; i++)
                {
                    await Task.Delay(50);
                }
                ServiceBox serviceBox = Assert.Single(broker.ServiceBoxes);
                Assert.Equal("AA:BB:CC:DD:EE:FF", serviceBox.ServiceBoxInformation.MacAddress);

                var connected = new TaskCompletionSource<bool>();
                serviceBox.ClientConnected += (s, e) => connected.TrySetResult(true);
                var received = new TaskCompletionSource<byte[]>();
                box.ApplicationMessageReceivedAsync += e =>
                {
                    received.TrySetResult(e.ApplicationMessage.Payload.ToArray());
                    return Task.CompletedTask;
                };
                await box.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 1883).WithClientId("box").Build());
                await box.SubscribeAsync("ServiceBox/in/SAID/" + ServiceBoxConstants.SendMessageTopic);
                await Within(connected.Task);
                Assert.True(serviceBox.IsConnected);
                Assert.Single(broker.ServiceBoxes);

                Assert.True(serviceBox.SendMessage(1, 4, new byte[] { 0x02, 0x05 }));
                Assert.Equal(new byte[] { 1, 4, 0x02, 0x05 }, await Within(received.Task));

                await box.PublishAsync(new MqttApplicationMessageBuilder()
                    .WithTopic("ServiceBox/SAID/" + ServiceBoxConstants.PublishMessageTopic)
                    .WithPayload(new byte[] { 1, 7, 4, 0x02, 0x25 }).Build());
                using (var cts = new CancellationTokenSource(10000))
                {
                    ExtendedSimplePeltarenPacket reply;
                    do
                    {
                        reply = serviceBox.GetMessage(cts.Token) as ExtendedSimplePeltarenPacket;
                    }
                    while (reply == null || reply.Source != 1);
                    Assert.True(reply.IsValid);
                    Assert.Equal(new byte[] { 1, 7, 4, 0x02, 0x25 }, reply.ToArray());
                }
            }
            finally
            {
                box.Dispose();
                broker.Close();
            }
        }
    }
}
