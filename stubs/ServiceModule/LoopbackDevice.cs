// Part of the service-module stand-in: the bus between the module and the emulated appliance.
using System;
using System.Collections.Concurrent;
using System.Threading;
using ZalreLin;
using ZalreLin.Packets;

namespace ServiceModule
{
    /// <summary>
    /// An IDevice on this machine: the appliance's messages are put in Incoming, and what is sent
    /// to the appliance goes to OnSend.
    /// </summary>
    public class LoopbackDevice : IDevice
    {
        public BlockingCollection<IMessage> Incoming { get; } = new BlockingCollection<IMessage>();
        public Action<byte, byte, byte[]> OnSend { get; set; }

        public IMessage GetMessage() => Incoming.Take();
        public IMessage GetMessage(CancellationToken cancellationToken) => Incoming.Take(cancellationToken);

        public bool SendMessage(byte target, byte SAP, byte[] payload, bool blockingExecution = false, double timeout = 200)
        {
            OnSend?.Invoke(target, SAP, payload);
            return true;
        }

        public bool SendCommand(byte command, byte[] data, bool blockingExecution = false, double timeout = 200) => true;
    }
}
