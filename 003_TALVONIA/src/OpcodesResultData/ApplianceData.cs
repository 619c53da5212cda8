/*
 * Reads the appliance identity reply into a model number, a serial number and a board count taken
 * from fixed payload offsets. With several packets, each one overwrites the properties, so the
 * last one wins.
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
    public class ApplianceData : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public String ApplianceModelNumber { get; set; }
        public String ApplianceSerialNumber { get; set; }
        public byte NumberOfBoards { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {

                // Bytes 0-19 hold the model number. TakeWhile stops at the first zero byte, so the
                // padding after a shorter string is dropped before UTF-8 decoding.
                byte[] modelnumber = item.PayLoad.Take(20).TakeWhile(i=>i>0).ToArray();
                ApplianceModelNumber = Encoding.UTF8.GetString(modelnumber, 0, modelnumber.Length);
                byte[] Serialnumber = item.PayLoad.Skip(20).Take(20).TakeWhile(i => i > 0).ToArray();
                ApplianceSerialNumber = Encoding.UTF8.GetString(Serialnumber, 0, Serialnumber.Length);
                // Byte 40 comes right after the two 20-byte text fields.
                NumberOfBoards = item.PayLoad[40];
            }
            return true;
        }
    }
}
