using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZalreLin.Packets
{
    [Guid(ClassId)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisibleAttribute(true)]
    /// <summary>
    /// Representation of anc TDD Packet, as defined by the Networks Proticol Specifications
    /// </summary>
    public class TDDPacket
    {
        internal const string ClassId =
            "F4CAAC79-6C63-4099-9850-9122CCD605FC";

        /// <summary>
        /// Message Source
        /// </summary>
        public byte Source { get; set; }
        /// <summary>
        /// Message Destination
        /// </summary>
        public byte Destination { get; set; }
        /// <summary>
        /// Message Mode Type Change
        /// </summary>
        public ModeType Mode { get; set; }
        /// <summary>
        /// Message Payload Lenght
        /// </summary>
        public byte Length { get; set; }
        /// <summary>
        /// Message Payload
        /// </summary>
        public byte[] Payload { get; set; }
        /// <summary>
        /// Message Type
        /// </summary>
        [ComVisibleAttribute(true)]
        public enum ModeType
        {
            /// <summary>
            /// These values equal the TDD SAP codes 1 and 2, so Mode and SAP are cast into each
            /// other directly.
            /// </summary>
            Non_Response = 1,
            Response = 2
        };
        /// <summary>
        /// Message Service Access Point
        /// </summary>
        public enum SAP
        {
            UTDD = 0x01,
            ATDD = 0x02
        }
        /// <summary>
        /// Costructor of the class
        /// <para>All attributes are initialized to their default values</para>
        /// </summary>
        public TDDPacket()
        {
            Source = 0x00;
            Destination = 0x00;
            Mode = ModeType.Non_Response;
            Length = 0x00;
            Payload = new byte[0];
        }

        /// <summary>
        /// Parse a wide packet and store data in the instance of TDDPAcket
        /// </summary>
        /// <param name="data">Wide Packet to be parsed</param>
        /// <returns>TRUE if valid WidPacket, otherwise false</returns>
        public bool ParseWidePacket(byte[] data)
        {
            try
            {
                // data[2] is read below, so a 2-byte array throws. The catch turns that into
                // false.
                if (data.Length > 1)
                {
                    // The SAP nibble must be 1 or 2, and it is stored as Mode.
                    if (((data[2] >> 4) & 0x0F) > 0 && ((data[2] >> 4) & 0x0F) < 3)
                    {
                        Source = (byte)((data[1] >> 4) & 0x0F);
                        Destination = (byte)(data[1] & 0x0F);
                        Mode = (ModeType)((data[2] >> 4) & 0x0F);
                        // TDD frames have no API or opcode bytes. The length nibble is the whole
                        // payload, and it starts at index 3.
                        Length = (byte)(data[2] & 0x0F);
                        Payload = new byte[Length];
                        for (int i = 0; i < Length; i++)
                        {
                            Payload[i] = data[i + 3];
                        }
                        return true;
                    }
                    return false;
                }
            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// Parse a SimplePeltarenPacket and store data in the instance of TDDPAcket
        /// </summary>
        /// <param name="data">SimplePeltarenPacket to be parsed</param>
        /// <returns>TRUE if valid SimplePeltarenPacket, otherwise false</returns>
        public bool ParseSimplePeltarenMessage(SimplePeltarenPacket data)
        {
            try
            {
                if (data.SAP > 0 && data.SAP < 3)
                {
                    Source = data.Source;
                    Destination = data.Destination;
                    Mode = (ModeType)data.SAP;
                    // The byte cast keeps only count mod 256, so longer payloads are cut short.
                    Length = (byte)data.Payload.Count;
                    Payload = new byte[Length];
                    for (int i = 0; i < Length; i++)
                    {
                        Payload[i] = data.Payload[i];
                    }
                    return true;
                }
                return false;
            }
            catch
            { }
            return false;
        }
        /// <summary>
        /// convert the instance of TDDPaccket to SimplePeltaren Packet
        /// </summary>
        /// <returns>Instance of SimplePeltarenPacket class</returns>
        [Obsolete("Use ToSimplePeltarenPacket, naming convention change")]
        public SimplePeltarenPacket getSimplePeltarenPacket()
        {
            return ToSimplePeltarenPacket();
        }

        /// <summary>
        /// convert the instance of TDDPaccket to SimplePeltaren Packet
        /// </summary>
        /// <returns>Instance of SimplePeltarenPacket class</returns>
        public SimplePeltarenPacket ToSimplePeltarenPacket()
        {
            List<byte> listData = new List<byte>();
            listData.AddRange(Payload);
            SimplePeltarenPacket n = new SimplePeltarenPacket();
            n.Source = Source;
            n.Destination = Destination;
            // Mode is written back as the SAP, mirroring the parse.
            n.SAP = (byte)Mode;
            n.Payload = new List<byte>();
            foreach (byte s in listData)
            {
                n.Payload.Add(s);
            }
            return n;
        }

        /// <summary>
        /// Get Message Payload from the instance data
        /// </summary>
        /// <returns>Array of Bytes containing the message content</returns>
        [Obsolete("Use ToMessagePayload, naming convention change")]
        public byte[] getMessagePayload()
        {
            return ToMessagePayload();
        }

        /// <summary>
        /// Get Message Payload from the instance data
        /// </summary>
        /// <returns>Array of Bytes containing the message content</returns>
        public byte[] ToMessagePayload()
        {
            // For TDD packets this is simply the Payload copied.
            return ToSimplePeltarenPacket().Payload.ToArray();
        }
    }
}
