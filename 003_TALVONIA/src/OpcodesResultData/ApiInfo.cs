/*
 * Decodes one API description reply at fixed offsets: a one-byte id, two 16-bit fields and a
 * one-byte instance count, keeping only the last packet's values.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class ApiInfo : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte ApiId { get; set; }
        public UInt16 ApiType { get; set; }
        public UInt16 ApiVersion { get; set; }
        public byte ApiInstances { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                ApiId = data.PayLoad[0];
                // BitConverter reads in host byte order, so on a little-endian machine bytes 1 and
                // 2 are the low and high byte; the payload needs at least six bytes or indexing
                // throws.
                ApiType = BitConverter.ToUInt16(data.PayLoad, 1);
                ApiVersion = BitConverter.ToUInt16(data.PayLoad, 3);
                ApiInstances = data.PayLoad[5];
            }
            return true;
        }
    }
}
