/*
 * Holds one fault record of four bytes: index, code, sub-code and engineering code.
 * AllSavedFaultCodes fills instances directly, while ParseData here reads the first four payload
 * bytes of each packet.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class SavedFaultCode : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }

        public byte FaultIndex { get; set; }
        public byte Code { get; set; }
        public byte SubCode { get; set; }
        public byte EngineeringCode { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Packets with an empty payload are skipped and leave the previous values in
                // place, so the last non-empty packet wins.
                if (item.PayLoad.Length != 0)
                {
                    FaultIndex = item.PayLoad[0];
                    Code = item.PayLoad[1];
                    SubCode = item.PayLoad[2];
                    EngineeringCode = item.PayLoad[3];
                }
            }

            return true;
        }
    }
}
