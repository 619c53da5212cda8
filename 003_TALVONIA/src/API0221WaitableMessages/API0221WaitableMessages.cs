/*
 * Builds WaitableRevealMessage filters for two APIs: API201WaitableMessages uses API 0xC9 and
 * API221WaitableMessages uses API 0xDD. Each factory returns a new object with IsFeedback and
 * IgnoreLength set, a literal opcode, and a payload that holds any index arguments in parameter
 * order. The two 0xC9 device key messages differ only in their subscription flags and stream
 * position bytes. API221WaitableMessages also exposes opcodes as byte constants cast from the
 * API_NUMBER and OPCODES_API221 enums, but its factories do not read those constants.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using ZalreLin.Packets;

namespace TALVONIA.API0221WaitableMessages
{
    public class API201WaitableMessages
    {
        /// <summary>
        /// This is the only factory here that sets MMPStreamPositionBytes (0x01, 0x00) together
        /// with Subscribe true. GetLastPublishDeviceKeyWaitableMessage uses the same API and opcode
        /// but sets Subscribe and MoreMessagePending false and has no stream position bytes.
        /// </summary>
        public WaitableRevealMessage GetPublishDeviceKeyWaitableMessage(string id)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xC9,
                OpCode = 0x03,
                PayLoad = new List<byte>(),
                MMPStreamPositionBytes = new List<byte>() { 0x01, 0x00 },
                IsFeedback = true,
                Subscribe = true,
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetLastPublishDeviceKeyWaitableMessage(string id)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xC9,
                OpCode = 0x03,
                PayLoad = new List<byte>(),
                IsFeedback = true,
                Subscribe = false,
                MoreMessagePending = false,
                IgnoreLength = true
            };
        }

        /// <summary>
        /// The declared return type is the base WaitableMessage&lt;RevealPacket&gt;, here and in
        /// the status factory below. Callers need a cast to reach WaitableRevealMessage members,
        /// although the object built is a WaitableRevealMessage.
        /// </summary>
        public WaitableMessage<RevealPacket> GetPublishDeviceAttributeWaitableMessage(string id)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xC9,
                OpCode = 0x04,
                PayLoad = new List<byte>(),
                IsFeedback = true,
                IgnoreLength = true
            };
        }

        public WaitableMessage<RevealPacket> GetPublishDeviceStatusWaitableMessage(string id)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xC9,
                OpCode = 0x05,
                PayLoad = new List<byte>(),
                IsFeedback = true,
                IgnoreLength = true
            };
        }
    }

    public class API221WaitableMessages
    {
        public static class OpCodes
        {
            /// <summary>
            /// This is the API221 member of API_NUMBER narrowed to a byte, so its value follows
            /// that enum.
            /// </summary>
            public const byte TRANSMISSION_STATUS_MESSAGE = (byte)API_NUMBER.API221;
        }

        /// <summary>
        /// Each constant narrows an OPCODES_API221 member to a byte. The factories below write
        /// literal opcodes, so editing the enum does not change the requests they build.
        /// </summary>
        public static class TransmissionStatusOpcodes
        {
            public const byte FAILURE_FLAGS = (byte)OPCODES_API221.FAILURE_FLAGS;
            public const byte EVENT = (byte)OPCODES_API221.PUBLISH_EVENT;
            public const byte MOTOR_STATUS = (byte)OPCODES_API221.MOTOR_STATUS;
            public const byte ANALOG_DATA = (byte)OPCODES_API221.ANALOG_DATA;
            public const byte PERIODIC_DATA_STATUS = (byte)OPCODES_API221.PERIODIC_DATA_STATUS;
        }

        public WaitableRevealMessage GetFailureFlagsWaitableMessage(string id, byte motorIndex)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xDD,
                OpCode = 0x01,
                IsFeedback = true,
                PayLoad = new List<byte>() { motorIndex },
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetMotorStatusWaitableMessage(string id, byte motorIndex)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xDD,
                OpCode = 0x7,
                IsFeedback = true,
                PayLoad = new List<byte>() { motorIndex },
                IgnoreLength = true
            };
        }

        /// <summary>
        /// The payload holds the motor index first and then the analog channel.
        /// AnalogData.ParseData reads bytes 0 and 1 in that same order.
        /// </summary>
        public WaitableRevealMessage GetAnalogDataWaitableMessage(string id, byte motorIndex, byte analogChannel)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xDD,
                OpCode = 0x08,
                IsFeedback = true,
                PayLoad = new List<byte>() { motorIndex, analogChannel },
                IgnoreLength = true
            };
        }

        /// <summary>
        /// The payload is empty because this query takes no motor or channel argument.
        /// </summary>
        public WaitableRevealMessage GetPeriodicDataStatusWaitableMessage(string id)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xDD,
                OpCode = 0x0C,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true
            };
        }

        /// <summary>
        /// This has the same empty-payload shape as the periodic status query but uses opcode 0x09.
        /// Subscribe true is its only flag that differs from the other 0xDD factories.
        /// </summary>
        public WaitableRevealMessage GetPeriodicAnalodDataWaitableMessage(string id)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xDD,
                OpCode = 0x09,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                Subscribe = true,
                IgnoreLength = true
            };
        }

        /// <summary>
        /// The motor index is the only payload byte. PublishEvent.ParseData reads the motor index
        /// from byte 0 of a packet.
        /// </summary>
        public WaitableRevealMessage GetEventWaitableMessage(string id, byte MotorIndex)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0xDD,
                OpCode = 0x03,
                IsFeedback = true,
                PayLoad = new List<byte>() { MotorIndex },
                IgnoreLength = true
            };
        }
    }
}
