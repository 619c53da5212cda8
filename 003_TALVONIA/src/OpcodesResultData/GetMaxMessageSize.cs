/*
 * Decodes the maximum send and receive message sizes, taking either two bytes or one byte that
 * serves for both, and marks the request READY for each packet seen.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    public class GetMaxMessageSize : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        public string MessageId { get; set; }
        public byte MaxSendMessageSize { get; set; }
        public byte MaxReceiveMessageSize { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (RevealPacket data in incomingData)
            {
                // A two-byte payload gives send then receive, and a one-byte payload copies its
                // single value into both; any other length leaves both sizes unchanged but still
                // sets READY.
                if (data.PayLoad.Length == 2)
                {
                    MaxSendMessageSize = data.PayLoad[0];
                    MaxReceiveMessageSize = data.PayLoad[1];
                }
                if (data.PayLoad.Length == 1)
                {
                    MaxSendMessageSize = data.PayLoad[0];
                    MaxReceiveMessageSize = data.PayLoad[0];
                }
                RequestResult = RequestDataResult.READY;
            }
            return true;
        }
    }
}
