/*
 * Holds two two-byte response models. SystemMode casts payload bytes 0 and 1 to the mode and
 * sub-mode enums, and RegulationById stores bytes 0 and 1 as a function id and a regulation
 * position. Both overwrite their values for every packet, so the last packet wins, and both return
 * true.
 */
namespace TALVONIA.OpcodesResultData
{
    using System.Collections.Generic;
    using Reveal;
    using ZalreLin.Packets;

    public class SystemMode : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }

        public EnumModeType Mode { get; set; }
        public EnumSubModeType SubMode { get; set; }
       

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                // The casts accept any byte value, so a byte with no named enum member still
                // yields that numeric value rather than an error.
                this.Mode = (EnumModeType)item.PayLoad[0];
                this.SubMode =(EnumSubModeType) item.PayLoad[1];
            }

            return true;
        }
    }

    public class RegulationById : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }

        public byte FunctionId { get; set; }
        public byte RegulationPosition { get; set; }
        

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            

            foreach (var item in incomingData)
            {
                this.FunctionId = item.PayLoad[0];
                RegulationPosition = item.PayLoad[1];
            }

            return true;
        }
    }
}
