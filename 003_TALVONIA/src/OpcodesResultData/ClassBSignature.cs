/*
 * Copies the whole payload of the reply into ClassBSignatureData without decoding it.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class ClassBSignature : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }

        //this call returns the full payload containing the signature
        public byte[] ClassBSignatureData { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // ToArray makes a new array, so later changes to the packet's payload do not reach
                // this property. With several packets, only the last one's bytes are kept.
                ClassBSignatureData = item.PayLoad.ToArray();
            }
            return true;

        }
    }
}
