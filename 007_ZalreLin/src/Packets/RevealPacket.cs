using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ZalreLin.Packets
{
    [Guid(ClassId)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    /// <summary>
    /// Rappresentation of RevealPacket (Industrial Networks Protocol)
    /// </summary>
    public class RevealPacket
    {
        /// <summary>
        /// Exposed COM Identified, to be changed for each version of class for language fixity
        /// </summary>
        internal const string ClassId =
            "9675F6E7-3207-4EBF-8855-89FE4C395AD3";

        byte source;
        /// <summary>
        /// Message Source
        /// </summary>
        public byte Source { get { return source; } set { source = value; } }
        byte destination;
        /// <summary>
        /// Message Destination
        /// </summary>
        public byte Destination { get { return destination; } set { destination = value; } }
        /// <summary>
        /// Service Access Point of Message, fixed to 4 for RevealPacket
        /// </summary>
        public static byte SAP { get { return 0x04; } }
        byte api;
        /// <summary>
        /// Application Programming Interface
        /// </summary>
        public byte API { get { return api; } set { api = value; } }
        /// <summary>
        /// Complete Opcode with IsFeedback, MoreMessagePending, IsFragmented have been gathered in teh Opcode 
        /// for synthetizing purposes
        /// </summary>
        public byte FullOpcode
        {
            get
            {
                // Bit 7 is MoreMessagePending, bit 6 IsFragmented, bit 5 IsFeedback and bits 0-4
                // the opcode. For example, flags MMP and feedback with opcode 3 give 0x80 | 0x20 |
                // 0x03 = 0xA3.
                return (byte)((MoreMessagePending ? 0x80 : 0x00) |
                    (IsFragmented ? 0x40 : 0x00) |
                    (IsFeedback ? 0x20 : 0x00) | (OpCode & 0x1F));
            }
            // This is the inverse of the getter. Opcode bits above 0x1F are dropped, so 0xA3 sets
            // MMP and feedback and gives OpCode 3.
            set
            {
                MoreMessagePending = (value & 0x80) > 0;
                IsFragmented = (value & 0x40) > 0;
                IsFeedback = (value & 0x20) > 0;
                OpCode = (byte)(value & 0x1F);
            }
        }
        byte payloadLength;
        /// <summary>
        /// Real Payload Length
        /// </summary>
        public byte PayLoadLength { get { return payloadLength; } set { payloadLength = value; } }
        /// <summary>
        /// List of bytes representing the message content
        /// </summary>
        private List<byte> payload = new List<byte>();
        /// <summary>
        /// Get or Set message content
        /// </summary>
        public byte[] PayLoad
        {
            get { return payload.ToArray(); }
            set
            {
                payload.Clear();
                payload.AddRange(value);
                // The byte cast wraps for payloads longer than 255 bytes, so PayLoadLength then
                // stops matching the real count.
                payloadLength = (byte)value.Length;
            }
        }
        byte opcode;
        /// <summary>
        /// Real Opcode and not the array of Opcode-isFeedback-MoreMessagePending-IsFragmented
        /// </summary>
        public byte OpCode { get { return opcode; } set { opcode = value; } }
        bool isFragmented;
        /// <summary>
        /// If true, the message is a fragment of a larger message
        /// </summary>
        public bool IsFragmented { get { return isFragmented; } set { isFragmented = value; } }
        bool isFeedback;
        /// <summary>
        /// If true, the message contain a command to be executed as response to this
        /// </summary>
        public bool IsFeedback { get { return isFeedback; } set { isFeedback = value; } }
        bool moreMessagePending;
        /// <summary>
        /// If true, the message is part of a sequence that need the node to answer to receive other messages
        /// </summary>
        public bool MoreMessagePending { get { return moreMessagePending; } set { moreMessagePending = value; } }

        /// <summary>
        /// Costructor with no input. Initialized the class with base values
        /// </summary>
        public RevealPacket()
        {
            api = 0x00;
            source = 0x00;
            destination = 0x00;
            opcode = 0x00;
            isFeedback = false;
            moreMessagePending = false;
            isFragmented = false;
        }

        /// <summary>
        /// Constructor with all fields specified
        /// </summary>
        /// <param name="api">Api</param>
        /// <param name="opcode">Opcode</param>
        /// <param name="source">Source</param>
        /// <param name="destination">Destination</param>
        /// <param name="isFeedback">IsFeedback</param>
        /// <param name="payload">Payload</param>
        public RevealPacket(byte api, byte opcode, byte source, byte destination, bool isFeedback, byte[] payload)
        {
            this.api = api;
            this.source = source;
            this.destination = destination;
            // In this overload bit 0x20 of opcode is ignored. IsFeedback comes only from the
            // isFeedback argument.
            this.opcode = (byte)(opcode & 0x1f);
            this.moreMessagePending = (opcode & 0x80) > 0;
            this.isFragmented = (opcode & 0x40) > 0;
            this.isFeedback = isFeedback;
            PayLoad = payload;
        }
        /// <summary>
        /// Constructor. The message is specifined by and array from which extract the data
        /// </summary>
        /// <param name="api">API</param>
        /// <param name="opcode">Opcode</param>
        /// <param name="source">Source</param>
        /// <param name="destination">Destination</param>
        /// <param name="payload">Payload</param>
        public RevealPacket(byte api, byte opcode, byte source, byte destination, byte[] payload)
        {
            this.api = api;
            this.source = source;
            this.destination = destination;
            this.opcode = (byte)(opcode & 0x1f);
            // Unlike the overload with an isFeedback argument, all three flags here are read from
            // the opcode byte.
            this.isFeedback = (opcode & 0x20) > 0;
            this.moreMessagePending = (opcode & 0x80) > 0;
            this.isFragmented = (opcode & 0x40) > 0;
            PayLoad = payload;
        }

        /// <summary>
        /// Decode Network "wide packet" into the instance of the class
        /// </summary>
        /// <param name="widepkt">Wide Packet Byte Array</param>
        /// <returns>TRUE if correctlt parsed</returns>
        public bool ParseWidePacket(byte[] widepkt)
        {
            bool result = false;
            try
            {
                // Index 0 is the start byte. The high nibble of byte 2 is the SAP, and only SAP 4
                // is accepted.
                if ((widepkt[2] & 0xf0) == 0x40)
                {

                    List<byte> pLoad = new List<byte>();
                    byte Byte1 = widepkt[1];
                    // Byte 1 holds the source in the high nibble and the destination in the low
                    // nibble.
                    source = (byte)((Byte1 >> 4) & 0x0f);
                    destination = (byte)(Byte1 & 0x0f);
                    // The length nibble counts the API and opcode bytes too, so 0x45 gives 3
                    // payload bytes. A nibble below 2 wraps to a large byte, the copy loop runs
                    // past the array, and the catch returns false.
                    this.payloadLength = ((byte)((widepkt[2] & 0x0f) - 2));
                    this.api = widepkt[3];
                    this.opcode = ((byte)(widepkt[4] & 0x1f));
                    this.isFeedback = ((widepkt[4] & 0x20) > 0);
                    this.isFragmented = ((widepkt[4] & 0x40) > 0);
                    this.moreMessagePending = ((widepkt[4] & 0x80) > 0);
                    payload = new List<byte>();
                    if (payloadLength > 0)
                    {
                        // Payload bytes start at index 5, after the start byte, address,
                        // SAP/length, API and opcode. The trailing CRC bytes are not read.
                        for (ushort i = 5; i < payloadLength + 5; i++)
                        {
                            payload.Add(widepkt[i]);
                        }
                    }
                    result = true;
                }
            }
            catch
            {

            }
            return result;
        }
        /// <summary>
        /// Decode SimplePeltarenPacket-represented message into the instance of the class
        /// </summary>
        /// <param name="data">SimplePeltarenPacket-represented message</param>
        /// <returns>TRUE if correctlt parsed</returns>
        public bool ParseSimplePeltarenMessage(SimplePeltarenPacket data)
        {
            bool result = false;
            try
            {
                if (data.SAP == SAP)
                {

                    List<byte> pLoad = new List<byte>();
                    source = data.Source;
                    destination = data.Destination;
                    // The payload count includes the API and opcode bytes, which are removed here.
                    // Fewer than two bytes returns false.
                    this.payloadLength = ((byte)(data.Payload.Count - 2));
                    if (data.Payload.Count >= 2)
                    {
                        this.api = data.Payload[0];
                        this.opcode = (byte)(data.Payload[1] & 0x1f);
                        this.isFeedback = ((data.Payload[1] & 0x20) > 0);
                        this.isFragmented = ((data.Payload[1] & 0x40) > 0);
                        this.moreMessagePending = ((data.Payload[1] & 0x80) > 0);
                        payload = new List<byte>();
                        for (ushort i = 2; i < payloadLength + 2; i++)
                        {
                            payload.Add(data.Payload[i]);
                        }
                        result = true;
                    }
                }
            }
            catch
            {

            }
            return result;
        }
        /// <summary>
        /// Get RevealPacket as SimplePeltaren Packet Message Std Byte Array
        /// </summary>
        /// <returns>Array represeting SimplePeltarenPacket-represented message</returns>
        public byte[] getWideMsg()
        {
            // The result has no start byte and no CRC. Its layout is address byte, SAP/length
            // byte, API, opcode, then payload. The length nibble is payload + 2 masked to 4 bits,
            // so 3 payload bytes give 0x45, and more than 13 wrap.
            List<byte> res = new List<byte> { (byte)((source << 4) | (destination & 0x0F)), (byte)((SAP << 4) | ((payloadLength + 2) & 0x0F)), this.api };
            res.Add((byte)(((isFeedback ? 0x20 : 0)) |
                ((isFragmented ? 0x40 : 0)) |
                ((moreMessagePending ? 0x80 : 0)) |
                (this.opcode & 0x1F)));
            res.AddRange(this.payload);
            return res.ToArray();
        }
        /// <summary>
        /// Obsolete, use getMessagePayload. 
        /// Get SimplePeltarenPacket Payload from instance data
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use GetMessagePayload and SendMessage function")]
        public byte[] getWidePayload()
        {
            // This builds the same bytes as ToMessagePayload: API, full opcode, payload.
            List<byte> res = new List<byte> { this.api };
            res.Add((byte)(((isFeedback ? 0x20 : 0)) |
                ((isFragmented ? 0x40 : 0)) |
                ((moreMessagePending ? 0x80 : 0)) |
                (this.opcode & 0x1F)));
            res.AddRange(this.payload);
            return res.ToArray();
        }

        /// <summary>
        /// Get MessagePayload
        /// </summary>
        /// <returns></returns>
        [System.Obsolete("Use ToMessagePayload, naming convention change")]
        public byte[] getMessagePayload()
        {
            return ToMessagePayload();
        }

        /// <summary>
        /// Get MessagePayload
        /// </summary>
        /// <returns></returns>
        public byte[] ToMessagePayload()
        {
            // This is the payload as carried inside a SimplePeltarenPacket: API first, then the
            // flags-plus-opcode byte, then the data.
            List<byte> res = new List<byte> { this.api };
            res.Add((byte)(((isFeedback ? 0x20 : 0)) |
                ((isFragmented ? 0x40 : 0)) |
                ((moreMessagePending ? 0x80 : 0)) |
                (this.opcode & 0x1F)));
            res.AddRange(this.payload);
            return res.ToArray();
        }
        /// <summary>
        /// Get SimplePeltarenPacket from the RevealPacket instance
        /// </summary>
        /// <returns>Instance of formatted SimplePeltaren Packet</returns>
        [System.Obsolete("Use ToSimplePeltarenPacket, naming convention change")]
        public SimplePeltarenPacket getSimplePeltarenPacket()
        {
            return ToSimplePeltarenPacket();
        }

        /// <summary>
        /// Get SimplePeltarenPacket from the RevealPacket instance
        /// </summary>
        /// <returns>Instance of formatted SimplePeltaren Packet</returns>
        public SimplePeltarenPacket ToSimplePeltarenPacket()
        {

            // API and full opcode become the first two payload bytes, which is the layout
            // ParseSimplePeltarenMessage expects.
            List<byte> listData = new List<byte> { this.api };
            listData.Add((byte)(((isFeedback ? 0x20 : 0)) |
                                ((isFragmented ? 0x40 : 0)) |
                                ((moreMessagePending ? 0x80 : 0)) |
                                (this.opcode & 0x1F)));
            listData.AddRange(this.payload);
            SimplePeltarenPacket n = new SimplePeltarenPacket();
            n.Source = Source;
            n.Destination = Destination;
            n.SAP = SAP;
            // Assigning Payload clears the packet's cached CRC, so GetWideMessage computes a fresh
            // one.
            n.Payload = new List<byte>();
            foreach (byte s in listData)
            {
                n.Payload.Add(s);
            }
            return n;
        }
        /// <summary>
        /// String-representation of RevealPacket
        /// </summary>
        /// <returns>String representing RevealPacket</returns>
        public override string ToString()
        {
            // Addresses, API and opcode are written in decimal. Payload bytes are written as
            // two-digit hex joined by '-'.
            StringBuilder res = new StringBuilder("Src:");
            res.Append(source);
            res.Append(",Dst:");
            res.Append(destination);
            if (isFeedback)
            {
                res.Append(",FBK");
            }
            else
            {
                res.Append(",CMD");
            }
            if (MoreMessagePending)
            {
                res.Append(",MMP");
            }
            if (IsFragmented)
            {
                res.Append(",FRAG");
            }
            res.Append(",API:");
            res.Append(api);
            res.Append(",Opcode:");
            res.Append(opcode);
            res.Append(",Payload:");
            res.Append(String.Join("-", payload.Select(i=>i.ToString("X2"))));
            return res.ToString();
        }
    }
}
