using TALVONIA.Reveal;
using TALVONIA.OpcodesResultData;
using ZalreLin.Packets;

namespace TALVONIA.APIWaitableMessages
{
	/// <summary>
	/// Builds waitable messages for the generic acknowledgement that many commands return.
	/// </summary>
	public class API001WaitableMessages
	{
        /// <summary>
        /// Gets a constructor for an ACK message. 
        /// </summary>
        /// <param name="messageId">The ID of the message being GET'ED</param>
        /// <param name="api">the OpCode of the message being GET'ED</param>
        public WaitableRevealMessage RevealAck(string messageId, byte api, byte opCode)
        {
            // The match accepts either the exact API and opcode echo or an error reply whose API
            // or opcode field is zero. The ACK reason code is always read from the first byte of
            // the first packet's payload.
            return new WaitableRevealMessage(messageId,
                resultData => resultData.MessageId == messageId &&
                                (resultData.API == api || (resultData.Error && resultData.API == 0)) &&
                                (resultData.Opcode == opCode || (resultData.Error && resultData.Opcode == 0)),
                packets => {return new RevealAck()
                {
                    ReasonCode = packets[0].PayLoad[0],
                    API = api,
                    Opcode = opCode
                };}
            );
        }
	}
}
