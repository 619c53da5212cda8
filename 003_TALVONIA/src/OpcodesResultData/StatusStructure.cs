/*
 * Parses a status-structure response into a count byte, stored as StatusNoVaraibles, and the
 * remaining bytes as raw Structures. The last packet in the sequence overwrites earlier ones, and
 * ParseData returns true.
 */
namespace TALVONIA.OpcodesResultData
{
    using System.Collections.Generic;
    using System.Linq;
    using Reveal;
    using ZalreLin.Packets;

    public class StatusStructure : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }

        public byte[] Structures { get; set; }
        public byte StatusNoVaraibles { get; set; }
        /// <summary>
        /// ParseData does not set RegulationPosition; it keeps whatever the caller assigns.
        /// </summary>
        public byte RegulationPosition { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            

            foreach (var item in incomingData)
            {
                StatusNoVaraibles = item.PayLoad[0];
                Structures = item.PayLoad.Skip(1).ToArray();
            }

            return true;
        }
    }

   
}
