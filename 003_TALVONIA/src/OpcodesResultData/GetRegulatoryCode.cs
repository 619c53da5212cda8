/*
 * Reads the regulatory code from payload byte 0 into a nested enum where US is 1 and EU is 4.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GetRegulatoryCode : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public enum RegulatoryCodeEnum
        {
            US=1,
            EU=4
        }
        public RegulatoryCodeEnum RegulatoryCode { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in incomingData)
            {
                // An enum cast does not check the value, so any other byte, such as 2, is stored
                // as an unnamed enum value.
                RegulatoryCode = (RegulatoryCodeEnum)packet.PayLoad[0];
            }
            return true;
        }
    }
}
