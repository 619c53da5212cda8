using System;
using System.Text;

namespace ZalreLin.Packets
{
    /// <summary>
    /// A message of the device itself rather than of the bus: its topic and raw data.
    /// </summary>
    public class DeviceMessage : IMessage
    {
        /// <summary>
        /// Raw message data
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// Message name (the topic it came on or was sent to)
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// Time the message was received or sent
        /// </summary>
        public DateTime MessageTime { get; set; }

        public override string ToString()
        {
            return Message + ":" + (Data == null ? string.Empty : Encoding.UTF8.GetString(Data));
        }
    }
}
