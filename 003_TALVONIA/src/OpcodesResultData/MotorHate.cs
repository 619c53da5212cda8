/*
 * Result classes that decode Reveal packet payloads into typed fields, plus a progress holder for
 * setting file downloads. Each IRevealData ParseData walks every packet it receives. The
 * single-value classes overwrite their fields on each packet, so the last packet wins, while
 * StreamAnalogDdata adds one entry per six-byte record. ParseData returns true whenever it does
 * not throw, and none of these parsers set RequestResult or MessageId. SettingFileProgress takes
 * SettingFileProgressArgs through Report and keeps only the latest values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalreLin.Packets;
using TALVONIA.Reveal;
using ZalreLin.Utilities;

namespace TALVONIA.OpcodesResultData
{
    public class AnalogData : IRevealData
    {
        private RequestDataResult requestResult;
        private byte motorIndex;
        private byte analogChannel;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        public string MessageId { get; set; }

        public byte MotorIndex
        {
            get { return motorIndex; }
            set { motorIndex = value; }
        }

        public byte AnalogChannel
        {
            get { return analogChannel; }
            set { analogChannel = value; }
        }

        public byte[] AnalogDataValueBytes { get; set; }
        public int AnalogDataValue { get; set; }

        /// <summary>
        /// Byte 0 is the motor index, byte 1 the channel, and bytes 2 to 5 a 32-bit value in host
        /// byte order read through BitConverter. For example, payload 1, 2, 0x10, 0, 0, 0 gives
        /// motor 1, channel 2 and value 16 on a little-endian machine. A payload shorter than six
        /// bytes throws. An empty packet list returns true and leaves the fields unchanged.
        /// </summary>
        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                motorIndex = data.PayLoad[0];
                analogChannel = data.PayLoad[1];
                AnalogDataValueBytes = data.PayLoad.Skip(2).Take(4).ToArray();
                AnalogDataValue = BitConverter.ToInt32(AnalogDataValueBytes, 0);
            }
            return true;
        }
    }

    public class StreamAnalogDdata : IRevealData
    {
        private RequestDataResult requestResult;

        List<AnalogData> streamAnalogData = new List<AnalogData>();

        public List<AnalogData> StreamAnalogData
        {
            get { return streamAnalogData; }
            set { streamAnalogData = value; }
        }

        public string MessageId { get; set; }

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            // RevealHandler parses the received packets again after the wait, so the list is
            // rebuilt on each call.
            StreamAnalogData = new List<AnalogData>();
            foreach (var data in incomingMessages)
            {
                // Steps in six-byte records, adding one entry per record; a 12-byte payload visits
                // offsets 0 and 6. A trailing partial record gives fewer than four value bytes and
                // throws.
                for (int i = 0; i < data.PayLoad.Length; i += 6)
                {
                    AnalogData analogData = new AnalogData();
                    analogData.MotorIndex = data.PayLoad[i];
                    analogData.AnalogChannel = data.PayLoad[i + 1];
                    analogData.AnalogDataValueBytes = data.PayLoad.Skip(i + 2).Take(4).ToArray();
                    analogData.AnalogDataValue = BitConverter.ToInt32(analogData.AnalogDataValueBytes, 0);
                    StreamAnalogData.Add(analogData);
                }
            }
            return true;
        }
    }

    public class PeriodicDataStaus : IRevealData
    {
        private RequestDataResult requestResult;

        public byte[] analogChannelsBitmap { get; set; }

        System.Collections.BitArray AnalogChannelsBits;

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        public string MessageId { get; set; }
        public ushort msPeriod { get; set; }
        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                // Bytes 0 and 1 are the period as an unsigned 16-bit value in host byte order, and
                // bytes 2 to 5 are the channel bitmap. BitArray numbers bits from the least
                // significant bit of the first byte, so a bitmap starting with 0x05 sets bits 0
                // and 2. Fewer than two bytes throws, while a shorter bitmap is kept as it is.
                msPeriod = BitConverter.ToUInt16(data.PayLoad.Take(2).ToArray(), 0);
                analogChannelsBitmap = data.PayLoad.Skip(2).Take(4).ToArray();
                AnalogChannelsBits = new System.Collections.BitArray(analogChannelsBitmap);
            }
            return true;
        }
    }

    public class PublishEvent : IRevealData
    {
        private RequestDataResult requestResult;

        public byte MotorIndex { get; set; }

        public Event OccuredEvent { get; set; }

        public RequestDataResult RequestResult
        {
            get { return requestResult; }
            set { requestResult = value; }
        }

        public string MessageId { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                MotorIndex = data.PayLoad[0];
                // The cast accepts any byte, so a value with no matching Event member is stored
                // without error.
                OccuredEvent =(Event) data.PayLoad[1];
            }
            return true;
        }
    }

    public class SettingFileProgress : ISettingFileProgress, IProgress<SettingFileProgressArgs>
    {
        public int Completion
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }

        public long EllapsedTime
        {
            get;
            set;
        }

        public SFDownloadState State
        {
            get;
            set;
        }

        /// <summary>
        /// Each report replaces all four values, and earlier reports are not kept.
        /// </summary>
        public void Report(SettingFileProgressArgs value)
        {
            this.Completion = value.Completion;
            this.Status = value.Status;
            this.EllapsedTime = value.EllapsedTime;
            this.State = value.State;
        }
    }

    public class SettingFileProgressArgs
    {
        public SettingFileProgressArgs(int completion, string status, long ellapsedTime, SFDownloadState state)
        {
            Completion = completion;
            Status = status;
            EllapsedTime = ellapsedTime;
            State = state;
        }

        /// <summary>
        /// The setters are internal, so code outside this assembly can read an args object but
        /// cannot change it after the constructor fills it.
        /// </summary>
        public int Completion { get; internal set; }

        public string Status { get; internal set; }

        public SFDownloadState State { get; internal set; }

        public long EllapsedTime { get; internal set; }
    }
}
