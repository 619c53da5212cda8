/*
 * Builds the matcher that a node-info request waits on.
 */
using System;
using System.Collections.Generic;

using ProgramAgentLib;

namespace TALVONIA.IAP
{
    internal class NodeInfoRequestWaitableMessage
    {
        public NodeInfoRequestWaitableMessage()
        {
        }

        /// <summary>
        /// Matches any packet with NODE_INFO_REQUEST and a set Fbd_Status. The empty payload with
        /// IgnoreLength true accepts a payload of any length.
        /// </summary>
        public WaitableIAPMessage GetIAPNodeInfoWaitableMessage(String id, byte count)
        {
            WaitableIAPMessage message = new WaitableIAPMessage(id);
            message.CmdID = IAPPacket.CMD_ID.NODE_INFO_REQUEST;
            message.Fbd_Status = true;
            message.Payload = new List<byte>(new byte[] { });
            message.IgnoreLength = true;
            return message;
        }
      

    }
}
