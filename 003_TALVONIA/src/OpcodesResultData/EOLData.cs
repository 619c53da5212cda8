/*
 * Decodes an end-of-line test record from fixed offsets: index at 0, tester at 1, a 3-byte version
 * at 2-4, 8 bytes of date text at 5-12, and 16 result bytes at 13-28. The last packet's values are
 * kept.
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
    public class EOLData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public Byte EOLIndex { get; set; }
        public Byte TesterID { get; set; }
        public byte[] TestVersion { get; set; }
        public string TestDate { get; set; }
        public byte[] TestResult { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                EOLIndex = item.PayLoad[0];
                TesterID = item.PayLoad[1];
                TestVersion = item.PayLoad.Skip(2).Take(3).ToArray();
                // All 8 bytes are decoded as UTF-8 with no trimming, so any padding stays in the
                // string.
                TestDate = Encoding.UTF8.GetString(item.PayLoad.Skip(5).Take(8).ToArray(), 0, 8);
                TestResult = item.PayLoad.Skip(13).Take(16).ToArray();
            }
            return true;
        }
    }
}
