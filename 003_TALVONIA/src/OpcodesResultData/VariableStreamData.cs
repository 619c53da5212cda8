/*
 * Decodes variable-monitoring responses into typed values. VariableStreamData wraps each packet of
 * a stream in a VariableStreamPacket and sorts the packets by stream index. It then checks them
 * against the checksum packet, joins their data bytes and walks the joined bytes record by record,
 * using the caller's VariableInfoList for the size and type of each value. The remaining classes
 * parse single fixed-layout responses: a specific variable, acquisition settings, variable counts,
 * variable metadata and a checksum with its counter.
 */
namespace TALVONIA.OpcodesResultData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Reveal;
    using ZalreLin.Packets;

    public class VariableStreamData : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        /// <summary>
        /// The caller must fill this list before calling ParseData; a record whose index byte
        /// matches no entry here is skipped as a single byte.
        /// </summary>
        public List<VariableInfo> VariableInfoList { get; set; } = new List<VariableInfo>();
        /// <summary>
        /// ParseData appends to this list and never clears it, so parsing twice into the same
        /// object keeps the results of both calls.
        /// </summary>
        public List<VariableData> VariableData { get; set; } = new List<VariableData>();

        public bool  IsLittleEndian { get; set; }

        /// <summary>
        /// Set from the packet checksum check. ParseData still returns true when this is false, so
        /// callers must read it to know whether the stream matched.
        /// </summary>
        public bool Checksum { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
           
            VariableStreamPacketList packetList = new VariableStreamPacketList();

            foreach (var item in incomingData)
            {
                var variableStreamPacket = new VariableStreamPacket();
                variableStreamPacket.VariableStreamDataParser(item);
                packetList.Add(variableStreamPacket);
                
            }

            // CompareTo orders packets by ascending StreamIndex, so the data packets come in
            // sequence and the checksum packet, with index ushort.MaxValue, ends up last.
            packetList.Sort();

            Checksum = packetList.IsValid;

            // StreamData leaves out the counter byte of packet 0, so the joined array starts with
            // the first record's index byte.
            var streamBytes = packetList.StreamData.ToArray();

            int offset = 0;
            // Each record is one index byte followed by the values of every VariableInfo with that
            // Index, in list order, and m advances past the index byte plus their total size.
            // Example: index 3 with a UInt16 entry and a Byte entry reads bytes m+1 to m+2 and
            // m+3, then m advances by 4.
            for (int m = 0; m < streamBytes.Length; )
            {
                var index = streamBytes[m];
                // The byte is compared with the uint Index, so only entries with Index 0 to 255
                // can match.
                var varInfoList = VariableInfoList.Where(varinfo => varinfo.Index == index).ToList();

                int offsetData = 1;
                 offset = 0; 
                for (int k = 0; k < varInfoList.Count; k++)
                {
                    var data = streamBytes.Skip(m + offsetData).Take((int)varInfoList[k].VarSize).ToArray();
                    data = data.FixEndianess(IsLittleEndian);
                    VariableData.Add(new VariableData(varInfoList[k], data));
                    offset += varInfoList[k].VarSize;
                    offsetData = 1 + offset;

                }

                // With no matching VariableInfo, offset is 0 and the loop moves on past just the
                // index byte.
                m += offset + 1;
            }

            return true;
        }
    }

    /// <summary>
    /// Collects the packets of one variable stream. StreamData joins their bytes in list order, so
    /// VariableStreamData sorts the list before reading it.
    /// </summary>
    public class VariableStreamPacketList : List<VariableStreamPacket>
    {
        public List<byte> StreamData
        {
            get
            {
                var returnList = new List<byte>();
                foreach (var vStreamItem in this)
                {
                    returnList.AddRange(vStreamItem.StreamData);
                }

                return returnList;
            }
        }

        public bool HasChecksum
        {
            get { return this.Any(i => i.Checksum.HasValue); }
        }

        public bool IsValid
        {
            get
            {
                // The sum is cut to a byte on every addition, so it is a modulo-256 sum of all
                // FullStreamData bytes, including the counter of packet 0. For example, 0x80 plus
                // 0x90 leaves 0x10.
                ushort sum = 0;
                byte calculatedChecksum = 0;
                foreach (var vStreamItem in this)
                {
                    foreach (var b in vStreamItem.FullStreamData)
                    {
                        sum = (byte)(sum + b);
                    }

                    // The checksum packet adds no bytes to the sum; if several packets carry a
                    // checksum, the last one in list order is used.
                    if (vStreamItem.Checksum.HasValue)
                    {
                        calculatedChecksum = vStreamItem.Checksum.Value;
                    }
                }

                // Without any checksum packet the sum is compared with 0, so the list counts as
                // valid only when its bytes sum to 0 modulo 256.
                return sum == calculatedChecksum;
            }
        }
    }

    /// <summary>
    /// One received packet of a variable stream, classified by its two-byte StreamIndex: 0 is the
    /// first data packet and carries a counter, ushort.MaxValue carries only the checksum, and any
    /// other value is a further data packet.
    /// </summary>
    public class VariableStreamPacket : IComparable
    {
        private List<byte> streamData;

        public List<byte> StreamData
        {
            get
            {
                if (streamData == null)
                {
                    streamData = new List<byte>();
                }

                // For packet 0 the first stored byte is the counter, which is left out here but
                // kept in FullStreamData for the checksum. A new list is returned on each call.
                return (StreamIndex == 0 ? streamData.Skip(1) : streamData).ToList();
            }
        }

        public List<byte> FullStreamData
        {
            get
            {
                if (streamData == null)
                {
                    streamData = new List<byte>();
                }

                return streamData;
            }
        }

        public ushort StreamIndex { get; set; }

        public byte Counter { get; set; }

        public byte? Checksum { get; set; }

        public void VariableStreamDataParser(RevealPacket incomingData)
        {
            // StreamIndex is read by BitConverter without FixEndianess, so it follows the
            // machine's byte order.
            this.StreamIndex = BitConverter.ToUInt16(incomingData.PayLoad.Take(2).ToArray(), 0);

            if (this.StreamIndex == 0)
            {
                // Packet 0 has its counter at byte 2. The counter is stored as the first stream
                // byte so the checksum covers it, and the data starts at byte 3.
                Counter = incomingData.PayLoad[2];
                FullStreamData.Add(Counter);
                this.FullStreamData.AddRange(incomingData.PayLoad.Skip(3));
                return;
            }

            if (this.StreamIndex == ushort.MaxValue)
            {
                // The checksum packet holds one checksum byte at position 2, and its stream data
                // stays empty.
                Checksum = incomingData.PayLoad[2];
                return;
            }

            this.FullStreamData.AddRange(incomingData.PayLoad.Skip(2));
        }

        public int CompareTo(object obj)
        {
            // Negating the reversed comparison gives the same result as comparing this index with
            // the other, which sorts packets by ascending StreamIndex.
            return -1 * ((VariableStreamPacket)obj).StreamIndex.CompareTo(this.StreamIndex);
        }
    }

    public class VariableData
    {
        public VariableData()
        {
        }

        public VariableData(VariableInfo variableInfo, double data)
        {
            this.Data = data;
            this.VariableInformation = variableInfo;
        }

        /// <summary>
        /// Converts the slice by DataType with BitConverter at offset 0, in the machine's byte
        /// order, after the caller's FixEndianess step. Types with no case here, such as Q15 or
        /// Array, leave Data at 0.
        /// </summary>
        public VariableData(VariableInfo variableInfo, byte[] byteValue)
        {
            this.VariableInformation = variableInfo;
            switch (variableInfo.DataType)
            {
                case VariableDataTypes.Byte:
                    this.Data = byteValue[0];
                    break;
                case VariableDataTypes.UInt16:
                    Data = BitConverter.ToUInt16(byteValue, 0);
                    break;
                case VariableDataTypes.UInt32:
                    this.Data = BitConverter.ToUInt32(byteValue, 0);
                    break;
                case VariableDataTypes.UInt64:
                    this.Data = BitConverter.ToUInt64(byteValue, 0);
                    break;
                case VariableDataTypes.SByte:
                    this.Data = (sbyte)byteValue[0];
                    break;
                case VariableDataTypes.Int16:
                    this.Data = BitConverter.ToInt16(byteValue, 0);
                    break;
                case VariableDataTypes.Int32:
                    Data = BitConverter.ToInt32(byteValue, 0);
                    break;
                case VariableDataTypes.Int64:
                    this.Data = BitConverter.ToInt64(byteValue, 0);
                    break;
                case VariableDataTypes.Single:
                    this.Data = BitConverter.ToSingle(byteValue, 0);
                    break;
                case VariableDataTypes.Double:
                    this.Data = BitConverter.ToDouble(byteValue, 0);
                    break;
            }
        }

        public double Data { get; set; }

        public VariableInfo VariableInformation { get; set; }
    }

    /// <summary>
    /// Describes one variable for stream decoding: VariableStreamData matches its Index against
    /// record index bytes and uses VarSize to know how many bytes to read.
    /// </summary>
    public class VariableInfo
    {
        public string Name { get; set; }
        public uint Index { get; set; }
        public uint Offset { get; set; }
        public VariableDataTypes DataType { get; set; }

        public uint? MemoryAddress { get; set; }

        /// <summary>
        /// Byte count per data type. Q15 counts as two bytes; Array, Regulation, TTE_Visualizer and
        /// any unlisted type count as one.
        /// </summary>
        public byte VarSize
        {
            get
            {
                switch (this.DataType)
                {
                    case VariableDataTypes.Byte:
                    case VariableDataTypes.SByte:
                    case VariableDataTypes.Array:
                    case VariableDataTypes.Regulation:
                    case VariableDataTypes.TTE_Visualizer:
                        return 1;
                    case VariableDataTypes.UInt16:
                    case VariableDataTypes.Q15:
                    case VariableDataTypes.Int16:
                        return 2;
                    case VariableDataTypes.UInt32:
                    case VariableDataTypes.Int32:
                    case VariableDataTypes.Single:
                        return 4;
                    case VariableDataTypes.UInt64:
                    case VariableDataTypes.Int64:
                    case VariableDataTypes.Double:
                        return 8;
                    default:
                        return 1;
                }
            }
        }

        public VariableInfo Clone()
        { 
            return (VariableInfo)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// Decodes one variable's value from a response whose first byte is its index.
    /// VariableDataType, Offset and IsLittleEndian must be set before ParseData, because they
    /// decide how the bytes are read.
    /// </summary>
    public class SpecificVariable : IRevealData
    {
        private int offset;
        private VariableInfo varInfo = new VariableInfo();
        public RequestDataResult RequestResult { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public uint Index { get; set; }
        public object Value { get; set; }

        public byte[] Bytes { get; set; }

        public VariableDataTypes VariableDataType { get; set; }

        /// <summary>
        /// This is an element index, not a byte offset: ParseData multiplies it by the type's size,
        /// so Offset 3 with UInt32 reads bytes 12 to 15 of Bytes.
        /// </summary>
        public int Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public int DataSize { get; set; }
        public bool IsLittleEndian { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {

            foreach (var item in incomingData)
            {
                this.Index = item.PayLoad[0];
                this.Bytes = item.PayLoad.Skip(1).ToArray();
                // FixEndianess is applied to the whole value array before the element at Offset is
                // picked out.
                this.Bytes = this.Bytes.FixEndianess(this.IsLittleEndian);
                switch (this.VariableDataType)
                {
                    case VariableDataTypes.Byte:
                        Value = this.Bytes[offset];
                        break;
                    case VariableDataTypes.UInt16:
                        Value = BitConverter.ToUInt16(Bytes, offset * 2);
                        break;
                    case VariableDataTypes.UInt32:
                        Value = BitConverter.ToUInt32(Bytes, offset * 4);
                        break;
                    case VariableDataTypes.UInt64:
                        Value = BitConverter.ToUInt64(Bytes, offset * 8);
                        break;
                    case VariableDataTypes.SByte:
                        Value = (sbyte)Bytes[offset];
                        break;
                    case VariableDataTypes.Int16:
                        Value = BitConverter.ToInt16(Bytes, offset * 2);
                        break;
                    case VariableDataTypes.Int32:
                        Value = BitConverter.ToInt32(Bytes, offset * 4);
                        break;
                    case VariableDataTypes.Int64:
                        Value = BitConverter.ToInt64(Bytes, offset * 8);
                        break;
                    case VariableDataTypes.Single:
                        Value = BitConverter.ToSingle(Bytes, this.Offset * 4);
                        break;
                    case VariableDataTypes.Double:
                        Value = BitConverter.ToDouble(Bytes, this.Offset * 8);
                        break;
                    // Q15 is returned as the raw Int16, without scaling to a fraction.
                    case VariableDataTypes.Q15:
                        Value = BitConverter.ToInt16(Bytes, offset * 2);
                        break;
                }
            }

          

            return true;
        }
    }

    public class AcquisitionConfiguration : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        public string MessageId { get; set; }
        public byte Method { get; set; }
        public byte[] MilliSecondPeriod { get; set; }
        public byte BytesPerBitmap { get; set; }
        public byte SelectedBitsLow { get; set; }
        public byte SelectedBits { get; set; }
        public byte SelectedBitsHigh { get; set; }
        public byte OnChangeBitsLow { get; set; }
        public byte OnChangeBits { get; set; }
        public byte OnChangeBitsHigh { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                this.Method = item.PayLoad[0];
                // The layout is fixed at ten bytes: the method, a two-byte period kept raw, bytes
                // per bitmap, then three selected-bit bytes and three on-change bytes, each set
                // ordered low, middle, high.
                this.MilliSecondPeriod = item.PayLoad.Skip(1).Take(2).ToArray();
                this.BytesPerBitmap = item.PayLoad[3];
                this.SelectedBitsLow = item.PayLoad[4];
                this.SelectedBits = item.PayLoad[5];
                this.SelectedBitsHigh = item.PayLoad[6];
                this.OnChangeBitsLow = item.PayLoad[7];
                this.OnChangeBits = item.PayLoad[8];
                this.OnChangeBitsHigh = item.PayLoad[9];
            }

            return true;
        }
    }

    public class NumberOfVariables : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte NumberOfFixedVariables { get; set; }
        public byte MaxNumberOfMemoryMappedVariables { get; set; }
        public byte NumberOfDefinedMemoryMappedVariables { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                this.NumberOfFixedVariables = item.PayLoad[0];
                this.MaxNumberOfMemoryMappedVariables = item.PayLoad[1];
                this.NumberOfDefinedMemoryMappedVariables = item.PayLoad[2];
            }

            return true;
        }
    }


    public class FixedVariableMetadata : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte Index { get; set; }
        public byte NumberOfArrayElements { get; set; }
        public VariableDataTypes ElementDataType { get; set; }
        public byte[] ConnectivityID { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                this.Index = item.PayLoad[0];
                this.NumberOfArrayElements = item.PayLoad[1];
                this.ElementDataType = (VariableDataTypes)item.PayLoad[2];
                this.ConnectivityID = item.PayLoad.Skip(3).Take(4).ToArray();
            }

            return true;
        }
    }

    /// <summary>
    /// Metadata for all fixed variables, read as back-to-back seven-byte records from every packet
    /// in turn.
    /// </summary>
    public class AllFixedVariableMetadata : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        

        public List<VariableMetadata> VariablesMetadata { get; set; } = new List<VariableMetadata>();

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            // Reset once, so the entries of every packet are kept.
            this.VariablesMetadata = new List<VariableMetadata>();
            foreach (var item in incomingData)
            {
                // The loop steps by VariableMetadata.SizeOf, so a 21-byte payload gives records at
                // 0, 7 and 14, which is three entries.
                for (int i = 0; i < item.PayLoad.Length; i += VariableMetadata.SizeOf)
                {
                    var vMetadata = new VariableMetadata();
                    vMetadata.ParseData(item.PayLoad.Skip(i).ToArray());
                    this.VariablesMetadata.Add(vMetadata);
                }
            }

            return true;
        }
    }

    public class VariableMetadata
    {
        public byte Index { get; set; }
        public byte NumberOfArrayElements { get; set; }
        public VariableDataTypes ElementDataType { get; set; }
        public byte[] ConnectivityID { get; set; }

        /// <summary>
        /// Seven bytes: index, element count and type at one byte each, plus the four-byte
        /// ConnectivityID, matching ParseData below.
        /// </summary>
        public static byte SizeOf
        {
            get
            {
                return 7;
            }
        } 

        public void ParseData(byte[] metadataBytes)
        {
            this.Index = metadataBytes[0];
            this.NumberOfArrayElements = metadataBytes[1];
            this.ElementDataType = (VariableDataTypes)metadataBytes[2];
            this.ConnectivityID = metadataBytes.Skip(3).Take(4).ToArray();
        }
    }

    /// <summary>
    /// Checksum response: the first two payload bytes are kept raw as ChecksumData, and byte 2 is
    /// the counter.
    /// </summary>
    public class CheckSumData : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public string MessageId { get; set; }
        public byte[] ChecksumData;
        public byte Counter;

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var item in incomingData)
            {
                this.ChecksumData = item.PayLoad.Take(2).ToArray();
                this.Counter = item.PayLoad[2];
            }

            return true;
        }
    }
}
