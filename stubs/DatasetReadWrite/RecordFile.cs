// Stand-in for DatasetReadWrite (record-file library, not served). Reads Intel HEX and Motorola
// S-record files, or a raw binary image, into a MemoryRecord, and saves the image as binary.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DatasetReadWrite
{
    public class RecordFile
    {
        public enum RecordType
        {
            IntelHex,
            MotorolaSRecord,
            /// <summary>Raw binary image, starting at address 0 when read.</summary>
            GeneralRecord,
        }

        public MemoryRecord MemoryRecord { get; } = new MemoryRecord();
        public RecordType FileRecordType { get; set; }

        /// <summary>
        /// Reads a record file; its type is taken from its first character (':' Intel HEX, 'S'
        /// S-record, anything else a binary image).
        /// </summary>
        public RecordFile(Stream stream) : this(stream, false)
        {
        }

        /// <summary>
        /// Reads a record file; with isBinary the stream is taken as a binary image.
        /// </summary>
        public RecordFile(Stream stream, bool isBinary)
        {
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] bytes = buffer.ToArray();
            char first = bytes.Length > 0 ? (char)bytes[0] : '\0';
            if (isBinary || (first != ':' && first != 'S'))
            {
                FileRecordType = RecordType.GeneralRecord;
                for (int i = 0; i < bytes.Length; i++)
                {
                    MemoryRecord.Data.Add(new HexData { Address = (uint)i, Value = bytes[i] });
                }
                return;
            }
            FileRecordType = first == ':' ? RecordType.IntelHex : RecordType.MotorolaSRecord;
            string[] lines = System.Text.Encoding.ASCII.GetString(bytes).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            uint baseAddress = 0;
            foreach (string line in lines.Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                if (FileRecordType == RecordType.IntelHex)
                {
                    if (!ReadIntelHexLine(line, ref baseAddress))
                    {
                        break;
                    }
                }
                else
                {
                    ReadSRecordLine(line);
                }
            }
        }

        /// <summary>
        /// Reads one Intel HEX record; returns false at the end-of-file record.
        /// </summary>
        private bool ReadIntelHexLine(string line, ref uint baseAddress)
        {
            byte[] rec = ParseHex(line.Substring(1), line);
            if (rec.Length < 5 || rec.Length != rec[0] + 5 || rec.Aggregate(0, (s, b) => s + b) % 256 != 0)
            {
                throw new InvalidDataException("Bad Intel HEX record: " + line);
            }
            uint offset = (uint)(rec[1] << 8 | rec[2]);
            byte[] data = rec.Skip(4).Take(rec[0]).ToArray();
            switch (rec[3])
            {
                case 0x00:
                    AddData(baseAddress + offset, data);
                    break;
                case 0x01:
                    return false;
                case 0x02:
                    baseAddress = (uint)(data[0] << 8 | data[1]) << 4;
                    break;
                case 0x04:
                    baseAddress = (uint)(data[0] << 8 | data[1]) << 16;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Reads one S-record; only S1, S2 and S3 carry data.
        /// </summary>
        private void ReadSRecordLine(string line)
        {
            byte[] rec = ParseHex(line.Substring(2), line);
            if (line[0] != 'S' || rec.Length < 3 || rec.Length != rec[0] + 1 || (rec.Aggregate(0, (s, b) => s + b) & 0xFF) != 0xFF)
            {
                throw new InvalidDataException("Bad S-record: " + line);
            }
            int addressLength = line[1] == '1' ? 2 : line[1] == '2' ? 3 : line[1] == '3' ? 4 : 0;
            if (addressLength == 0)
            {
                return;
            }
            uint address = rec.Skip(1).Take(addressLength).Aggregate(0u, (a, b) => a << 8 | b);
            AddData(address, rec.Skip(1 + addressLength).Take(rec.Length - 2 - addressLength).ToArray());
        }

        private void AddData(uint address, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                MemoryRecord.Data.Add(new HexData { Address = address + (uint)i, Value = data[i] });
            }
        }

        private static byte[] ParseHex(string hex, string line)
        {
            if (hex.Length % 2 != 0)
            {
                throw new InvalidDataException("Bad record: " + line);
            }
            return Enumerable.Range(0, hex.Length / 2).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
        }

        /// <summary>
        /// Writes the memory image; only the binary form (GeneralRecord) is written, in address
        /// order.
        /// </summary>
        public void SaveRecord(Stream stream)
        {
            if (FileRecordType != RecordType.GeneralRecord)
            {
                throw new NotSupportedException("This stand-in saves binary images only.");
            }
            byte[] image = MemoryRecord.Data.OrderBy(d => d.Address).Select(d => d.Value).ToArray();
            stream.Write(image, 0, image.Length);
        }
    }
}
