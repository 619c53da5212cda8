/*
 * Builds the four reveal messages that are waited for under API 3: reveal nodes, reveal APIs, API
 * info and instance info. Each method creates a new WaitableRevealMessage for the caller's id,
 * sets API to 3 and a publish opcode, sets IsFeedback and IgnoreLength to true, and fills PayLoad.
 * Only GetApiInfoWaitableMessage puts a byte into PayLoad. The class holds no state, so its
 * methods can be called in any order and each returns a fresh object.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;

namespace TALVONIA.API03WaitableMessages
{
    public class API003WaitableMessages
    {
        public API003WaitableMessages()
        {
        }

        /// <summary>
        /// The payload stays empty, so the message carries only API 3 and opcode 0x02.
        /// </summary>
        public WaitableRevealMessage GetRevealNodesWaitableMessage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API003;
            waitableRevealMessage.OpCode = (byte)OPCODES_API003.PUBLISH_REVEAL_NODES;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        public WaitableRevealMessage GetRevealApisWaitableMessage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API003;
            waitableRevealMessage.OpCode = (byte)OPCODES_API003.PUBLISH_REVEAL_APIS;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// apiId becomes the single payload byte; for example, apiId 5 gives PayLoad [0x05] under
        /// opcode 0x06.
        /// </summary>
        public WaitableRevealMessage GetApiInfoWaitableMessage(byte apiId, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API003;
            waitableRevealMessage.OpCode = (byte)OPCODES_API003.PUBLISH_API_INFO;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>(new byte[] { apiId });
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        public WaitableRevealMessage GetInstanceInfoWaitableMessage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API003;
            waitableRevealMessage.OpCode = (byte)OPCODES_API003.PUBLISH_INSTANCE_INFO;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }
    }
}
