/*
 * Reverses a byte array when its stated byte order differs from the machine's native order.
 */
using System.Linq;

namespace TALVONIA
{
    public static class ByteArrayExtensions
    {
        public static byte[] FixEndianess(this byte[] data, bool isLittleEndian)
        {
            if (isLittleEndian != System.BitConverter.IsLittleEndian)
            {
                var list = data.ToList();
                list.Reverse();
                data = list.ToArray();
            }
            // When the orders match, the same array instance comes back uncopied.
            return data;
        }
    }
}
