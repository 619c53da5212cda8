using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ZalreLin.Utilities;

namespace ZalreLin.Packets
{
    [Guid(ClassId)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    /// <summary>
    /// Raw Intelligent Networking atomic message packet, as described in it's technical specifications
    /// </summary>
    public class SimplePeltarenPacket : IMessage
    {
        /// <summary>
        /// Exposed COM Identified, to be changed for each version of class for language fixity
        /// </summary>
        internal const string ClassId =
            "BE54351D-4BCC-44D2-9E76-21688F11122F";

        private byte sap;
        /// <summary>
        /// Service Access Point of Message, fixed to 4 for RevealPacket, 0x01 or 0x02 for TDD Packets
        /// </summary>
        public byte SAP { get { return sap; } set { sap = value; } }
        private byte source;
        /// <summary>
        /// Message Source
        /// </summary>
        public byte Source { get { return source; } set { source = value; } }
        private byte destination;
        /// <summary>
        /// Message Destination
        /// </summary>
        public byte Destination { get { return destination; } set { destination = value; } }
        private List<byte> payload;
        /// <summary>
        /// Get or Set Message Payload
        /// </summary>
        public List<byte> Payload
        {
            // The list is created on first access.
            get { if (payload == null) payload = new List<byte>(); return payload; }
            set { payload = value; }
        }
        private byte crc1;
        private byte crc2;
        
        /// <summary>
        /// Constructor, all attributes are null.
        /// </summary>
        public SimplePeltarenPacket() { }
        /// <summary>
        /// String representation of SimplePeltarenPacket. Byte are represented in HEX format
        /// </summary>
        /// <returns>String of Representative coded Packet</returns>
        public override string ToString()
        {
            List<string> rs = new List<string>();
            foreach (byte s in this.ToArray())
            {
                rs.Add(s.ToString("X2"));
            }
            return string.Join(",", (rs.ToArray()));
        }

        /// <summary>
        /// Parsing from Array of bytes to SimplePeltarenPacket
        /// </summary>
        /// <param name="swpacketarray">Array STD Simple Peltaren Packet</param>
        /// <returns>TRUE if valid</returns>
        public bool SetSimplePeltarenPacketArray(byte[] swpacketarray)
        {
            // Layout is source, destination, SAP, then payload. All three are full bytes, not
            // nibbles.
            if (swpacketarray.Length >= 3)
            {
                this.source = swpacketarray[0];
                this.destination = swpacketarray[1];
                this.sap = swpacketarray[2];
                // Bytes replace any payload already present.
                this.Payload.Clear();
                this.Payload.AddRange(swpacketarray.Skip(3).ToArray());
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Convert SimplePeltarenMessage to Byte Array
        /// </summary>
        /// <returns>Array of Bytes containing Simple Peltaren Packet</returns>
        public byte[] ToArray()
        {
            List<byte> res = new List<byte>
            {
                this.source,
                this.destination,
                this.sap
            };
            res.AddRange(Payload);
            return res.ToArray();
        }

        /// <summary>
        /// Wide Packet Message, with start byte, header, payload and CRC
        /// </summary>
        /// <returns></returns>
        public byte[] GetWideMessage()
        {
            // 0xED is the start byte and is left out of the CRC.
            List<byte> res = new List<byte> { 0xED };
            byte Destination = (byte)(this.Destination & 0x0F);
            Destination |= (byte)((this.Source << 4) & 0xF0);
            res.Add(Destination);
            // Only the low 4 bits of the count fit, so payloads above 15 bytes wrap, e.g. 17 gives
            // 1.
            byte Service = (byte)((this.Payload.Count) & 0x0F);
            Service |= (byte)((SAP << 4) & 0xF0);
            res.Add(Service);
            foreach (byte n in Payload)
            {
                res.Add(n);
            }
            // The CRC is recomputed on every call so it matches the current header and payload.
            // CRC-16 starts at 0xFFFF and runs over the header and payload bytes. It is
            // appended low byte first.
            ushort crc = 65535;
            for (int n = 1; n < res.Count; n++)
            {
                crc = Crc16.FastCRCUpd(crc, res[n]);
            }
            crc1 = (byte)(crc & 0xFF);
            crc2 = (byte)((crc >> 8) & 0xFF);
            res.Add(crc1);
            res.Add(crc2);
            return res.ToArray();
        }

        /// <summary>
        /// Abstraction to convert in peltaren packet
        /// </summary>
        /// <param name="wide_data"></param>
        /// <returns></returns>
        public bool SetWideMessage(byte[] wide_data)
        {
            bool res = false;
            if (wide_data.Length >= 3)
            {
                this.source = (byte)((wide_data[1] >> 4) & 0x0F);
                this.destination = (byte)((wide_data[1]) & 0x0F);
                this.sap = (byte)((wide_data[2] >> 4) & 0x0F);
                byte payloadlength = (byte)((wide_data[2]) & 0x0F);
                Payload.Clear();
                int i;
                // The copy stops at the length nibble or at the end of the array, whichever comes
                // first.
                for (i = 0; i < payloadlength && (i + 3) < wide_data.Length; i++)
                {
                    Payload.Add(wide_data[i + 3]);
                }
                // The two bytes after the payload are kept as the CRC. If they are missing, the
                // index throws and is ignored; GetWideMessage computes the CRC itself.
                try
                {
                    this.crc1 = wide_data[i + 3];
                    this.crc2 = wide_data[i + 4];
                }

                catch
                {
                }
                res = true;
            }
            return res;
            
        }
    }
}
