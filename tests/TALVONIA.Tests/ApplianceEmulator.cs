using System;
using System.Collections.Generic;
using System.Linq;
using DeviceLibraries.Tests;
using ProgramAgentLib;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace TALVONIA.Tests
{
    /// <summary>
    /// An appliance node behind a LoopbackDevice. Every Reveal request (SAP 4) sent to it is
    /// acknowledged (PUBLISH_ACK, reason READY, or UNSUP_OP_CODE when the table has no entry) and
    /// answered from a table of (API, opcode) entries; the entries of the jobs that need it keep
    /// state: appliance data and its stored copy, system mode, setting-file flash. IAP commands
    /// (SAP 14) are answered like an IAP node that writes the image into IapFlash.
    /// </summary>
    class ApplianceEmulator
    {
        public const byte Node = 1;
        const byte Broadcast = 15;

        readonly LoopbackDevice device;
        readonly object gate = new object();
        readonly Dictionary<(byte Api, byte Opcode), Func<RevealPacket, RevealPacket[]>> table = new Dictionary<(byte, byte), Func<RevealPacket, RevealPacket[]>>();
        uint iapAddress;

        /// <summary>When set, the appliance answers nothing.</summary>
        public bool Silent { get; set; }
        public List<RevealPacket> Requests { get; } = new List<RevealPacket>();

        public byte[] ApplianceData { get; private set; } = new byte[41];
        public byte[] StoredApplianceData { get; private set; }
        public byte Mode { get; private set; }
        public byte SubMode { get; private set; }
        public List<byte[]> FaultCodes { get; } = new List<byte[]>();

        public byte MaxMessageSize { get; set; } = 12;
        public byte FlashAlignment { get; set; } = 4;
        public uint SettingFileAddress { get; set; } = 0x00020000;
        public uint SettingFileLength { get; set; } = 0x100;
        public Dictionary<uint, byte> Flash { get; } = new Dictionary<uint, byte>();
        public Dictionary<uint, byte> IapFlash { get; } = new Dictionary<uint, byte>();

        public ApplianceEmulator(LoopbackDevice device)
        {
            this.device = device;
            device.OnSend = OnSend;

            // API 1: maximum message size, send and receive.
            On(1, 0x11, r => Publish(1, 0x11, MaxMessageSize, MaxMessageSize));
            // API 11: set and get the system mode.
            On(11, 7, r => { Mode = r.PayLoad[0]; SubMode = r.PayLoad[1]; return None; });
            On(11, 6, r => Publish(11, 6, Mode, SubMode));
            // API 18: saved fault codes, 0xFF for all of them.
            On(18, 5, r => Publish(18, 5, FaultCodes.Where(f => r.PayLoad[0] == 0xFF || f[0] == r.PayLoad[0]).SelectMany(f => f).ToArray()));
            // API 19: appliance data is written to RAM, kept by StoreStaticData and read from RAM.
            On(19, 2, r => { ApplianceData = r.PayLoad; return None; });
            On(19, 0x1F, r => { StoredApplianceData = ApplianceData.ToArray(); return None; });
            On(19, 1, r => Publish(19, 1, ApplianceData));
            // API 7: setting file info, flash alignment, erase and write.
            On(7, 0x0B, r => Publish(7, 0x0B, new byte[20].Concat(Be(SettingFileAddress)).Concat(Be(SettingFileLength)).ToArray()));
            On(7, 0x12, r => Publish(7, 0x12, FlashAlignment));
            On(7, 0x0F, r =>
            {
                for (uint a = BeUInt(r.PayLoad, 0); a <= BeUInt(r.PayLoad, 4); a++)
                {
                    Flash[a] = 0xFF;
                }
                return None;
            });
            On(7, 0x10, r =>
            {
                uint address = BeUInt(r.PayLoad, 0);
                foreach (byte b in r.PayLoad.Skip(4))
                {
                    Flash[address++] = b;
                }
                return Publish(7, 0x11, 0x10);
            });
            // API 9: force reset; the appliance comes back in normal mode and publishes the reset.
            On(9, 1, r => { Mode = 0; SubMode = 0; return Publish(9, 1, r.PayLoad[2]); });
        }

        /// <summary>Answers a request with one feedback packet of the given opcode and payload.</summary>
        public void Reply(byte api, byte opcode, byte replyOpcode, params byte[] payload)
        {
            On(api, opcode, r => Publish(api, replyOpcode, payload));
        }

        public void On(byte api, byte opcode, Func<RevealPacket, RevealPacket[]> answer)
        {
            lock (gate)
            {
                table[(api, opcode)] = answer;
            }
        }

        static readonly RevealPacket[] None = new RevealPacket[0];

        static RevealPacket[] Publish(byte api, byte opcode, params byte[] payload)
        {
            return new[] { new RevealPacket(api, opcode, Node, 0, true, payload) };
        }

        void OnSend(byte target, byte sap, byte[] payload)
        {
            if (Silent || (target != Node && target != Broadcast) || payload.Length < 2)
            {
                return;
            }
            lock (gate)
            {
                if (sap == RevealPacket.SAP)
                {
                    var request = new RevealPacket { API = payload[0], FullOpcode = payload[1], PayLoad = payload.Skip(2).ToArray(), Destination = target };
                    if (request.IsFeedback)
                    {
                        return;
                    }
                    Requests.Add(request);
                    bool known = table.TryGetValue((request.API, request.OpCode), out var answer);
                    RequestDataResult reason = known ? RequestDataResult.READY : RequestDataResult.UNSUP_OP_CODE;
                    Send(sap, new RevealPacket(1, 1, Node, 0, true, new[] { (byte)reason, request.API, request.OpCode }).ToMessagePayload());
                    foreach (RevealPacket reply in known ? answer(request) : None)
                    {
                        Send(sap, reply.ToMessagePayload());
                    }
                }
                else if (sap == IAPPacket.SAP && target == Node)
                {
                    Send(sap, new[] { payload[0], (byte)(payload[1] | 0x80) }.Concat(AnswerIap(payload)).ToArray());
                }
            }
        }

        /// <summary>
        /// IAP node: reports its info, keeps an address, erases and writes, and answers each
        /// command with status ACK, engine idle and its current address.
        /// </summary>
        byte[] AnswerIap(byte[] request)
        {
            byte[] data = request.Skip(2).ToArray();
            switch ((IAPPacket.CMD_ID)(request[1] & 0x7F))
            {
                case IAPPacket.CMD_ID.NODE_INFO_REQUEST:
                    return new byte[] { 0, 0, (byte)IAPPacket.SPEED.B115200, 0, 128, 2, 0, 1, 3, 9, 25 }.Concat("PART00000002".Select(c => (byte)c)).ToArray();
                case IAPPacket.CMD_ID.NODE_ERASE:
                    IapFlash.Clear();
                    break;
                case IAPPacket.CMD_ID.NODE_SET_ADDRESS:
                    iapAddress = BeUInt(data, 0);
                    break;
                case IAPPacket.CMD_ID.NODE_WRITE:
                    foreach (byte b in data)
                    {
                        IapFlash[iapAddress++] = b;
                    }
                    break;
            }
            return new byte[] { 0, 0 }.Concat(Be(iapAddress)).ToArray();
        }

        void Send(byte sap, byte[] payload)
        {
            device.Incoming.Add(new ExtendedSimplePeltarenPacket { Source = Node, Destination = 0, SAP = sap, Payload = payload.ToList(), IsValid = true, TimeStamp = DateTime.Now });
        }

        static byte[] Be(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static uint BeUInt(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
    }
}
