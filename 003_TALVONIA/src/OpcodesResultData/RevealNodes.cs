/*
 * Reads a 16-bit value named Password from the first two payload bytes of each packet and keeps
 * the last one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ProgramAgentLib;
using ZalreLin.Packets;
using System;
using ZalreLin.Common;



namespace TALVONIA.OpcodesResultData
{
    public class RevealNodes : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public ushort Password { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {

                // BitConverter uses host byte order, so on a little-endian machine payload {0x34,
                // 0x12} gives 0x1234; fewer than two bytes throws.
                Password = BitConverter.ToUInt16(data.PayLoad, 0);
            }
            return true;
        }

    }
}
