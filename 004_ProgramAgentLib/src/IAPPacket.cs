/*
 * Converts between a SimplePeltarenPacket and a command message whose first two bytes are a count
 * and a command byte, followed by payload bytes. ParseSimplePeltarenMessage copies the addressing
 * fields and splits the incoming payload into Count, Cmd_Id, Fbd_Status and Payload.
 * ToMessagePayload reverses this by writing Count, the command byte and then the payload bytes.
 * The command byte keeps the command id in its low seven bits and the Fbd_Status flag in its high
 * bit.
 */
using System.Collections.Generic;
using System.Linq;
using ZalreLin.Packets;

namespace ProgramAgentLib
{
    public class IAPPacket
    {
        
        private byte source;
        private byte destination;
        private byte count;
        public byte Source
        {
            get { return source; }
            set { source = value; }
        }
        public byte Destination
        {
            get { return destination; }
            set { destination = value; }
        }

        /// <summary>
        /// ParseSimplePeltarenMessage compares this against the incoming packet's SAP and rejects
        /// any packet whose SAP differs.
        /// </summary>
        public static byte SAP
        {
            get { return 14; }
        }

        public byte Count
        {
            get { return count; }
            set { count = value; }
        }

        public static byte PUBLIC_NODE
        {
            get { return 15; }
        }

        public enum FBD_MSG_SIZE : byte
        {
            IAP_FBD_ID_NODE_SET_ADDRESS_SIZE            = 6,
            IAP_FBD_ID_NODE_VALIDATE_ADDRESS_SIZE       = 14,
            IAP_FBD_ID_NODE_WRITE_SIZE                  = 6,
            IAP_FBD_ID_NODE_READ_REQUEST_SIZE           = 2,
            IAP_FBD_ID_NODE_ERASE_SIZE                  = 6,
            IAP_FBD_ID_NODE_CRC_REQUEST_SIZE            = 6,
            IAP_FBD_ID_NODE_INFO_REQUEST_SIZE           = 23,
            IAP_FBD_ID_NODE_STATUS_REQUEST_SIZE         = 6,
        };

        private CMD_ID id;
        private bool isfbd;

        public enum CMD_STATUS
        {
            CMD_STATUS_ACK,
            CMD_STATUS_BUSY,
            CMD_STATUS_PARSE_ERR,
            CMD_STATUS_FRAME_ERR,
            CMD_STATUS_UNKNOWN_CMD_ERR,
        };

        public enum ENGINE_STATUS
        {
            ENGINE_STATUS_IDLE,
            ENGINE_STATUS_DONE,
            ENGINE_STATUS_ERROR,
            ENGINE_STATUS_WRITING,
            ENGINE_STATUS_ERASING,
        }

        /// <summary>
        /// Encoding keeps only the low seven bits of the id, so a value of 0x80 or higher would not
        /// survive a round trip; PUBLISH_GO (0x41) becomes 0x41 or 0xC1.
        /// </summary>
        public enum CMD_ID : byte { 
            NODE_SET_ADDRESS = 0x00,
            NODE_VALIDATE_ADDRESS,
            NODE_WRITE,
            NODE_READ_REQUEST,
            NODE_ERASE,
            NODE_CRC_REQUEST,
            NODE_INFO_REQUEST,
            NODE_STATUS_REQUEST,
            PUBLISH_ALIVE     = 0x40,
            PUBLISH_GO        = 0x41,
            PUBLISH_RESET     = 0x42,
            PUBLISH_SPEED_CHANGE= 0x43,
        };
    

        public CMD_ID Cmd_Id
        {
            get { return id; }
            set { id = value; }
        }

        public bool Fbd_Status
        {
            get { return isfbd; }
            set { isfbd = value; }
        }

        public enum SPEED : byte { 
            B1200   = 0x00,
            B2400   = 0x01,
            B4800   = 0x02,
            B9600   = 0x03,
            B19200  = 0x04,
            B38400  = 0x05,
            B57600  = 0x06,
            B115200 = 0x07
        };

        public enum ERASE_TYPE : byte { 
            ERASE_BLOCK = 0x00,
            ERASE_CHIP  = 0x01,
        };

        private List<byte> payload;
        public List<byte> Payload
        {
            // The list is created on first read, so callers never see null from this property.
            get { if (payload == null) {payload = new List<byte>(); } return payload; }
            set { payload = value; }
        }

        /// <summary>
        /// Returns true only when the SAP matches, the source differs from the one already stored,
        /// the payload has at least two bytes, and the high bit of byte 1 is set.
        /// </summary>
        public bool ParseSimplePeltarenMessage(SimplePeltarenPacket data) 
        {
            
            // A packet from the source that is already stored is ignored, so parsing the same
            // packet twice returns false the second time.
            if (source != data.Source && data.SAP == SAP)
            {
                source = data.Source;
                destination = data.Destination;
                // Source and destination are already overwritten at this point, so they stay
                // changed even when this method goes on to return false.
                if (data.Payload.Count >= 2)
                {
                    if ((data.Payload[1] & 0x80) != 0)
                    {
                        count = data.Payload[0];
                        Cmd_Id = (CMD_ID)(data.Payload[1] & 0x7F);
                        Fbd_Status = (data.Payload[1] & 0x80) > 0;
                        // Bytes from index 2 onward are appended to any existing Payload, which is
                        // not cleared first.
                        for (int i = 2; i < data.Payload.Count; i++)
                        {
                            Payload.Add(data.Payload[i]);
                        }
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }

        public byte[] ToMessagePayload() 
        {
            List<byte> retVal = new List<byte>();
            retVal.Add(Count);
            // Cmd_Id NODE_WRITE (0x02) with Fbd_Status true gives 0x02 | 0x80 = 0x82.
            byte cmdByte = (byte)((byte)Cmd_Id & 0x7F | (Fbd_Status ? 0x80 : 0));
            retVal.Add(cmdByte);
            // The backing field is read directly, so an unset payload yields just the two header
            // bytes without creating a list.
            if (payload != null)
            {
                foreach (var item in payload)
                {
                    retVal.Add(item);
                }
            }
            return retVal.ToArray();
        }
    }
}
