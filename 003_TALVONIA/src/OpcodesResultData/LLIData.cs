/*
 * Decodes LLI entry replies. LLIData reads one entry of type, position, size and size-limited
 * data. AllLLIData walks a payload of such entries packed back to back, builds an LLIData for
 * each, appends the entries from every packet to one list and replaces the result array after each
 * packet.
 */
using System;
using System.Linq;
using TALVONIA.Reveal;
using System.Collections.Generic;
using ZalreLin.Common;
using ZalreLin.Packets;
using System.Xml.Serialization;


namespace TALVONIA.OpcodesResultData
{
    public class LLIData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte Type { get; set; }
        public byte Position { get; set; }
        public byte Status { get; set; }
        public byte DataSize { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                Type = data.PayLoad[0];
                Position = data.PayLoad[1];
                DataSize = data.PayLoad[2];
                // Data starts right after the three header bytes and holds at most DataSize bytes;
                // a shorter payload gives a shorter array.
                Data = data.PayLoad.Skip(3).Take(DataSize).ToArray();
                RequestResult = RequestDataResult.READY;
            }
            return true;
        }
    }

    public class AllLLIData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        private LLIData[] lliAllData;
        public LLIData[] LLIallData
        {
            get { return lliAllData; }
            set { lliAllData = value; }
        }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            var tempAllLLiData = new List<LLIData>();
            foreach (var data in incomingData)
            {
                int offSet = 0;
                int currentSize = 1;
                int dataIndex = 0;
                // The size byte of each entry decides how far the offset advances, so the walk
                // depends on the packed entries filling PayLoadLength exactly.
                while (offSet < data.PayLoadLength)
                {

                    var lliEntry = new LLIData();
                    lliEntry.Type = data.PayLoad[offSet];
                    lliEntry.Position = data.PayLoad[offSet + 1];
                    lliEntry.DataSize = data.PayLoad[offSet + 2];
                    currentSize = lliEntry.DataSize;
                    lliEntry.Data = data.PayLoad.Skip(offSet + 3).Take(currentSize).ToArray();
                    tempAllLLiData.Add(lliEntry);
                    // Each entry takes three header bytes plus its declared data. Payload {1, 0,
                    // 2, 5, 6, 2, 1, 0} yields type 1 at position 0 with {5, 6}, then type 2 at
                    // position 1 with no data, and ends at offset 8.
                    offSet += 3 + currentSize;
                    dataIndex++;
                }
                LLIallData = tempAllLLiData.ToArray();
            }
            return true;
        }


    }
}
