/*
 * Builds the API 11 messages as WaitableRevealMessage objects, each with IsFeedback and
 * IgnoreLength set and the caller's id attached. Each factory takes target first and id last, the
 * reverse of the id-first order used by the API 7 and API 10 builders. Only
 * GetRegulationByIdWaitableMessage and GetCycleNamesWaitableMessage put data in the payload, one
 * byte each; the rest send an empty payload. The class is internal and has no fields.
 */
using System.Collections.Generic;

using TALVONIA.Reveal;

namespace TALVONIA.API11WaitableMessages
{
    internal class API011WaitableMessages
    {
        public WaitableRevealMessage GetCycleNumberWaitableMessage(byte target, string id)
        {

            // Opcode 0x0a is 10, sent here with an empty payload.
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 0x0a,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessage GetStatusDataWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 3,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };
          
            return m;
        }

        public WaitableRevealMessage GetRegulationsDataWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 4,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessage GetSystemModeWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 6,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };

            return m;
        }

        /// <summary>
        /// The functionId byte is the whole payload under opcode 9. It is the one-byte selector
        /// form, next to the empty-payload regulations request on opcode 4.
        /// </summary>
        public WaitableRevealMessage GetRegulationByIdWaitableMessage(byte target, byte functionId, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 9,
                IsFeedback = true,
                PayLoad = new List<byte>() { functionId },
                IgnoreLength = true,
            };

            return m;
        }

        /// <summary>
        /// Opcodes 11, 12 and 13 follow, and only 13 carries data.
        /// </summary>
        public WaitableRevealMessage GetStatusStructureWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 11,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessage GetFunctionsIdWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 12,
                IsFeedback = true,
                PayLoad = new List<byte>() { },
                IgnoreLength = true,
            };

            return m;
        }

        /// <summary>
        /// compartment is the single payload byte under opcode 13.
        /// </summary>
        public WaitableRevealMessage GetCycleNamesWaitableMessage(byte target, byte compartment, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 11,
                OpCode = 13,
                IsFeedback = true,
                PayLoad = new List<byte>() { compartment },
                IgnoreLength = true,
            };

            return m;
        }

	}
}
