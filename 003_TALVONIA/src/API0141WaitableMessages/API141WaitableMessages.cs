/*
 * Builds request filters for API 0x8D, with one factory per query. Each factory returns a new
 * WaitableRevealMessage that the caller holds and waits on. Every factory sets the same frame:
 * IsFeedback true, IgnoreLength true, and Source copied from the target argument. Only the opcode
 * and the payload bytes differ between methods, and no state is kept between calls.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using ZalreLin.Packets;

namespace TALVONIA.API0141WaitableMessages
{
    /// <summary>
    /// Request Command Responses for specific API
    /// </summary>
    public class API141WaitableMessages
    {
        public WaitableRevealMessage GetLinkStatus(string id, byte target)
        {
            // The target byte goes into Source, not the payload, so the payload stays empty.
            // GetUniqueID and GetMACAddress have the same shape with their own opcodes.
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x05,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>(),
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetUniqueID(string id, byte target)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x0F,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>(),
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetAntennaRSSI(string id, byte antennaId, byte target)
        {
            // The antenna id is the only payload byte, so one opcode serves every antenna and two
            // calls differ only in that byte.
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x0B,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>() { antennaId },
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetRegulatoryCode(string id, byte target)
        {
            // GetRegulatoryCode, GetCurrentTxPower and GetAntennaPowerConfiguration share opcode
            // 0x15 and differ only in their single payload byte (0x13, 0x07 and 0x11). Changing
            // that byte changes which of the three queries the message stands for.
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x15,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>() { 0x13 },
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetCurrentTxPower(string id, byte target)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x15,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>() { 0x07 },
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetAntennaPowerConfiguration(string id, byte target)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x15,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>() { 0x11 },
                IgnoreLength = true
            };
        }

        public WaitableRevealMessage GetMACAddress(string id, byte target)
        {
            return new WaitableRevealMessage(id)
            {
                API = 0x8D,
                OpCode = 0x0D,
                IsFeedback = true,
                Source = target,
                PayLoad = new List<byte>(),
                IgnoreLength = true
            };
        }
    }
}
