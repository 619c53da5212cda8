/*
 * Matches incoming extended simple packets against optional source, destination and SAP filters
 * and a masked byte payload, for use in a WaitableMessageQueue. A filter of -1 means any value.
 * The payload is required, and its mask is completed on each comparison before the bytes are
 * compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalreLin.Packets;

namespace TALVONIA
{
    class WaitableSimplePeltarenMessage : WaitableMessage<ExtendedSimplePeltarenPacket>
    {
        private int source = -1;
        private int destination = -1;
        private int sap = -1;
        private List<byte> payload;
        private List<byte> payloadmask;

        public int Source { get { return this.source; } set { this.source = value; } }
        public int Destination { get { return this.destination; } set { this.destination = value; } }
        public int SAP { get { return this.sap; } set { this.sap = value; } }
        /// <summary>
        /// Reading Payload or PayloadMask creates an empty list, so after any read the payload
        /// counts as set in CompareTo.
        /// </summary>
        public List<byte> Payload { get { if (payload == null) { payload = new List<byte>(); } return this.payload; } set { this.payload = value; } }
        public List<byte> PayloadMask { get { if (payloadmask == null) { payloadmask = new List<byte>(); } return this.payloadmask; } set { this.payloadmask = value; } }

        public WaitableSimplePeltarenMessage(string id)
            : base(id)
        {
        }

        public override int GetHashCode()
        {
            // List<T>.GetHashCode is reference-based, so the hash follows the list instance, not
            // its bytes.
            return this.ID.GetHashCode() + this.Payload.GetHashCode();
        }

        public override bool CompareTo(ExtendedSimplePeltarenPacket data, bool setMessageMatch = true)
        {
            bool compareToData = false;

            if (this.source >= 0)
            {
                compareToData = this.source.Equals(data.Source);
                if (!compareToData)
                {
                    return false;
                }
            }
            if (this.destination >= 0)
            {
                compareToData = this.destination.Equals(data.Destination);
                if (!compareToData)
                {
                    return false;
                }
            }
            if (this.sap >= 0)
            {
                compareToData = this.sap.Equals(data.SAP);
                if (!compareToData)
                {
                    return false;
                }
            }

            if (this.payload != null)
            {
                // Lengths must match unless IgnoreLength is set. The loop stops at the shorter
                // length, so with IgnoreLength only the common prefix is checked.
                compareToData = data.Payload.Count == this.Payload.Count || IgnoreLength;
                FixBinaryMask();
                for (int i = 0; (i < this.Payload.Count) && compareToData && (i < data.Payload.Count); i++)
                {                    
                    // A byte matches when both sides agree on the masked bits. For example,
                    // payload 0x12 with mask 0xF0 and data 0x1F both give 0x10, so they match.
                    if ((this.Payload[i] & this.PayloadMask[i]) != (data.Payload[i] & this.PayloadMask[i]))
                    {
                        compareToData = false;
                    }
                }

                if (!compareToData)
                {
                    return false;
                }
            }
            else
            {
                // A message without a payload never matches.
                return false;
            }

            if (setMessageMatch)
            {
                this.messageMatch = data;
            }
            return true;
        }
        private void FixBinaryMask()
        {
            // Without a mask, the payload itself becomes the mask, so a data byte matches only
            // when it has all of the payload's set bits. For example, payload 0x12 accepts 0x13
            // but not 0x10.
            if (payloadmask == null)
            {
                this.PayloadMask = new List<byte>(Payload);
            }
            else if (this.PayloadMask.Count != this.Payload.Count)
            {
                // A shorter mask is padded with 255 so the extra bytes are compared in full. A
                // longer mask gives a negative count and is left as is.
                int missing = Payload.Count - PayloadMask.Count;
                for (int i = 0; i < missing; i++)
                {
                    PayloadMask.Add(255);
                }
            }
        }
    }//eof class

    /// <summary>
    /// Declares an empty internal class with no members.
    /// </summary>
    class WaitableSimplePeltarenMessageQueue
    {

    }
}//eof namespace
