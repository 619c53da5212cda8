/*
 * Reads an antenna identifier from payload byte 0 and its signal strength from byte 1. The last
 * packet's values are kept.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GetAntennaRSSI : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public AntennaRSSI AntennaId { get; set; }
        public sbyte RSSI { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in incomingData)
            {
                AntennaId = (AntennaRSSI)packet.PayLoad[0];
                // The byte is reinterpreted as a signed two's-complement value, so 128-255 map to
                // -128 through -1. For example, 0xC4 (196) becomes -60.
                RSSI = (sbyte)packet.PayLoad[1];
            }

            return true;
        }
    }
}
