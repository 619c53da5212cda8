// Stand-in for DatasetReadWrite (record-file library, not served): one byte of a memory image.
using System;

namespace DatasetReadWrite
{
    public class HexData : IComparable<HexData>
    {
        public uint Address { get; set; }
        public byte Value { get; set; }

        public int CompareTo(HexData other)
        {
            return Address.CompareTo(other.Address);
        }
    }
}
