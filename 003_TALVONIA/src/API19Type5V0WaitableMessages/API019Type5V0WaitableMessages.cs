/*
 * Builds the API 19 messages, one WaitableRevealMessage per factory, all with IsFeedback and
 * IgnoreLength set and the caller's id attached. Payloads are built from the index arguments in
 * parameter order. They are empty for the appliance, service and signature requests, one byte for
 * the board, FVT, EOL and calibration requests, and two bytes for the project request. The class
 * is internal and keeps no state, so the factories can be called in any order.
 */
using System.Collections.Generic;
using TALVONIA.Reveal;

namespace TALVONIA.API19Type5V0WaitableMessages
{
    internal class API019Type5V0WaitableMessages
    {
        public WaitableRevealMessage GetAppliancedataWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 1,
                IsFeedback = true,
                PayLoad = new List<byte> { },
                IgnoreLength = true
            };

            return m;
        }

        /// <summary>
        /// Opcode 3 with boardIndex as the one payload byte.
        /// </summary>
        public WaitableRevealMessage GetBoardDataWaitableMessage(byte target, byte boardIndex, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 3,
                IsFeedback = true,
                PayLoad = new List<byte> { boardIndex },
                IgnoreLength = true
            };

            return m;
        }

        /// <summary>
        /// The payload is boardIndex then projectIndex, so board 1 and project 2 give the bytes 1,
        /// 2 under opcode 5. This is the only two-byte payload in this class.
        /// </summary>
        public WaitableRevealMessage GetProjectDataWaitableMessage(byte target, byte boardIndex, byte projectIndex, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 5,
                IsFeedback = true,
                PayLoad = new List<byte> { boardIndex, projectIndex },
                IgnoreLength = true
            };

            return m;
        }

        public WaitableRevealMessage GetServiceDataWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 6,
                IsFeedback = true,
                PayLoad = new List<byte> { },
                IgnoreLength = true
            };

            return m;
        }


        /// <summary>
        /// fvtIndex is the only payload byte under opcode 8.
        /// </summary>
        public WaitableRevealMessage GetFVTDataWaitableMessage(byte target, byte fvtIndex, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 8,
                IsFeedback = true,
                PayLoad = new List<byte> { fvtIndex },
                IgnoreLength = true

            };

            return m;
        }

        public WaitableRevealMessage GetEOLDataWaitableMessage(byte target, byte eolIndex, string id)
        {
            // Opcode 0x0b is 11, and eolIndex is the only payload byte.
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 0x0b,
                IsFeedback = true,
                PayLoad = new List<byte> { eolIndex },
                IgnoreLength = true
            };

            return m;
        }

        /// <summary>
        /// Opcode 15 with calibrationDataId as the one payload byte.
        /// </summary>
        public WaitableRevealMessage GetCalibrationdDataWaitableMessage(byte target, byte calibrationDataId, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 15,
                IsFeedback = true,
                PayLoad = new List<byte> { calibrationDataId },
                IgnoreLength = true
            };

            return m;
        }

        /// <summary>
        /// Opcode 16 with an empty payload.
        /// </summary>
        public WaitableRevealMessage GetClassBSignatureWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 19,
                OpCode = 16,
                IsFeedback = true,
                PayLoad = new List<byte> { },
                IgnoreLength = true
            };

            return m;
        }

        
    }
}
