/*
 * Decodes one board's identity reply from fixed payload offsets: index at 0, part number at 1-20,
 * revision at 21-22, serial at 23-42, then single bytes at 43 and 44. Each packet overwrites the
 * previous values, and the method returns true in every case.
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
    public class BoardData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public String BoardIndex { get; set; }
        public String PartNumber { get; set; }
        public String Revision { get; set; }
        public String SerialNumber { get; set; }
        public byte BoardReplacement { get; set; }
        public byte BoardNumberofprojects { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {

                // The index is kept as decimal text, so byte 3 becomes "3".
                BoardIndex = item.PayLoad[0].ToString();
                // Decodes all 20 bytes with no stop at zero, then trims leading '0' characters.
                // For example, "000123" becomes "123", and an all-'0' field becomes empty and is
                // then set back to "0".
                PartNumber = Encoding.UTF8.GetString(item.PayLoad.Skip(1).Take(20).ToArray(), 0, 20);
                PartNumber = PartNumber.TrimStart('0');
                PartNumber = PartNumber.Length > 0 ? PartNumber : "0";
                Revision = Encoding.UTF8.GetString(item.PayLoad.Skip(21).Take(2).ToArray(), 0, 2);
                SerialNumber = Encoding.UTF8.GetString(item.PayLoad.Skip(23).Take(20).ToArray(), 0, 20);
                SerialNumber = SerialNumber.TrimStart('0');
                SerialNumber = SerialNumber.Length > 0 ? SerialNumber : "0";
                BoardReplacement = item.PayLoad[43];
                BoardNumberofprojects = item.PayLoad[44];
            }
            return true;
        }
    }
}
