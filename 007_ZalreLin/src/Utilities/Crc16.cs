namespace ZalreLin.Utilities
{
    /// <summary>
    /// CRC-16 of the wide packets. The polynomial is not named by the protocol files:
    /// this uses the common CCITT one (0x1021, MSB first); callers seed it with 0xFFFF.
    /// </summary>
    public static class Crc16
    {
        public static ushort FastCRCUpd(ushort crc, byte data)
        {
            crc ^= (ushort)(data << 8);
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }
    }
}
