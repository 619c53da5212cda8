/*
 * Holds a node's IAP status decoded from a node-info reply. ParseData fills it from the first
 * matching packet, and Timeout is set by the waiting code when no reply arrived in time.
 */
using System.Collections.Generic;

using ProgramAgentLib;
using ZalreLin.Packets;

namespace TALVONIA.IAP.IAPResultData
{
    public class IAPNodeInfo : IIAPData
    {
        public IAPNodeInfo(string messageId)
        {
            this.MessageId = messageId;
        }

        public IAPPacket.CMD_STATUS Cmd_Status_Fbd { get; set;}

        public IAPPacket.ENGINE_STATUS Engine_Status_Fbd { get; set; }

        public IAPPacket.SPEED Max_Speed_Fbd { get; set; }

        public ushort Max_Payload_Fbd { get; set; }

        public string SotwareVersion { get; set; }

        public string ReleaseDate { get; set; }

        public bool Timeout { get; set; }
        public string MessageId
        {
            get;
            set;
        } 

        /// <summary>
        /// Reads fixed payload offsets from the first NODE_INFO_REQUEST packet and returns true. If
        /// there is no such packet it returns false and leaves the properties untouched. A payload
        /// shorter than 11 bytes makes the indexing throw.
        /// </summary>
        public bool ParseData(IEnumerable<IAPPacket> incomingMessages)
        {

            foreach (IAPPacket incomingMessage in incomingMessages)
            {
                if(incomingMessage.Cmd_Id == IAPPacket.CMD_ID.NODE_INFO_REQUEST)
                {
                    Cmd_Status_Fbd = (IAPPacket.CMD_STATUS)incomingMessage.Payload[0];
                    Engine_Status_Fbd = (IAPPacket.ENGINE_STATUS)incomingMessage.Payload[1];
                    Max_Speed_Fbd = (IAPPacket.SPEED)incomingMessage.Payload[2];
                    // Big-endian: bytes 0x01 and 0x04 give 0x0104, which is 260.
                    Max_Payload_Fbd = (ushort)(incomingMessage.Payload[3] << 8 | incomingMessage.Payload[4]);
                    PAEngine.Version version = new PAEngine.Version();
                    version.SetVersion(incomingMessage.Payload[5], incomingMessage.Payload[6], incomingMessage.Payload[7]);
                    // The date bytes are passed in the order 9, 8, 10, not in their payload order.
                    version.SetReleaseDate(incomingMessage.Payload[9], incomingMessage.Payload[8], incomingMessage.Payload[10]);
                    this.SotwareVersion = version.ToString();
                    this.ReleaseDate = version.ReleaseDate.ToString("yyyy/MM/dd");

                    return true;
                }
            }


            return false;
        }
    }
}
