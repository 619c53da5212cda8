/*
 * Splits a status response into a product type taken from the first payload byte and a raw Status
 * array of all later bytes. Each packet overwrites both, so only the last packet counts, and
 * ParseData returns true.
 */
namespace TALVONIA.OpcodesResultData
{
    using System.Collections.Generic;
    using System.Linq;
    using Reveal;
    using ZalreLin.Packets;

    public class StatusData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }

        public byte[] Status { get; set; }
        public byte ProductType { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                this.ProductType = item.PayLoad[0];
                this.Status = item.PayLoad.Skip(1).ToArray();
            }

            return true;
        }
    }
}
