// Stand-in for DatasetReadWrite (record-file library, not served): the memory image of a record file.
using System.Collections.Generic;
using System.Linq;

namespace DatasetReadWrite
{
    public class MemoryRecord
    {
        public List<HexData> Data { get; } = new List<HexData>();

        public uint GetStartAddress()
        {
            return Data.Count == 0 ? 0 : Data.Min(d => d.Address);
        }

        /// <summary>
        /// Adds a byte of value fill at every address between the lowest and the highest one that
        /// holds no data, and leaves the data sorted by address.
        /// </summary>
        public void FillAddressGapsOnData(byte fill)
        {
            Data.Sort();
            var filled = new List<HexData>(Data.Count);
            foreach (HexData d in Data)
            {
                for (uint a = filled.Count == 0 ? d.Address : filled[filled.Count - 1].Address + 1; a < d.Address; a++)
                {
                    filled.Add(new HexData { Address = a, Value = fill });
                }
                filled.Add(d);
            }
            Data.Clear();
            Data.AddRange(filled);
        }

        /// <summary>
        /// CRC-32 (reflected polynomial 0xEDB88320, result inverted) over the data in address
        /// order, starting from seed; a seed of 0xFFFFFFFF gives the standard CRC-32.
        /// </summary>
        public uint CalculateDataCrc32(uint seed)
        {
            uint crc = seed;
            foreach (HexData d in Data.OrderBy(d => d.Address))
            {
                crc ^= d.Value;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }
    }
}
