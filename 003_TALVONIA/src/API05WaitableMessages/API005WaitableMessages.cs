/*
 * Builds WaitableRevealMessage objects for API 5 publications about loads, LLIs and GIs, with
 * separate opcodes for the HMI variants. Each method creates a fresh message for the caller's id
 * with API 5, its own opcode, IsFeedback and IgnoreLength set to true, and a PayLoad list. The
 * class keeps no fields, so no call order matters. Three methods treat the byte 255 as a switch
 * that leaves the payload empty instead of sending that byte. Two pairs of methods share an opcode
 * and differ only in whether the payload holds an LLI type and position.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;

namespace TALVONIA.API05WaitableMessages
{
    public class API005WaitableMessages
    {
        public API005WaitableMessages()
        {
        }

        /// <summary>
        /// A loadID of 255 is never sent; it leaves the payload empty. Any other value becomes the
        /// one payload byte, so loadID 7 gives PayLoad [0x07] under opcode 0x02.
        /// </summary>
        public WaitableRevealMessage GetLoadDataWaitableMessage(byte loadID, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_LOAD_DATA;
            waitableRevealMessage.IsFeedback = true;
            // The test compares the raw byte, so only exactly 255 takes this branch, and every
            // value from 0 to 254 is sent as given.
            if (loadID == 255)
            {
                waitableRevealMessage.PayLoad = new List<byte>();
            }
            else
            {
                waitableRevealMessage.PayLoad = new List<byte>(new byte[] { loadID });
            }
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// The payload order is type, then position: lliType 2 with lliPosition 4 gives [0x02,
        /// 0x04] under opcode 0x03. GetAllLLIDataWaitableMessage uses the same opcode with an empty
        /// payload, so the two messages differ only in payload length.
        /// </summary>
        public WaitableRevealMessage GetLLIDataWaitableMessage(byte lliType, byte lliPosition, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_LLI_DATA;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>() { lliType, lliPosition };
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        public WaitableRevealMessage GetAllLLIDataWaitableMessage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_LLI_DATA;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// target is copied into Source. giID follows the same 255 rule as
        /// GetLoadDataWaitableMessage: 255 gives an empty payload, while giID 9 gives [0x09] under
        /// opcode 0x04.
        /// </summary>
        public WaitableRevealMessage GetGIDataWaitableMessage(byte target, byte giID, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_GI_CONVERTED_DATA;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.Source = target;
            if (giID == 255)
            {
                waitableRevealMessage.PayLoad = new List<byte>();
            }
            else
            {
                waitableRevealMessage.PayLoad = new List<byte>(new byte[] { giID });
            }
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// The payload is empty, so the message carries only API 5 and opcode 0x05.
        /// </summary>
        public WaitableRevealMessage GetAllLoadConfigurationWaitableMessage(byte target, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_ALL_LOAD_CONFIGURATION;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// The payload is empty, so the message carries only API 5 and opcode 0x06.
        /// </summary>
        public WaitableRevealMessage GetAllLLIConfigurationsWaitableMessage(byte target, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_ALL_LLI_CONFIGURATION;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// The payload is empty, so the message carries only API 5 and opcode 0x07.
        /// </summary>
        public WaitableRevealMessage GetAllGIConfigurationsWaitableMessage(byte target, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.GET_PUB_ALL_GI_CONFIGURATION;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// A gi of 255 gives an empty payload and any other value gives one byte; for example, gi 1
        /// gives [0x01] under HMI_PUB_GI (0x15).
        /// </summary>
        public WaitableRevealMessage GetHmiGIDataWaitableMessage(byte target, byte gi, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.HMI_PUB_GI;
            waitableRevealMessage.IsFeedback = true;
            if (gi == 255)
            {
                waitableRevealMessage.PayLoad = new List<byte>();
            }
            else
            {
                waitableRevealMessage.PayLoad = new List<byte>(new byte[] { gi });
            }
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// The payload is empty, so the message carries only API 5 and opcode 0x17.
        /// </summary>
        public WaitableRevealMessage GetHmiGIConfigurationsWaitableMessage(byte target, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.HMI_PUB_GI_CONFIG;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// Uses the same two-byte type-then-position layout as GetLLIDataWaitableMessage, but under
        /// HMI_PUB_LLI (0x16). GetAllHmiLLIDataWaitableMessage sends that same opcode with an empty
        /// payload.
        /// </summary>
        public WaitableRevealMessage GetHmiLLIDataWaitableMessage(byte target, byte lliType, byte lliPosition, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.HMI_PUB_LLI;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>() { lliType, lliPosition };
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        public WaitableRevealMessage GetAllHmiLLIDataWaitableMessage(byte target, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.HMI_PUB_LLI;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }

        /// <summary>
        /// The payload is empty, so the message carries only API 5 and opcode 0x18.
        /// </summary>
        public WaitableRevealMessage GetHmiLLIConfigurationsWaitableMessage(byte target, string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API005;
            waitableRevealMessage.OpCode = (byte)OPCODES_API005.HMI_PUB_LLI_CONFIG;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;
            return waitableRevealMessage;
        }
    }
}
