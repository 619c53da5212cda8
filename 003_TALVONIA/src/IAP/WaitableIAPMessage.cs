/*
 * Describes an expected IAP packet as a set of optional criteria and decides whether an incoming
 * packet matches them. Criteria left unset are skipped. Payload bytes are compared through a
 * per-byte mask that FixBinaryMask pads with 0xFF, so every byte not masked off must match
 * exactly.
 */
using System.Linq;
using System.Collections.Generic;
using System;

using ZalreLin;
using ProgramAgentLib;

namespace TALVONIA.IAP
{
    public class WaitableIAPMessage : WaitableMessage<IAPPacket>
    {
        public int? Source { get; set; }
        public int? Destination { get; set; }

        public IAPPacket.CMD_ID? CmdID { get; set; }
        
        public byte? Count { get; set; }
        public Boolean? Fbd_Status { get; set; }

        List<byte> payload=null;
        /// <summary>
        /// The getter creates an empty list on first read, so merely reading Payload turns on the
        /// payload check in CompareTo.
        /// </summary>
        public new List<byte> Payload { get { if (payload == null) payload = new List<byte>(); return payload; } set { payload = value; } }

        List<byte> payloadmask=null;
        public new List<byte> PayloadMask { get { if (payloadmask == null) payloadmask = new List<byte>(); return payloadmask; } set { payloadmask = value; } }

        public WaitableIAPMessage(string id):base(id)
        {
        }

        /// <summary>
        /// Checks the criteria in order and returns false at the first mismatch. Without
        /// IgnoreLength, the payload lengths must be equal. When an earlier match is stored,
        /// comparison starts diff bytes into Payload: with a 6-byte Payload and a 2-byte earlier
        /// match, Payload[2..5] is compared with data[0..3]. On success, data is stored as
        /// messageMatch unless setMessageMatch is false.
        /// </summary>
        public override bool CompareTo(IAPPacket data, bool setMessageMatch = true)
        {
            Boolean result = false;
            if (this.Source != null)
            {
                result = this.Source.Equals(data.Source);
                if (!result)
                    return result;
            }
            if (this.Destination != null)
            {
                result = this.Destination.Equals(data.Destination);
                if (!result)
                    return result;
            }
            if (this.CmdID != null)
            {
                result = this.CmdID.Equals(data.Cmd_Id);
                if (!result)
                    return result;
            }
            if (this.Fbd_Status != null)
            {
                result = this.Fbd_Status.Equals(data.Fbd_Status);
                if (!result)
                    return result;
            }
            if (this.Count != null)
            {
                result = this.Count.Equals(data.Count);
                if (!result)
                    return result;
            }
            if (this.payload != null)
            {
                result = (data.Payload.Count == Payload.Count) || (this.IgnoreLength);
                FixBinaryMask();
                int diff = messageMatch!=null?messageMatch.Payload.Count:0;
                for (int i = 0; i < Payload.Count - diff && result == true && i < data.Payload.Count; i++)
                {
                    if ((Payload[i + diff] & PayloadMask[i + diff]) != (data.Payload[i] & PayloadMask[i + diff]))
                        result = false;
                }
                if (!result)
                    return result;
            }

            if (setMessageMatch)
                messageMatch = data;
            return true;
        }

        /// <summary>
        /// A null mask becomes all 0xFF for the current payload. A shorter mask is padded, so
        /// payload 4 with mask 2 gains two 0xFF bytes; a longer mask is left as it is.
        /// </summary>
        void FixBinaryMask()
        {
            if (payloadmask == null)
            {
                PayloadMask = new List<byte>();
                foreach (byte b in Payload)
                {
                    PayloadMask.Add(0xff);
                }
            }
            else
            {
                if (PayloadMask.Count != Payload.Count)
                {
                    int cnt = Payload.Count - PayloadMask.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        PayloadMask.Add(0xff);
                    };
                }

            }
        }
    }
}
