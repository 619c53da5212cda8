/*
 * Splits a calibration reply into a one-byte identifier and the bytes that follow it. The last
 * packet's values are kept.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class CalibrationdData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte CalibrationDataId { get; set; }
        public byte[] CalibrationData { get; set; }


        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                CalibrationDataId = item.PayLoad[0];
                // Bounded by PayLoadLength rather than the array length. Example: a PayLoadLength
                // of 9 gives 8 data bytes, taken from offsets 1-8.
                CalibrationData = item.PayLoad.Skip(1).Take(item.PayLoadLength - 1).ToArray();
            }
            return true;

        }
    }
}
