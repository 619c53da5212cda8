/*
 * Records which node sent a wakeup acknowledgement by copying each packet's source into Node and
 * keeping the last one; the payload is not read.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    /// <summary>
    /// Class for storing Opcode data for Wakeup Ack
    /// </summary>
    public class PublishWakeUpAckData : IRevealData
    {
        [XmlIgnore]
        public string MessageId { get; set; }
        public RequestDataResult RequestResult { get; set; }
        public byte Node { get; set; }


        /// <summary>
        /// Returns true even for an empty sequence, which leaves Node unchanged.
        /// </summary>
        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (
                var packet in
                    incomingMessages)
            {
                Node = packet.Source;
            }
            return true;
        }
    }
}
