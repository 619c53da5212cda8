using System;
using System.Collections.Concurrent;
using System.Threading;
using ZalreLin;
using ZalreLin.Packets;

namespace DeviceLibraries.Tests
{
    /// <summary>
    /// An IDevice on this machine: the test puts the appliance's messages in Incoming and answers
    /// what the code sends through OnSend.
    /// </summary>
    class LoopbackDevice : IDevice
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
