/*
 * Keeps the unique-ID reply as raw bytes in SAID and as its UTF-8 decoding in UniqueId.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GetUniqueID : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte[] SAID { get; set; }
        public string UniqueId { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {

            foreach (var packet in incomingData)
            {
                // SAID holds a reference to the payload array itself, not a copy. Both fields come
                // from the last packet.
                SAID = packet.PayLoad;
                UniqueId = Encoding.UTF8.GetString(packet.PayLoad, 0, packet.PayLoad.Length);
            }
            return true;
        }
    }
}
