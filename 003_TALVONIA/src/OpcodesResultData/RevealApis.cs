/*
 * Holds the raw list of API bytes from a reveal reply, taking the whole payload of the last packet
 * as it is.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class RevealApis : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte[] ListOfAPIs { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                // ToArray makes a new array, so later changes to the packet's payload do not reach
                // ListOfAPIs.
                ListOfAPIs = data.PayLoad.ToArray();
            }
            return true;
        }

    }
}
