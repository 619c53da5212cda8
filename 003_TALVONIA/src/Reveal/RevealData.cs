/*
 * Extends a reveal packet with an XML-ignored message ID and a request result. ParseData feeds
 * each incoming packet, converted to a simple packet, into this object's own parser.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.Reveal
{
    public class RevealData : RevealPacket, IRevealData
    {
        #region IRevealData methods

        [XmlIgnore]
        public string MessageId { get; set; }

        public RequestDataResult RequestResult { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (RevealPacket rp in incomingData)
            {
                ParseSimplePeltarenMessage(rp.ToSimplePeltarenPacket());
            }
            // Returns true for any input, including an empty sequence.
            return true;
        }
        #endregion IRevealData methods

    }
}
