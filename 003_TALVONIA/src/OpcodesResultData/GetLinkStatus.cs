/*
 * Takes the link state from the first payload byte of each packet, so the last packet's byte
 * remains. An empty input leaves LinkState at its previous value, which is 0 for a new object.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GetLinkStatus : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte LinkState { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {

            foreach (var packet in incomingData)
            {
                LinkState = packet.PayLoad[0];
            }
            return true;
        }
    }
}
