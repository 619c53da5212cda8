/*
 * Reads the data rate from payload byte 0 and the transmit power table index from byte 1. Each
 * packet overwrites both, so the last one wins.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GetCurrentTxPower : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        /* payload should contain:
* 1 Data Rate  
* 2 Power table index 
*/
        public byte DataRate { get; set; }
        public byte Power { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in incomingData)
            {
                DataRate = packet.PayLoad[0];
                // Stored as the raw table index, with no conversion to a power level.
                Power = packet.PayLoad[1];
            }
            return true;
        }
    }
}
