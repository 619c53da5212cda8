/*
 * Decodes setting file replies in three shapes. SettingFileInfo reads ACU and HMI CRC, address and
 * length fields at fixed offsets, then computes the setting file's end address from a big-endian
 * address plus a length. SettingFileInfoById reads an id, raw CRC bytes and a size.
 * SettingFileDataById reads an id, an offset and the rest of the payload as data. Each keeps only
 * the last packet's values and returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class SettingFileInfo : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        /// <summary>
        /// ACU CRC 
        /// </summary>
        public ushort AcuCRC { get; set; }
        /// <summary>
        /// ACU start Address
        /// </summary>
        public UInt32 AcuAddress { get; set; }
        /// <summary>
        /// ACU Length
        /// </summary>
        public UInt32 AcuLength { get; set; }
        /// <summary>
        /// HMI CRC 
        /// </summary>
        public ushort HmiCRC { get; set; }
        /// <summary>
        /// HMI Starting Address
        /// </summary>
        public UInt32 HmiAddress { get; set; }
        /// <summary>
        /// HMI length
        /// </summary>
        public UInt32 HmiLength { get; set; }

        public byte[] SettingFileAddress { get; set; }
        public byte[] SettingFileLength { get; set; }
        public byte[] SettingFileEndAddress { get; set; }



        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (
                 var packet in
                     incomingMessages)
            {
                // The first twenty bytes hold the ACU CRC (0-1), address (2-5) and length (6-9),
                // then the HMI CRC (10-11), address (12-15) and length (16-19), all read in host
                // byte order by BitConverter.
                AcuCRC = BitConverter.ToUInt16(packet.PayLoad, 0);
                AcuAddress = BitConverter.ToUInt32(packet.PayLoad, 2);
                AcuLength = BitConverter.ToUInt32(packet.PayLoad, 6);
                HmiCRC = BitConverter.ToUInt16(packet.PayLoad, 10);
                HmiAddress = BitConverter.ToUInt32(packet.PayLoad, 12);
                HmiLength = BitConverter.ToUInt32(packet.PayLoad, 16);
                SettingFileAddress = packet.PayLoad.Skip(20).Take(4).ToArray();
                SettingFileLength = packet.PayLoad.Skip(24).Take(4).ToArray();
                // The setting file address is treated as big-endian: on a little-endian host the
                // four bytes are reversed before conversion, so {0x00, 0x01, 0x00, 0x00} becomes
                // 0x00010000.
                UInt32 address = BitConverter.ToUInt32(BitConverter.IsLittleEndian ? SettingFileAddress.Reverse().ToArray() : SettingFileAddress, 0);
                // SettingFileHelper.ConvertArrayToLong converts the length from index 0 of a list
                // copy of the four length bytes.
                UInt32 length = SettingFileHelper.ConvertArrayToLong(SettingFileLength.ToList(), 0);
                // In the default unchecked context the UInt32 sum wraps on overflow, and GetBytes
                // writes the end address in host byte order; address 0x00010000 with length 0x100
                // gives 0x00010100.
                SettingFileEndAddress = BitConverter.GetBytes(address += length);
            }
            return true;
        }
    }

    public class SettingFileInfoById : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte SettingFileId { get; set; }
        public byte[] CRC { get; set; }
        public Int16 Size { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in
                     incomingData)
            {
                SettingFileId = packet.PayLoad[0];
                // The CRC is kept as its two raw bytes in payload order; Size comes from bytes 3
                // and 4 passed through FixEndianess(false) and then BitConverter.ToInt16.
                CRC = packet.PayLoad.Skip(1).Take(2).ToArray();
                Size = BitConverter.ToInt16(packet.PayLoad.Skip(3).Take(2).ToArray().FixEndianess(false), 0);
            }
            return true;
        }
    }

    public class SettingFileDataById : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte SettingFileId { get; set; }
        public Int16 Offset { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (
                    var packet in
                        incomingData)
            {
                SettingFileId = packet.PayLoad[0];
                // The offset is read from bytes 1 and 2 the same way as the by-id size; every byte
                // from index 3 on becomes Data, so an empty tail gives an empty array.
                Offset = BitConverter.ToInt16(packet.PayLoad.Skip(1).Take(2).ToArray().FixEndianess(false), 0);
                Data = packet.PayLoad.Skip(3).ToArray();
            }
            return true;
        }
    }
}
