/*
 * Decodes GI value replies, as either one entry or a packed run of entries. GIData and HmiGIData
 * parse a single entry from the start of the payload. AllGIData and HmiAllGIData walk the payload
 * and build those same types per entry: fixed five-byte records for GIData and length-prefixed
 * records for HMI. Entries from all packets go into one list, and the result array is rebuilt
 * after each packet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GIData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte GIIndex { get; set; }
        public byte[] ConvertedData { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                GIIndex = data.PayLoad[0];
                // Only the first byte is the index; every byte after it, of any length, is kept as
                // the value.
                ConvertedData = data.PayLoad.Skip(1).ToArray();
            }
            return true;
        }
    }

    public class HmiGIData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte GI { get; set; }
        public byte DataSize { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                GI = data.PayLoad[0];
                DataSize = data.PayLoad[1];
                // Take(DataSize) stops at the end of the payload, so a declared size larger than
                // the bytes left yields a shorter array rather than an exception.
                Data = data.PayLoad.Skip(2).Take(DataSize).ToArray();
            }
            return true;
        }

    }

    public class AllGIData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        private GIData[] giAllData;
        public GIData[] GIallData { get { return giAllData; } set { giAllData = value; } }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            var tempAllGIData = new List<GIData>();
            foreach (var data in incomingData)
            {
                // Records are five bytes, an index followed by four value bytes, so a 10-byte
                // payload yields entries at offsets 0 and 5; a short final record gets only the
                // bytes that remain.
                for (int offSet = 0; offSet < data.PayLoadLength; offSet += 5)
                {
                    var giEntry = new GIData();
                    giEntry.GIIndex = data.PayLoad[offSet];
                    giEntry.ConvertedData = data.PayLoad.Skip(offSet + 1).Take(4).ToArray();
                    tempAllGIData.Add(giEntry);
                }
                // With no packets this assignment never runs, so GIallData keeps its previous
                // value.
                GIallData = tempAllGIData.ToArray();
            }
            return true;
        }
    }

    public class HmiAllGIData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        private HmiGIData[] hmiGIData;
        public HmiGIData[] HmiGIData { get { return hmiGIData; } set { hmiGIData = value; } }
        private byte hmiDataSize;
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            var tempAllHmiGIData = new List<HmiGIData>();
            foreach (var data in incomingData)
            {
                int offSet = 0;
                while (offSet < data.PayLoadLength)
                {
                    var hmiGIEntry = new HmiGIData();
                    hmiGIEntry.GI = data.PayLoad[offSet];
                    // Each record is a GI byte, a size byte and then that many data bytes.
                    hmiGIEntry.DataSize = data.PayLoad[offSet + 1];
                    hmiDataSize = hmiGIEntry.DataSize;
                    hmiGIEntry.Data = data.PayLoad.Skip(offSet + 2).Take(hmiGIEntry.DataSize).ToArray();
                    tempAllHmiGIData.Add(hmiGIEntry);
                    // The next record starts after the two header bytes and the declared data.
                    // Payload {3, 2, 10, 11, 4, 1, 20} gives GI 3 with {10, 11}, then GI 4 with
                    // {20}, and ends at offset 7. A size of zero still advances the offset by two.
                    offSet = offSet + 2 + hmiDataSize;
                }
                HmiGIData = tempAllHmiGIData.ToArray();
            }
            return true;
        }
    }
}
