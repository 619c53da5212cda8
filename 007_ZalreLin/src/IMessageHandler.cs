/*
 * Declares a receiver that parses one IMessage per call.
 */
using ZalreLin.Packets;

namespace ZalreLin
{
    public interface IMessageHandler
    {
        void ParseMessage(IMessage message);
    }
}
