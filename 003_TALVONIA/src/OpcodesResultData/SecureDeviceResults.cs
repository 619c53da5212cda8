/*
 * Result types of secure-device requests, each turning the payloads of one reply's Reveal packets
 * into typed properties through ParseData, which always returns true. Most of them overwrite their
 * fields with every packet, so only the last packet counts. The public key alone is built from all
 * the packets.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.OpcodesResultData
{
    /* payload: 1 sub-command (0x11), 2 power configuration of each antenna */
    public class GetAntennaPowerConfiguration : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public List<AntennaPowerConfig> Antennas { get; set; } = new List<AntennaPowerConfig>();

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            // With no packets the list stays empty; with several, each one replaces the list
            // before it.
            foreach (var packet in incomingData)
            {
                // Skip(1) drops the sub-command byte and every other byte becomes one antenna's
                // setting, so payload 11 03 05 yields two antennas with values 3 and 5, whether or
                // not the enum names them.
                Antennas = packet.PayLoad.Skip(1).Select(i => (AntennaPowerConfig)i).ToList();
            }
            return true;
        }
    }

    public class GetMacAddress : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public string MacAddress { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in incomingData)
            {
                // Each byte is written as two upper-case hex digits and joined with colons, so 00
                // 1A 2B gives "00:1A:2B"; with no packets the address stays null.
                MacAddress = string.Join(":", packet.PayLoad.Select(i => i.ToString("X2")));
            }
            return true;
        }
    }

    /// <summary>
    /// The public key is published over several packets, each opening with the two stream
    /// position bytes; the key is the rest of the packets, in order.
    /// </summary>
    public class SecureDevicePublicKey : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public byte[] PublicKey { get; set; } = new byte[0];

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            // Packets are joined in the order they are given and are not sorted by their position
            // bytes: [p p A B] then [p p C] gives A B C. With no packets the key is an empty
            // array.
            PublicKey = incomingData.SelectMany(i => i.PayLoad.Skip(2)).ToArray();
            return true;
        }
    }

    /* payload: 1 attribute type, 2.. attribute value */
    public class SecureDeviceAttribute : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public SecureDeviceAttributeTypes Attribute { get; set; }
        public byte[] Value { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in incomingData)
            {
                // The payload needs at least one byte; the rest, possibly empty, is the
                // attribute's value.
                Attribute = (SecureDeviceAttributeTypes)packet.PayLoad[0];
                Value = packet.PayLoad.Skip(1).ToArray();
            }
            return true;
        }
    }

    /* payload: 1 lock status, 2 reason code */
    public class SecureDeviceStatus : IRevealData
    {
        public RequestDataResult RequestResult { get; set; }
        [XmlIgnore]
        public string MessageId { get; set; }
        public SecureDeviceStatusEnum Status { get; set; }
        public SecureDeviceReasonCode ReasonCode { get; set; }

        public bool ParseData(IEnumerable<RevealPacket> incomingData)
        {
            foreach (var packet in incomingData)
            {
                Status = (SecureDeviceStatusEnum)packet.PayLoad[0];
                // The reason byte is optional; a one-byte payload reports No_Reason_Provided.
                ReasonCode = packet.PayLoad.Length > 1 ? (SecureDeviceReasonCode)packet.PayLoad[1] : SecureDeviceReasonCode.No_Reason_Provided;
            }
            return true;
        }
    }
}
