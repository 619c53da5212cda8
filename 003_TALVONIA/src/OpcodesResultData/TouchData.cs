using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class TouchData : IRevealData
    {
        public RequestDataResult RequestResult
        {
            get;
            set;
        }
      
        [XmlIgnore]
        public string MessageId { get; set; }

        public byte DeviceId { get; set; }
        public byte RequestKeyId { get; set; }
        public bool KeyStatus { get; set; }
        public ushort Raw { get; set; }
        public ushort Reference { get; set; }
        public ushort Threshold{ get; set; }
        public Int16 Delta { get; set; }


        /// <summary>
        /// Only the last packet's values survive. The payload must have at least 12 bytes, or the
        /// indexing throws.
        /// </summary>
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {

            foreach (var packet in incomingData)
            {
                /*pay load for the MDP_DIAGNOSTIC_CURRENT_TESTS_TOUCH_TESTS command as follows:
                * 1 DeviceID - DeviceID of the touch instance in question 
                * 2 KeyID - KeyID of the touch in question 
                * 3-4 RawValue - current raw value of the button 
                * 5-6 Reference - current reference value 
                * 7-8 Threshold - current threshold value 
                */
                DeviceId = packet.PayLoad[0];
                RequestKeyId = packet.PayLoad[1];
                // convert little endian to big endian
                byte[] rawBytes = new byte[]{ packet.PayLoad[2],packet.PayLoad[3] };                
                rawBytes = rawBytes.FixEndianess(isLittleEndian: false);
                Raw = BitConverter.ToUInt16(rawBytes, 0);
                var refBytes = new byte[] { packet.PayLoad[4], packet.PayLoad[5] };
                refBytes = refBytes.FixEndianess(isLittleEndian: false);
                Reference = BitConverter.ToUInt16(refBytes, 0);
                var threBytes = new byte[] { packet.PayLoad[6], packet.PayLoad[7]};
                threBytes = threBytes.FixEndianess(isLittleEndian: false);
                Threshold = BitConverter.ToUInt16(threBytes, 0);
                // Byte 8 is skipped. Any nonzero byte at index 9 counts as pressed.
                KeyStatus = packet.PayLoad[9] > 0;
                //check for the length for the extended/non extended
                var lowbyte = packet.PayLoad.Length > 12 ? packet.PayLoad[12] : packet.PayLoad[11];
                var highbyte = packet.PayLoad.Length > 12 ? packet.PayLoad[11] : (byte)0;
                byte[] deltaBytes = new byte[] { highbyte, lowbyte };
                deltaBytes = deltaBytes.FixEndianess(isLittleEndian: false);
                // Byte order here is high, low, so the decode reads big-endian despite the flag
                // name. For example, 0xFF 0xFE gives -2.
                Delta = BitConverter.ToInt16(deltaBytes, 0);
            }
            return true;

        }

      
    }
}
