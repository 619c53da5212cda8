/*
 * Builds the API 17 touch-data message. Two byte constants, taken from API_NUMBER.API017 and
 * OPCODES_API017.REQUEST_TOUCH_DATA, are exposed through nested static classes.
 */
using System.Collections.Generic;

using TALVONIA.Reveal;

namespace TALVONIA.API17WaitableMessages
{
    public class API017WaitableMessages
    {
        public static class OpCodes
        {
            public const byte BROADCAST_TAGID = (byte)API_NUMBER.API017;
        }

        public static class TagBroadcastOpCodes
        {
            public const byte SET_TAG_BROADCASTING = (byte)OPCODES_API017.REQUEST_TOUCH_DATA;
        }

        public WaitableRevealMessage GetTouchData(string id, byte deviceId, byte requestKeyId, byte target)
        {

            // Unlike the other builders, this one sets Source to target. The payload is deviceId
            // followed by requestKeyId, two bytes in all, under opcode 3.
            var m = new WaitableRevealMessage(id)
            {
                API = 17,
                OpCode = 3,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>() { deviceId, requestKeyId },
                IgnoreLength = true,
            };

            return m;
        }
    }
}
