/*
 * Decodes a cycle-name reply for one compartment, where byte 0 is the compartment number and the
 * rest is a run of two-byte cycle names. CycleNames.ParseData fills the lazily created
 * CycleNamesInfos holder. It keeps the raw pairs and also each pair read as a UInt16 after passing
 * through FixEndianess with isLittleEndian false. Each packet replaces the holder's arrays, so the
 * last one wins.
 */
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class CycleNames : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        private CycleNamesInfos cycleNamesInfo;
        public CycleNamesInfos CycleNamesInfo
        {
            get
            {
                if (cycleNamesInfo == null)
                {
                    // Created on first read so that ParseData can set its members without a null
                    // check.
                    cycleNamesInfo = new CycleNamesInfos();
                }
                return cycleNamesInfo;
            }
            set
            {
                cycleNamesInfo = value;
            }
        }
        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var item in incomingMessages)
            {
                CycleNamesInfo.CompartmentNumber = item.PayLoad[0];
                List<byte> cycleNames2Soap = new List<byte>();
                List<UInt16> cycleNames = new List<ushort>();
                //the first byte is the compartment number
                for (int loop = 1; loop < item.PayLoad.Length; loop += 2)
                {
                    byte[] bytes = item.PayLoad.Skip(loop).Take(2).ToArray();
                    //the name are in two bytes
                    cycleNames2Soap.AddRange(bytes);
                    bytes = bytes.FixEndianess(isLittleEndian: false);
                    UInt16 name = BitConverter.ToUInt16(bytes, 0);
                    cycleNames.Add(name);
                }
                CycleNamesInfo.CycleNamesInBytes = cycleNames2Soap.ToArray();
                CycleNamesInfo.CycleNames = cycleNames.ToArray();

            }
            return true;
        }

    }
    public class CycleNamesInfos
    {
        public byte[] CycleNamesInBytes { get; set; }
        public UInt16[] CycleNames { get; set; }
        public byte CompartmentNumber { get; set; }
    }
}
