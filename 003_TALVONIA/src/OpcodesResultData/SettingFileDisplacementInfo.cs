/*
 * Holds five small response models for setting-file and flash exchanges, each an IRevealData whose
 * ParseData reads fixed byte positions out of every packet's payload. None of them accumulates:
 * each packet overwrites the properties, so with several packets only the last is kept, and an
 * empty sequence leaves them at their defaults. All of them return true. The 16-bit fields are
 * taken two bytes at a time, passed through FixEndianess with false and converted by
 * BitConverter.ToInt16, while the byte-array properties are copied raw.
 */
namespace TALVONIA.OpcodesResultData
{
    using System.Collections.Generic;
    using System.Linq;
    using Reveal;
    using ZalreLin.Packets;
    using System;
    using System.Collections;

    public class SettingFileDisplacementInfo : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public short SettingFilePointer { get; set; }
        public short SettingFileDisplacementId { get; set; }
        public byte[] CRC { get; set; }
        public byte DisplacementSize { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Layout: bytes 0-1 are the pointer, 2-3 the displacement id, 4-5 the CRC and byte
                // 6 the size, so the payload needs at least seven bytes or the read at index 6
                // throws.
                this.SettingFilePointer = BitConverter.ToInt16(item.PayLoad.Skip(0).Take(2).ToArray().FixEndianess(false), 0);
                this.SettingFileDisplacementId = BitConverter.ToInt16(item.PayLoad.Skip(2).Take(2).ToArray().FixEndianess(false), 0);
                // CRC keeps its two bytes in payload order, with no conversion.
                this.CRC = item.PayLoad.Skip(4).Take(2).ToArray();
                this.DisplacementSize = item.PayLoad[6];
            }

            return true;
        }
    }

    public class SettingFileDisplacementData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public short SettingFilePointer { get; set; }
        public short SettingFileDisplacementId { get; set; }
        public short Offset { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Same pointer and id header as SettingFileDisplacementInfo, then a 16-bit offset
                // at bytes 4-5; everything from byte 6 on is Data, which is empty for a six-byte
                // payload.
                this.SettingFilePointer = BitConverter.ToInt16(item.PayLoad.Skip(0).Take(2).ToArray().FixEndianess(false), 0);
                this.SettingFileDisplacementId = BitConverter.ToInt16(item.PayLoad.Skip(2).Take(2).ToArray().FixEndianess(false), 0);
                this.Offset = BitConverter.ToInt16(item.PayLoad.Skip(4).Take(2).ToArray().FixEndianess(false), 0);
                this.Data = item.PayLoad.Skip(6).ToArray();
            }

            return true;
        }
    }

    public class HMISettingFileData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte[] Offset { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Offset stays a raw four-byte array and is not converted to a number; Take(4) on
                // a shorter payload just returns fewer bytes.
                this.Offset = item.PayLoad.Take(4).ToArray();
                this.Data = item.PayLoad.Skip(4).ToArray();
            }

            return true;
        }
    }

    public class SettingFileFlashAlignment : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte FlashAlignment { get; set; }


        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Only the first payload byte is read; any further bytes are ignored.
                FlashAlignment = item.PayLoad[0];
            }

            return true;
        }
    }

    public class FlashProcessDone : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte OpcodeRequested { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Stores the first payload byte; the rest of the payload is ignored.
                this.OpcodeRequested = item.PayLoad[0];
            }

            return true;
        }
    }
}
