namespace ZalreLin.Utilities
{
    public static class ByteExtensions
    {
        public static byte GetHigherByte(this ushort value)
        {
            return (byte)(value >> 8);
        }

        public static byte GetLowerByte(this ushort value)
        {
            return (byte)(value & 0xFF);
        }

        /// <summary>
        /// CRC-16 of the data, seeded with 0xFFFF, as the wide packets compute it.
        /// </summary>
        public static ushort CalculateCRC16(this byte[] data)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in data)
            {
                crc = Crc16.FastCRCUpd(crc, b);
            }
            return crc;
        }
    }
}
