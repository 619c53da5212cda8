/*
 * Checks that a started broker hands each message arriving on the device to every handler added,
 * and that it stops reading the device after Stop. The handlers record into a blocking collection,
 * so the test can wait up to five seconds for delivery.
 */
using System.Collections.Concurrent;
using System.Threading;
using ServiceModule;
using Xunit;
using ZalreLin;
using ZalreLin.Common;
using ZalreLin.Packets;

namespace DeviceLibraries.Tests
{
    public class MessageHandlerBrokerTests
    {
        class RecordingHandler : IMessageHandler
        {
            public BlockingCollection<IMessage> Received { get; } = new BlockingCollection<IMessage>();
            public void ParseMessage(IMessage message) => Received.Add(message);
        }

        [Fact]
        public void EveryHandlerGetsEachMessageUntilTheBrokerStops()
        {
            var device = new LoopbackDevice();
            var first = new RecordingHandler();
            var second = new RecordingHandler();
            var broker = new MessageHandlerBroker();
            broker.AddHandler(first);
            broker.AddHandler(second);
            broker.Start(device);

            var message = new DeviceMessage { Message = "topic", Data = new byte[] { 1 } };
            device.Incoming.Add(message);
            Assert.True(first.Received.TryTake(out IMessage a, 5000));
            Assert.True(second.Received.TryTake(out IMessage b, 5000));
            // Both handlers get the very instance the device produced.
            Assert.Same(message, a);
            Assert.Same(message, b);

            broker.Stop();
            device.Incoming.Add(new DeviceMessage());
            // The pause gives a broker that is still running time to take the message, so Single
            // on Incoming shows that nothing read it after Stop.
            Thread.Sleep(200);
            Assert.Empty(first.Received);
            Assert.Single(device.Incoming);
            broker.Dispose();
        }
    }
}
