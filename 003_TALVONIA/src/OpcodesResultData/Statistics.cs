/*
 * Collects a statistics section that may span several packets. Each packet carries the section
 * number in byte 0, a two-byte offset in bytes 1-2, and data from byte 3 on. Data bytes are
 * appended in packet order, while the section and offset keep the last packet's values.
 */
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class Statistics : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte RequestedSection { get; set; }
        private byte[] OffsetsToBuffer { get; set; }
        public byte[] RequestedSectionsData { get; set; }
        public short Offset { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            List<byte> requestedAreaData = new List<byte>();
            foreach (var item in incomingData)
            {
                RequestedSection = item.PayLoad[0];
                OffsetsToBuffer = item.PayLoad.Skip(1).Take(2).ToArray();
                // The offset bytes pass through FixEndianess with isLittleEndian false before
                // being read as a signed 16-bit value.
                Offset = BitConverter.ToInt16(OffsetsToBuffer.FixEndianess(isLittleEndian: false), 0);
                requestedAreaData.AddRange(item.PayLoad.Skip(3).ToArray());
            }
            RequestedSectionsData = requestedAreaData.ToArray();
            return true;
        }
    }
}
