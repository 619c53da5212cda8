namespace ZalreLin.Utilities
{
    /// <summary>
    /// CRC-8 of the safety slots. The polynomial is not named by the protocol files: this uses
    /// the common one (0x07, MSB first); callers seed it with 0xFF.
    /// </summary>
    public static class Crc8
    {
        public static byte FastCRCUpdate(byte crc, byte data)
        {
            crc ^= data;
            for (int i = 0; i < 8; i++)
            {
                crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
            }
            return crc;
        }
    }
}
