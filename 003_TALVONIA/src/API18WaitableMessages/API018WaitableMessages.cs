/*
 * Builds the API 18 messages. The fault-code and diagnostic-config factories each return a single
 * WaitableRevealMessage, while the statistics factory wraps its message in a
 * WaitableRevealMessageQueue. All set IsFeedback and IgnoreLength.
 */
using System.Collections.Generic;

using TALVONIA.Reveal;

namespace TALVONIA.API18WaitableMessages
{
    internal class API018WaitableMessages
    {
        public WaitableRevealMessage GetSavedFaultCodeWaitableMessage(byte target, string id)
        {
            var m = new WaitableRevealMessage(id)
            {
                API = 18,
                OpCode = 5,
                IsFeedback = true,
                PayLoad = new List<byte> { },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessage GetDiagnosticConfigWaitableMessage(byte target, string id)
        {
            // Opcode 30 with an empty payload.
            var m = new WaitableRevealMessage(id)
            {
                API = 18,
                OpCode = 30,
                IsFeedback = true,
                PayLoad = new List<byte> { },
                IgnoreLength = true,
            };

            return m;
        }

        public WaitableRevealMessageQueue GetStatisticsWaitableMessage(byte target, byte requestedSection, string id)
        {
            // A new queue is created on each call. It holds only the one opcode-6 message, whose
            // payload is the requestedSection byte.
            var result = new WaitableRevealMessageQueue();

            var waitableMessage = new WaitableRevealMessage(id)
            {
                API = 18,
                OpCode = 6,
                IsFeedback = true,
                PayLoad = new List<byte> { requestedSection },
                IgnoreLength = true,
            };

            // The message is added with false as the second argument, and callers receive the
            // queue rather than the message itself.
            result.AddToMessageQueue(waitableMessage, false);
            return result;
        }

    }
}
