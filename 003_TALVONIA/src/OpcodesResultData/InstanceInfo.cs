/*
 * Decodes one instance description: an id byte followed by three 16-bit values that
 * UnitConverter.ConvertToUint builds from byte pairs, with the last two formatted as four-digit
 * uppercase hex strings.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;
namespace TALVONIA.OpcodesResultData
{
    public class InstanceInfo : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte InstanceId { get; set; }
        public int Type { get; set; }
        public string Version { get; set; }

        public string DescrChar { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                InstanceId = data.PayLoad[0];
                Type = UnitConverter.ConvertToUint(data.PayLoad[1], data.PayLoad[2]);
                // The "X4" format pads to four hex digits, so a value of 0x12 becomes "0012"; the
                // payload needs at least seven bytes.
                Version = UnitConverter.ConvertToUint(data.PayLoad[3], data.PayLoad[4]).ToString("X4");
                DescrChar = UnitConverter.ConvertToUint(data.PayLoad[5], data.PayLoad[6]).ToString("X4");
            }
            return true;
        }
    }
}
