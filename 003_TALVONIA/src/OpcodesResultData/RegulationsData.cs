/*
 * Splits a response payload into a leading product-type byte and the remaining bytes as raw
 * regulation data. Each packet overwrites both values, so only the last packet is kept, and
 * ParseData always returns true.
 */
namespace TALVONIA.OpcodesResultData
{
    using System.Collections.Generic;
    using System.Linq;
    using Reveal;
    using ZalreLin.Packets;

    public class RegulationsData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }

        public byte[] Regulations { get; set; }

        public byte ProductType { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                this.ProductType = item.PayLoad[0];
                // Skip(1) on a one-byte payload yields an empty array, not null.
                this.Regulations = item.PayLoad.Skip(1).ToArray();
            }

            return true;
        }
    }
}
