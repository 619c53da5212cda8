/*
 * Decodes an acknowledgement from Reveal packets into a reason code, an API number and an opcode
 * taken from the first three payload bytes.
 */
using System.Collections.Generic;

using ZalreLin.Packets;
using System.Xml.Serialization;
using TALVONIA.Reveal;

namespace TALVONIA.OpcodesResultData
{
    public class RevealAck : IRevealData
    {
        private RequestDataResult requestResult = new RequestDataResult();

        public RequestDataResult RequestResult
        {
            get
            {
                return this.requestResult;
            }
            set
            {
                this.requestResult = value;
            }
        }

        /// <summary>
        /// XmlIgnore keeps MessageId out of XmlSerializer output.
        /// </summary>
        [XmlIgnore]
        public string MessageId
        {
            get;
            set;
        }

        public byte ReasonCode { get; set; }
        public byte API { get; set; }
        public byte Opcode { get; set; }
        
        /// <summary>
        /// Every packet overwrites the fields, so the last one wins. The method always returns
        /// true, and with no packets RequestResult keeps its initial value.
        /// </summary>
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (RevealPacket message in incomingData)
            {
                this.ReasonCode = message.PayLoad[0];
                this.API = message.PayLoad[1];
                this.Opcode = message.PayLoad[2];

                this.RequestResult = RequestDataResult.READY;
            }
            return true;
        }
    }
}
