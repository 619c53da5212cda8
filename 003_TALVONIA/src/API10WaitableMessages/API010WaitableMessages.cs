/*
 * Builds the API 10 messages as WaitableRevealMessage objects, each with IsFeedback and
 * IgnoreLength set and the caller's id attached. Most differ only in opcode and in whether a
 * one-byte index makes up the payload. Two share opcode 4: VariableStreamWaitableMessage also sets
 * Subscribe, while ChecksumWaitableMessage carries a fixed two-byte payload with a matching
 * PayloadMask. The class keeps no state.
 */
using System.Collections.Generic;

using TALVONIA.Reveal;

namespace TALVONIA.API10WaitableMessages
{
    public class API010WaitableMessages
    {
                public WaitableRevealMessage RequestSpecificVariableWaitableMessage(string id, byte index)
                {

                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 2,
                        IsFeedback = true,
                        PayLoad = new List<byte>() { index },
                        IgnoreLength = true,
                    };

                    return m;
                }

                /// <summary>
                /// Opcode 14 with the index byte as payload. RequestAllFixedvariableWaitableMessage
                /// below uses the same opcode with an empty payload, so the two messages differ
                /// only in payload length.
                /// </summary>
                public WaitableRevealMessage RequestFixedvariableWaitableMessage(string id, byte index)
                {

                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 14,
                        IsFeedback = true,
                        PayLoad = new List<byte>() { index },
                        IgnoreLength = true,
                    };

                    return m;
                }

                public WaitableRevealMessage RequestAllFixedvariableWaitableMessage(string id)
                {

                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 14,
                        IsFeedback = true,
                        PayLoad = new List<byte>() { },
                        IgnoreLength = true,
                    };

                    return m;
                }


                /// <summary>
                /// Opcodes from here on are written in hex: 0x13 is 19, and 0x15 below is 21.
                /// </summary>
                public WaitableRevealMessage RequestAcquisitionConfigurationWaitableMessage(string id)
                {

                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 0x13,
                        IsFeedback = true,
                        PayLoad = new List<byte>() { },

                        IgnoreLength = true,
                    };

                    return m;
                }

                public WaitableRevealMessage RequestNumberOfVariablesWaitableMessage(string id)
                {
                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 0x15,
                        IsFeedback = true,
                        PayLoad = new List<byte>() {  },
                        IgnoreLength = true,
                    };

                    return m;
                }


                /// <summary>
                /// Opcode 4 with an empty payload and Subscribe set to true; this is the only
                /// factory in this class that sets Subscribe.
                /// </summary>
                public WaitableRevealMessage VariableStreamWaitableMessage(string id)
                {

                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 0x04,
                        IsFeedback = true,
                        PayLoad = new List<byte>() { },
                        IgnoreLength = true,
                        Subscribe = true,
                    };

                    return m;
                }

                public WaitableRevealMessage ChecksumWaitableMessage(string id)
                {

                    // Same opcode 4 as the stream message but without Subscribe. The payload is
                    // the two bytes 0xff 0xff, and PayloadMask holds the same two bytes.
                    var m = new WaitableRevealMessage(id)
                    {
                        API = 10,
                        OpCode = 0x04,
                        IsFeedback = true,
                        PayLoad = new List<byte>() { 0xff, 0xff },
                        PayloadMask = new List<byte>() { 0xff, 0xff },
                        IgnoreLength = true,
                    };

                    return m;
                }
    }
}
