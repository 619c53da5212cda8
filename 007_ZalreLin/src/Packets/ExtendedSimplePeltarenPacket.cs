using System;

namespace ZalreLin.Packets
{
    /// <summary>
    /// SimplePeltarenPacket as received from a device, with its validity and reception time
    /// </summary>
    public class ExtendedSimplePeltarenPacket : SimplePeltarenPacket
    {
        /// <summary>
        /// True if the packet was parsed correctly
        /// </summary>
        public bool IsValid { get; set; }
        /// <summary>
        /// Time the packet was received or sent
        /// </summary>
        public DateTime TimeStamp { get; set; }
    }
}
