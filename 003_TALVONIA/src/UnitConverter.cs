/*
 * Internal copy of the SettingFileHelper conversions between integers and byte sequences ordered
 * most significant byte first, with identical behaviour.
 */
using System;
using System.Collections.Generic;

using TALVONIA.Reveal;

namespace TALVONIA
{
    internal class UnitConverter
    {
        internal static byte[] ConvertLongToArray(uint data)
        {
            uint tmpData = data;
            List<byte> convertValues = new List<byte>();

            for (int i = 0; i < 4; i++)
            {
                convertValues.Add((byte)((tmpData) & 0xFF));
                tmpData >>= 8;
            }
            convertValues.Reverse();
            return convertValues.ToArray();
        }
        /// <summary>
        /// Bits above the low 16 are dropped. For example, 0x101F4 becomes {0x01, 0xF4}.
        /// </summary>
        internal static byte[] ConvertIntToArray(int data)
        {
            List<byte> convertValues = new List<byte>();
            convertValues.Add((byte)(data >> 8));
            convertValues.Add((byte)(data & 0xFF));
            return convertValues.ToArray();
        }

        /// <summary>
        /// An out-of-range index yields the partial sum reached so far, which is 0 if startIndex+3
        /// is past the end.
        /// </summary>
        internal static uint ConvertArrayToLong(List<byte> all_payload, int startIndex)
        {
            uint longValue = 0;
            try
            {
                longValue = (uint)all_payload[startIndex + 3];
                longValue += (uint)all_payload[startIndex + 2] << 8;
                longValue += (uint)all_payload[startIndex + 1] << 16;
                longValue += (uint)all_payload[startIndex] << 24;
            }
            catch { }
            return longValue;
        }

        /// <summary>
        /// On a little-endian host this returns MSB*256+LSB.
        /// </summary>
        internal static int ConvertToUint(byte MSB, byte LSB)
        {
            return BitConverter.ToUInt16(new byte[] { LSB, MSB }, 0);
        }
    }
}
