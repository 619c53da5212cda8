/*
 * Decodes load value replies. LoadData reads one record of id, consistency, status, size and
 * size-limited data. AllLoadData walks a payload of such records packed back to back and creates a
 * LoadData for each. It collects the entries from all packets and builds its array once, after the
 * loop.
 */
using System.Linq;
using TALVONIA.Reveal;
using System.Collections.Generic;
using ZalreLin.Common;
using ZalreLin.Packets;
using System.Xml.Serialization;
using ProgramAgentLib;
using Newtonsoft.Json;

namespace TALVONIA.OpcodesResultData
{
    public class LoadData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte LoadId { get; set; }
        public byte Consistency { get; set; }
        public byte Status { get; set; }
        public byte DataSize { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                LoadId = data.PayLoad[0];
                if (LoadId < 0 || LoadId > 255)
                {
                    RequestResult = RequestDataResult.UNSUP_INVALID_PARAM;
                }
                Consistency = data.PayLoad[1];
                Status = data.PayLoad[2];
                // READY is assigned on every packet after the id check, so it is the final value
                // whenever at least one packet is parsed.
                RequestResult = RequestDataResult.READY;
                DataSize = data.PayLoad[3];
                // Data begins after the four header bytes, so payload {7, 1, 0, 2, 40, 41} gives
                // LoadId 7, Consistency 1, Status 0 and Data {40, 41}.
                Data = data.PayLoad.Skip(4).Take(DataSize).ToArray();
            }
            return true;
        }
    }

    public class AllLoadData : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        private LoadData[] loadAllData;
        public LoadData[] LoadAllData { get { return loadAllData; } set { loadAllData = value; } }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            var tempAllLoadData = new List<LoadData>();
            foreach (var data in incomingData)
            {
                int currentOffSet = 0;
                int currentSize = 1;
                int dataIndex = 0;
                while (currentOffSet < data.PayLoadLength)
                {

                    var loadEntry = new LoadData();
                    loadEntry.LoadId = data.PayLoad[currentOffSet];
                    loadEntry.Consistency = data.PayLoad[currentOffSet + 1];
                    // The header order is id, consistency, status, size; reading the size before
                    // the status has no effect, because all four are plain reads.
                    loadEntry.DataSize = data.PayLoad[currentOffSet + 3];
                    loadEntry.Status = data.PayLoad[currentOffSet + 2];
                    loadEntry.Data = data.PayLoad.Skip(currentOffSet + 4).Take(loadEntry.DataSize).ToArray();
                    tempAllLoadData.Add(loadEntry);
                    currentSize = loadEntry.DataSize;
                    // The offset moves past the four-byte header and the declared data, so a
                    // record of size 3 at offset 0 puts the next record at offset 7.
                    currentOffSet += 4 + currentSize;
                    dataIndex++;
                }
            }
            // The array is built once after all packets, so with no packets LoadAllData becomes an
            // empty array.
            LoadAllData = tempAllLoadData.ToArray();
            return true;

        }
    }



}
