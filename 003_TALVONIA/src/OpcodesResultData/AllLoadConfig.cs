/*
 * Decodes configuration-list replies into byte arrays. Each class takes the first payload byte as
 * a count and splits the bytes after it into interleaved columns by index modulo: pairs for loads
 * and LLIs, triples for GIs, and four-byte records for the HMI GI view. Each ParseData assigns
 * rather than appends, so only the last packet's values remain, and it returns true whatever the
 * content. The count byte is stored as given and is not used to size or check the arrays.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class AllLoadConfig : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte[] LoadIds { get; set; }
        public byte[] PilotTypes { get; set; }
        public byte NumberOfLoads { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                // Indexing [0] needs a non-empty payload; an empty one throws
                // IndexOutOfRangeException.
                NumberOfLoads = data.PayLoad[0];
                var returnValue = data.PayLoad.Skip(1).ToArray();
                // Even positions after the count byte become load ids and odd positions become
                // pilot types, so payload {2, 10, 1, 11, 3} gives LoadIds {10, 11} and PilotTypes
                // {1, 3}; an odd trailing byte lands only in LoadIds.
                LoadIds = returnValue.Where((s, i) => i % 2 == 0).ToArray();
                PilotTypes = returnValue.Where((s, i) => i % 2 != 0).ToArray();
            }
            return true;
        }
    }


    public class AllLLIConfig : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte[] LLiIds { get; set; }
        public byte[] LLiPositions { get; set; }
        public byte NumberOfLLis { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                NumberOfLLis = data.PayLoad[0];
                var returnValue = data.PayLoad.Skip(1).ToArray();
                // This uses the same pair layout as the load config, so payload {2, 5, 0, 6, 1}
                // yields LLiIds {5, 6} and LLiPositions {0, 1}.
                LLiIds = returnValue.Where((s, i) => i % 2 == 0).ToArray();
                LLiPositions = returnValue.Where((s, i) => i % 2 != 0).ToArray();
            }
            return true;
        }
    }

    public class AllGIConfig : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte[] GiIds { get; set; }
        public byte[] LLiIds { get; set; }
        public byte[] LLiPositions { get; set; }
        public byte NumberOfGIs { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                NumberOfGIs = data.PayLoad[0];
                var returnValue = data.PayLoad.Skip(1).ToArray();
                var status = data.PayLoad.Skip(2).ToArray();
                var inversion = data.PayLoad.Skip(3).ToArray();
                // Triples follow the count byte: index 0 mod 3 is the GI id, 1 mod 3 (where
                // (i+2)%3==0) is the LLi id and 2 mod 3 is the LLi position, so {2, 7, 3, 0, 8, 4,
                // 1} gives GiIds {7, 8}, LLiIds {3, 4} and LLiPositions {0, 1}.
                GiIds = returnValue.Where((s, i) => i % 3 == 0).ToArray();
                LLiPositions = returnValue.Where((s, i) => (i + 1) % 3 == 0).ToArray();
                LLiIds = returnValue.Where((s, i) => (i + 2) % 3 == 0).ToArray();
            }
            return true;
        }
    }
    public class HmiGIConfig : IRevealData
    {
        private RequestDataResult requestResult;
        public RequestDataResult RequestResult { get { return requestResult; } set { requestResult = value; } }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte HMINumberOfGIs { get; set; }
        public byte[] HMITypeAndPostion { get; set; }
        public byte[] HMIGiIds { get; set; }
        public byte[] HMILLiIds
        { get; set; }
        public byte[] HMILLiPositions
        { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var data in incomingData)
            {
                HMINumberOfGIs = data.PayLoad[0];
                var returnValue = data.PayLoad.Skip(1).ToArray();
                var returnValue2 = data.PayLoad.Skip(2).ToArray();
                var returnValue3 = data.PayLoad.Skip(4).ToArray();
                // HMITypeAndPostion takes every fourth byte starting right after the count. The
                // other arrays index a view starting one byte later, where 0, 1 and 2 mod 4 give
                // the GI id, LLi id and LLi position. Payload {1, 9, 4, 6, 2} yields {9}, {4}, {6}
                // and {2}.
                HMITypeAndPostion = returnValue.Where((s, i) => i % 4 == 0).ToArray();
                HMIGiIds = returnValue2.Where((s, i) => i % 4 == 0).ToArray();
                HMILLiPositions = returnValue2.Where((s, i) => (i + 2) % 4 == 0).ToArray();
                HMILLiIds = returnValue2.Where((s, i) => (i + 3) % 4 == 0).ToArray();

            }

            return true;
        }


    }
}
