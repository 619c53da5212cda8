/*
 * Specializes the generic waitable queue for IAP packets; matching stays in the base class.
 */
using ZalreLin;
using ProgramAgentLib;

namespace TALVONIA.IAP
{
    public class WaitableIAPMessageQueue : WaitableMessageQueue<IAPPacket>
    {
        public override bool CompareTo(IAPPacket incomingMessage)
        {
            return base.CompareTo(incomingMessage);
        }
    }
}
