/*
 * Turns reply packets into a list of saved fault records of four payload bytes each. ParseData
 * walks every packet in order and cuts each payload into consecutive 4-byte groups, building one
 * SavedFaultCode per group. It then replaces AllFaultCodes with the collected array, and
 * NumberOfFaults is read from that array.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class AllSavedFaultCodes : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        /// <summary>
        /// Derived from AllFaultCodes, whose getter substitutes an empty array for null, so this
        /// reads 0 instead of throwing before any parse.
        /// </summary>
        public int NumberOfFaults { get { return AllFaultCodes.Length; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        private SavedFaultCode[] allFaultCodes;
        public SavedFaultCode[] AllFaultCodes
        {
            get
            {
                if (allFaultCodes == null)
                {
                    allFaultCodes = new SavedFaultCode[0];
                }
                return allFaultCodes;
            }
            set { allFaultCodes = value; }
        }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            // This local list shadows the property of the same name. The property is assigned only
            // once, after all packets are read, so an empty input leaves it as an empty array.
            List<SavedFaultCode> AllFaultCodes = new List<SavedFaultCode>();
            foreach (var packet in incomingData)
            {
                // Example: a 12-byte payload yields three records, starting at offsets 0, 4 and 8.
                for (int index = 0; index < packet.PayLoadLength; index += 4)
                {
                    var faultIndex = new SavedFaultCode();
                    faultIndex.FaultIndex = packet.PayLoad[index];
                    faultIndex.Code = packet.PayLoad[index + 1];
                    faultIndex.SubCode = packet.PayLoad[index + 2];
                    faultIndex.EngineeringCode = packet.PayLoad[index + 3];
                    AllFaultCodes.Add(faultIndex);
                }
            }
            this.AllFaultCodes = AllFaultCodes.ToArray();
            return true;
        }
    }
}
