/*
 * Holds builders for the reveal messages waited for under APIs 1, 9 and 220, together with
 * constant tables and two enums used alongside them. Each builder creates a new
 * WaitableRevealMessage for the caller's id and sets its API and opcode. Depending on the builder,
 * it also sets Source, PayLoad, PayloadMask or IgnoreLength. None of the classes keep state. The
 * API 1 acknowledgement and the API 220 commands pair each payload byte with a PayloadMask byte at
 * the same index.
 */
using System.Collections.Generic;
using TALVONIA.Reveal;

namespace TALVONIA.APIWaitableMessages
{
    public class API001WaitableMessages
    {
        /// <summary>
        /// APIs of the requests acknowledged under API 1.
        /// </summary>
        public static class OpCodes
        {
            /// <summary>
            /// Casting the API_NUMBER members yields the bytes 9, 10 and 18, and as const fields
            /// these values are fixed at compile time.
            /// </summary>
            public const byte SYSTEM_ACTIVATE = (byte)API_NUMBER.API009;
            public const byte RUNTIME_SETTINGS_MANAGER = (byte)API_NUMBER.API010;
            public const byte REMOTE_SERVICES = (byte)API_NUMBER.API018;
        }

        //Get config.rev max package reveal message
        public WaitableRevealMessage GetMaxPackage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API001;
            waitableRevealMessage.OpCode = (byte)OPCODES_API001.MAX_MESSAGE_SIZE;
            waitableRevealMessage.IsFeedback = true;

            // The payload is empty and IgnoreLength is set. GetRequestMaxPackage uses the same
            // opcode 0x11 but sets IsFeedback to false and leaves PayLoad and IgnoreLength unset.
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;

            return waitableRevealMessage;
        }
        //Get SF max package reveal message
        public WaitableRevealMessage GetRequestMaxPackage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);
            waitableRevealMessage.API = (byte)API_NUMBER.API001;
            waitableRevealMessage.OpCode = (byte)OPCODES_API001.MAX_MESSAGE_SIZE;
            waitableRevealMessage.IsFeedback = false;

            return waitableRevealMessage;
        }

        // main reveal Acknowledge for API 1
        public WaitableRevealMessage RevealAck(string id, byte api, byte opcode)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);

            waitableRevealMessage.API = (byte)API_NUMBER.API001;
            waitableRevealMessage.OpCode = (byte)OPCODES_API001.PUBLISH_ACK;
            waitableRevealMessage.IsFeedback = true;
            // The payload layout is a leading 0x00 followed by the acknowledged API and opcode;
            // for example, api 9 with opcode 1 gives [0x00, 0x09, 0x01].
            waitableRevealMessage.PayLoad = new List<byte>() { 0x00, api, opcode };
            // The mask has one byte per payload byte: 0x00 under the leading byte and 0xFF under
            // api and opcode.
            waitableRevealMessage.PayloadMask = new List<byte>() { 0x00, 0xFF, 0xFF };

            return waitableRevealMessage;
        }

        // main reveal Acknowledge for API 1
        internal WaitableRevealMessage GetWakeUpAck(string id, byte source)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);

            waitableRevealMessage.API = (byte)API_NUMBER.API001;
            waitableRevealMessage.OpCode = (byte)OPCODES_API001.PUBLISH_ACK_WAKEUP;
            waitableRevealMessage.IsFeedback = true;
            // Source is taken from the caller, and no payload is assigned.
            waitableRevealMessage.Source = source;
            return waitableRevealMessage;
        }

        /// <summary>
        /// Identical to GetWakeUpAck except that it uses opcode 0x1E instead of 0x1F.
        /// </summary>
        internal WaitableRevealMessage GetWakeUp(string id, byte source)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);

            waitableRevealMessage.API = (byte)API_NUMBER.API001;
            waitableRevealMessage.OpCode = (byte)OPCODES_API001.PUBLISH_WAKEUP;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.Source = source;
            return waitableRevealMessage;
        }
    }

    public class API009WaitableMessages
    {
        /// <summary>
        /// Builds FORCE_RESET (0x01) under API 9 with an empty payload.
        /// </summary>
        public WaitableRevealMessage GetPublishResetMessage(string id)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id);

            waitableRevealMessage.API = (byte)API_NUMBER.API009;
            waitableRevealMessage.OpCode = (byte)OPCODES_API009.FORCE_RESET;
            waitableRevealMessage.IsFeedback = true;
            waitableRevealMessage.PayLoad = new List<byte>();
            waitableRevealMessage.IgnoreLength = true;

            return waitableRevealMessage;
        }
    }

    public class API220WaitableMessages
    {
        public static class OpCodes
        {
            /// <summary>
            /// Holds 220, the API number itself, cast to byte.
            /// </summary>
            public const byte GENERIC_MOTOR_CONTROL = (byte)API_NUMBER.API220;
        }

        public static class GenericMotorCtrlOpCodes
        {
            public const byte FVT_CTRL = (byte)OPCODES_API220.FVT_COMMAND;
        }

        public static class MotorFVTCtrlOpCodes
        {
            public const byte FVT_COMMAND_ENABLED = (byte)FVTCommands.START_FVT;
        }

        /// <summary>
        /// The payload is the command byte followed by the motor index, with a 0xFF mask byte under
        /// each; for example, STOP_FVT for motor 1 gives [0x02, 0x01].
        /// </summary>
        public WaitableRevealMessage GetMotorFVTCommandWaitableMessage(string id, FVTCommands fvtCommand, byte motorIndex)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id)
            {
                API = (byte)API_NUMBER.API220,
                OpCode = (byte)OPCODES_API220.FVT_COMMAND,
                IsFeedback = true,
                PayLoad = new List<byte>() { (byte)fvtCommand, motorIndex },
                PayloadMask = new List<byte>() { 0xFF, 0xFF },
                IgnoreLength = true
            };

            return waitableRevealMessage;
        }
        
        /// <summary>
        /// Each value is cast directly into the first payload byte, so any new member must stay
        /// within 0 to 255 to survive the cast unchanged.
        /// </summary>
        public enum FVTCommands
        {
            START_FVT = 0x01,
            STOP_FVT = 0x02,
            FVT_RESULTS = 0x03
        }

        /// <summary>
        /// The payload is only the motor index under opcode 0x08; for example, motor 2 gives [0x02]
        /// with mask [0xFF].
        /// </summary>
        public WaitableRevealMessage GetMCIErrorCommandWaitableMessage(string id, byte motorIndex)
        {
            var waitableRevealMessage = new WaitableRevealMessage(id)
            {
                API = (byte)API_NUMBER.API220,
                OpCode = (byte)OPCODES_API220.MCI_ERROR_COMMAND,
                IsFeedback = true,
                PayLoad = new List<byte>() { motorIndex },
                PayloadMask = new List<byte>() { 0xFF },
                IgnoreLength = true
            };

            return waitableRevealMessage;
        }

        /// <summary>
        /// 0x00 and 0xFF are the only defined values, and GET_ERROR_RESULTS is also the enum's
        /// default value.
        /// </summary>
        public enum MCIErrorCommands
        {
            GET_ERROR_RESULTS               = 0x00,
            CLEAR_AND_GET_ERROR_RESULTS     = 0xFF,
        }
    }
}
