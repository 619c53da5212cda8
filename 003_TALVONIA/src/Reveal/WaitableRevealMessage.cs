using System.Collections.Generic;
using System.Linq;
using ZalreLin.Packets;

namespace TALVONIA.Reveal
{
    /// <summary>
    /// An expected Reveal packet. API, opcode and the feedback flag always have to match; a source
    /// or destination below 0 and a null flag, payload or stream position match anything. The
    /// payload is compared under PayloadMask, padded with 0xFF.
    /// </summary>
    public class WaitableRevealMessage : WaitableMessage<RevealPacket>
    {
        private List<byte> payload;
        private List<byte> payloadMask;

        public WaitableRevealMessage(string id) : base(id)
        {
        }

        public byte API { get; set; }
        public byte OpCode { get; set; }
        public bool IsFeedback { get; set; }
        public bool? IsFragmented { get; set; }
        public bool? MoreMessagePending { get; set; }
        public int Source { get; set; } = -1;
        public int Destination { get; set; } = -1;
        public List<byte> PayLoad { get { if (payload == null) payload = new List<byte>(); return payload; } set { payload = value; } }
        public List<byte> PayloadMask { get { if (payloadMask == null) payloadMask = new List<byte>(); return payloadMask; } set { payloadMask = value; } }

        /// <summary>
        /// Bytes each packet of a multi-packet stream starts with; when set, a packet matches only
        /// if its payload starts with them.
        /// </summary>
        public List<byte> MMPStreamPositionBytes { get; set; }

        public override bool CompareTo(RevealPacket data, bool setMessageMatch = true)
        {
            if (data.API != API || data.OpCode != OpCode || data.IsFeedback != IsFeedback
                || (IsFragmented != null && data.IsFragmented != IsFragmented)
                || (MoreMessagePending != null && data.MoreMessagePending != MoreMessagePending)
                || (Source >= 0 && data.Source != Source)
                || (Destination >= 0 && data.Destination != Destination))
            {
                return false;
            }
            byte[] incoming = data.PayLoad;
            if (MMPStreamPositionBytes != null && !incoming.Take(MMPStreamPositionBytes.Count).SequenceEqual(MMPStreamPositionBytes))
            {
                return false;
            }
            if (payload != null)
            {
                if (incoming.Length != payload.Count && !IgnoreLength)
                {
                    return false;
                }
                for (int i = 0; i < payload.Count && i < incoming.Length; i++)
                {
                    byte mask = (payloadMask != null && i < payloadMask.Count) ? payloadMask[i] : (byte)0xFF;
                    if ((payload[i] & mask) != (incoming[i] & mask))
                    {
                        return false;
                    }
                }
            }
            if (setMessageMatch)
            {
                messageMatch = data;
            }
            return true;
        }

        public override WaitableMessage<RevealPacket> Copy()
        {
            return new WaitableRevealMessage(ID)
            {
                API = API,
                OpCode = OpCode,
                IsFeedback = IsFeedback,
                IsFragmented = IsFragmented,
                MoreMessagePending = MoreMessagePending,
                Source = Source,
                Destination = Destination,
                payload = payload,
                payloadMask = payloadMask,
                MMPStreamPositionBytes = MMPStreamPositionBytes,
                IgnoreLength = IgnoreLength,
                Subscribe = Subscribe,
                messageMatch = messageMatch
            };
        }
    }

    /// <summary>
    /// The expected packets of one request. RevealAck holds the result code of the module's
    /// acknowledgement (the "__ACK__" message), INVALID until it arrives.
    /// </summary>
    public class WaitableRevealMessageQueue : WaitableMessageQueue<RevealPacket>
    {
        public RequestDataResult RevealAck
        {
            get
            {
                RevealPacket ack = ReceivedMessages.LastOrDefault(i => i.ID == "__ACK__")?.MessageMatch;
                return ack != null && ack.PayLoad.Length > 0 ? (RequestDataResult)ack.PayLoad[0] : RequestDataResult.INVALID;
            }
        }
    }
}
