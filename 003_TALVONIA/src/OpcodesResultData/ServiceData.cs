/*
 * Decodes a service test record: test id at byte 0, tester version at 1-3, date text at 4-11, a
 * 32-bit age at 12-15, a 16-bit duration at 16-17, and six result bytes at 18-23. The last
 * packet's values are kept.
 */
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class ServiceData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte TestID { get; set; }
        public byte[] Testerversion { get; set; }
        public String TestDate { get; set; }
        public UInt32 TestAge { get; set; }
        public UInt16 TestDuration { get; set; }
        public byte[] TestResult { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                TestID = item.PayLoad[0];
                Testerversion = item.PayLoad.Skip(1).Take(3).ToArray();
                TestDate = Encoding.UTF8.GetString(item.PayLoad.Skip(4).Take(8).ToArray(), 0, 8);
                // BitConverter reads these bytes in the host's byte order, with no FixEndianess
                // step like the one applied to the two-byte fields in Statistics and CycleNames.
                TestAge = BitConverter.ToUInt32(item.PayLoad, 12);
                TestDuration = BitConverter.ToUInt16(item.PayLoad, 16);
                TestResult = item.PayLoad.Skip(18).Take(6).ToArray();
            }
            return true;
        }
    }
}
