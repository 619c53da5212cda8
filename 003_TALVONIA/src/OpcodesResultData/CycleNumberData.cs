/*
 * Reads a one-byte cycle count from a response. ParseData stores the first payload byte of each
 * packet, so with several packets the last one's byte wins, and it returns true in every case.
 */
namespace TALVONIA.OpcodesResultData
{
    using System.Collections.Generic;
    using Reveal;
    using ZalreLin.Packets;

    public class CycleNumberData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte NumberOfCycles { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // An empty payload makes this index throw.
                this.NumberOfCycles = item.PayLoad[0];
            }

            return true;
        }
    }
}
