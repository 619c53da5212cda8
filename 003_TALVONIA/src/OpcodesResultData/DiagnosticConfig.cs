/*
 * Stores the diagnostic configuration reply as a byte array with no decoding.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class DiagnosticConfig : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }

        public byte[] DiagnosticConfigInfo { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // Each packet replaces the array with a fresh copy of its payload, so after
                // several packets only the last one's bytes remain. An empty input leaves the
                // property unchanged.
                DiagnosticConfigInfo = item.PayLoad.ToArray();
            }
            return true;
        }
    }
}
