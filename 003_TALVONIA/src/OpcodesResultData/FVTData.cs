/*
 * Reads a functional test record laid out like the end-of-line record: index at byte 0, tester at
 * byte 1, version at bytes 2-4, date text at 5-12 and result bytes at 13-28. Each packet
 * overwrites the fields, so only the final one is kept.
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
    public class FVTData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public Byte FVTIndex { get; set; }
        public Byte TesterID { get; set; }
        public byte[] TestVersion { get; set; }
        public string TestDate { get; set; }
        public byte[] TestResult { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                FVTIndex = item.PayLoad[0];
                TesterID = item.PayLoad[1];
                TestVersion = item.PayLoad.Skip(2).Take(3).ToArray();
                // The date bytes are decoded as UTF-8 just as they stand, and any padding remains
                // in the text.
                TestDate = Encoding.UTF8.GetString(item.PayLoad.Skip(5).Take(8).ToArray(), 0, 8);
                TestResult = item.PayLoad.Skip(13).Take(16).ToArray();
            }
            return true;
        }
    }
}
