/*
 * Splits a functions reply into interleaved pairs, with function ids at even payload positions and
 * compartment numbers at odd ones. Both go into a lazily created FunctionIdInfos holder, and each
 * packet replaces both arrays.
 */
using TALVONIA.Reveal;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ZalreLin;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class FunctionsId : IRevealData
    {
        private RequestDataResult requestResult;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }
        [XmlIgnore]
        public string MessageId { get; set; }
        private FunctionIdInfos functionIdsInfo;
        public FunctionIdInfos FunctionIdsInfo
        {
            get
            {
                if (functionIdsInfo == null)
                {
                    // Created on first read so that ParseData can assign into it directly.
                    functionIdsInfo = new FunctionIdInfos();
                }
                return functionIdsInfo;
            }
            set
            {
                functionIdsInfo = value;
            }
        }
        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var item in incomingMessages)
            {
                //The functions ids are spefied on every second byte and the start with 0
                //the compartment number are on the odd bytes stating with 1
                FunctionIdsInfo.FunctionIds = item.PayLoad.Where((s, i) => i % 2 == 0).ToArray();
                // Example: the payload [7, 1, 9, 2] gives FunctionIds [7, 9] and CompartmentNumber
                // [1, 2]. An odd length leaves one more function id than compartment numbers.
                FunctionIdsInfo.CompartmentNumber = item.PayLoad.Where((s, i) => i % 2 == 1).ToArray();
            }
            return true;
        }

    }
    [ScriptIgnore]
    public class FunctionIdInfos
    {
        public byte[] FunctionIds { get; set; }
        public byte[] CompartmentNumber { get; set; }

    }
}
