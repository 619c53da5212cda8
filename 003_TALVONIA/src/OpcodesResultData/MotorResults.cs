using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    /// <summary>
    /// Motor index, then the failure flags as a little-endian bit field (bit n is Flags n).
    /// </summary>
    public class FailureFlags : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte MotorIndex { get; set; }
        public List<Flags> ActiveFlags { get; set; } = new List<Flags>();

        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                MotorIndex = data.PayLoad[0];
                byte[] bits = data.PayLoad.Skip(1).ToArray();
                ActiveFlags = Enum.GetValues(typeof(Flags)).Cast<Flags>()
                    .Where(f => (int)f / 8 < bits.Length && (bits[(int)f / 8] & (1 << ((int)f % 8))) != 0).ToList();
            }
            return true;
        }
    }

    /// <summary>
    /// Motor index, then the status bytes as the motor reports them.
    /// </summary>
    public class MotorStatus : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte MotorIndex { get; set; }
        public byte[] Status { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                MotorIndex = data.PayLoad[0];
                Status = data.PayLoad.Skip(1).ToArray();
            }
            return true;
        }
    }

    /// <summary>
    /// Reply of an FVT command (API 220): the command, the motor index, then the command's data.
    /// </summary>
    public class MotorFVTCommandResult : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte Command { get; set; }
        public byte MotorIndex { get; set; }
        public byte[] Data { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                Command = data.PayLoad[0];
                MotorIndex = data.PayLoad[1];
                Data = data.PayLoad.Skip(2).ToArray();
            }
            return true;
        }
    }

    public class StartMotorFVTResult : MotorFVTCommandResult
    {
    }

    public class StopMotorFVTResult : MotorFVTCommandResult
    {
    }

    public class StartAndGetMotorFVTResult : MotorFVTCommandResult
    {
    }

    public class GetMotorFVTResult : MotorFVTCommandResult
    {
    }

    /// <summary>
    /// Reply of the MCI error command: the motor index, then the error bytes; the first of them
    /// set means the motor control failed to initialize.
    /// </summary>
    public class GetMCIErrorResult : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte MotorIndex { get; set; }
        public byte[] Errors { get; set; } = new byte[0];
        public bool InitializationFailed { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingMessages)
        {
            foreach (var data in incomingMessages)
            {
                MotorIndex = data.PayLoad[0];
                Errors = data.PayLoad.Skip(1).ToArray();
                InitializationFailed = Errors.Length > 0 && Errors[0] != 0;
            }
            return true;
        }
    }
}
