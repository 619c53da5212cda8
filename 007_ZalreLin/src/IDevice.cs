/*
 * Declares a device that returns received messages and sends addressed messages or commands.
 */
using ZalreLin.Packets;

namespace ZalreLin
{
    public interface IDevice
    {
        IMessage GetMessage();
        IMessage GetMessage(System.Threading.CancellationToken cancellationToken);
        /// <summary>
        /// Blocking is off by default, and timeout defaults to 200.
        /// </summary>
        bool SendMessage(byte target, byte SAP, byte[] payload, bool blockingExecution = false, double timeout = 200);
        bool SendCommand(byte command, byte[] data, bool blockingExecution = false, double timeout = 200);
    }
}
