// Part of the service-module stand-in: the appliance behind the module's bus.
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Linq;
using ProgramAgentLib;
using TALVONIA.Reveal;
using ZalreLin.Packets;

namespace ServiceModule
{
    /// <summary>
    /// The appliance behind a LoopbackDevice: its main control (ACU, Node) and its display (HMI,
    /// HmiNode). Every Reveal request (SAP 4) sent to one of them is acknowledged (PUBLISH_ACK,
    /// reason READY, or UNSUP_OP_CODE when the table has no entry) and answered from a table of
    /// (API, opcode) entries, out of the appliance's state: each node's appliance data and its
    /// stored copy, system mode, loads, stored fault codes, setting-file flash and firmware. The
    /// project data of the setting file (project 0xFE) and of the firmware (any other project) are
    /// read from them: the name and release number (ten ASCII characters each) open the setting
    /// file's first section and the firmware image, and the image's CRC-32 is its class B CRC.
    /// IAP commands (SAP 14) are answered like an IAP node that writes the image into IapFlash.
    /// </summary>
    public class ApplianceEmulator
    {
        public const byte Node = 1;
        public const byte HmiNode = 4;
        const byte Broadcast = 15;

        readonly LoopbackDevice device;
        readonly object gate = new object();
        readonly Dictionary<(byte Api, byte Opcode), Func<RevealPacket, RevealPacket[]>> table = new Dictionary<(byte, byte), Func<RevealPacket, RevealPacket[]>>();
        uint iapAddress;
        byte from;

        public Dictionary<byte, byte[]> ApplianceData { get; } = new Dictionary<byte, byte[]> { [Node] = new byte[41], [HmiNode] = new byte[41] };
        Dictionary<byte, byte[]> StoredApplianceData { get; } = new Dictionary<byte, byte[]>();
        public byte Mode { get; private set; }
        public byte SubMode { get; private set; }
        public List<byte[]> FaultCodes { get; } = new List<byte[]>();
        public SortedDictionary<byte, byte> Loads { get; } = new SortedDictionary<byte, byte>();

        public byte MaxMessageSize { get; } = 12;
        public byte FlashAlignment { get; } = 4;
        public uint SettingFileAddress { get; } = 0x00020000;
        public uint SettingFileLength { get; } = 0x100;
        public Dictionary<uint, byte> Flash { get; } = new Dictionary<uint, byte>();
        Dictionary<uint, byte> IapFlash { get; } = new Dictionary<uint, byte>();

        public ApplianceEmulator(LoopbackDevice device)
        {
            this.device = device;
            device.OnSend = OnSend;

            // API 1: maximum message size, send and receive.
            On(1, 0x11, r => Publish(1, 0x11, MaxMessageSize, MaxMessageSize));
            // API 11: set and get the system mode.
            On(11, 7, r => { Mode = r.PayLoad[0]; SubMode = r.PayLoad[1]; return None; });
            On(11, 6, r => Publish(11, 6, Mode, SubMode));
            // API 12: loads are switched by (id, state) pairs; their states are published on a
            // change and when asked.
            On(12, 4, r =>
            {
                for (int i = 0; i + 1 < r.PayLoad.Length; i += 2)
                {
                    Loads[r.PayLoad[i]] = r.PayLoad[i + 1];
                }
                return Publish(12, 3, Loads.SelectMany(l => new[] { l.Key, l.Value }).ToArray());
            });
            On(12, 3, r => Publish(12, 3, Loads.SelectMany(l => new[] { l.Key, l.Value }).ToArray()));
            // PC control (NUCLEUS scripts): its heartbeat (API 11) keeps control engaged and is
            // only acknowledged; SetLoad (API 5: load id, size, data) switches one of the loads
            // above to its first data byte; a variable (API 10: variable id) is a load's state
            // under its id, published as (id, state), and one the appliance does not hold is not
            // answered.
            On(11, 8, r => None);
            On(5, 1, r => { Loads[r.PayLoad[0]] = r.PayLoad[2]; return None; });
            On(10, 1, r => Loads.TryGetValue(r.PayLoad[0], out byte state) ? Publish(10, 2, r.PayLoad[0], state) : None);
            // API 18: saved fault codes, 0xFF for all of them; clearing publishes those left.
            On(18, 5, r => Publish(18, 5, FaultCodes.Where(f => r.PayLoad[0] == 0xFF || f[0] == r.PayLoad[0]).SelectMany(f => f).ToArray()));
            On(18, 3, r =>
            {
                FaultCodes.RemoveAll(f => r.PayLoad.Length == 0 || r.PayLoad[0] == 0xFF || f[0] == r.PayLoad[0]);
                return Publish(18, 5, FaultCodes.SelectMany(f => f).ToArray());
            });
            // API 19: appliance data is written to the node's RAM, kept by StoreStaticData and
            // read from RAM; project data is read from the setting file or the firmware.
            On(19, 2, r => { ApplianceData[from] = r.PayLoad; return None; });
            On(19, 0x1F, r => { StoredApplianceData[from] = ApplianceData[from].ToArray(); return None; });
            On(19, 1, r => Publish(19, 1, ApplianceData[from]));
            On(19, 5, r =>
            {
                bool settingFile = r.PayLoad[1] == 0xFE;
                byte[] image = (settingFile ? Flash : IapFlash).OrderBy(p => p.Key).Select(p => p.Value).ToArray();
                byte[] text = image.Skip(settingFile ? 4 : 0).Concat(new byte[20]).Take(20).ToArray();
                return Publish(19, 5, r.PayLoad.Take(2).Concat(text).Concat(new byte[17]).Concat(Be(Crc32.HashToUInt32(image))).Concat(new byte[12]).ToArray());
            });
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
                Write(Flash, BeUInt(r.PayLoad, 0), r.PayLoad.Skip(4));
                return Publish(7, 0x11, 0x10);
            });
            // API 9: force reset; the appliance comes back in normal mode and publishes the reset.
            On(9, 1, r => { Mode = 0; SubMode = 0; return Publish(9, 1, r.PayLoad[2]); });
        }

        void On(byte api, byte opcode, Func<RevealPacket, RevealPacket[]> answer)
        {
            lock (gate)
            {
                table[(api, opcode)] = answer;
            }
        }

        static readonly RevealPacket[] None = new RevealPacket[0];

        RevealPacket[] Publish(byte api, byte opcode, params byte[] payload)
        {
            return new[] { new RevealPacket(api, opcode, from, 0, true, payload) };
        }

        /// <summary>Replaces the firmware with an image, as after an update over HTTP.</summary>
        public void Install(uint address, byte[] image)
        {
            lock (gate)
            {
                IapFlash.Clear();
                Write(IapFlash, address, image);
            }
        }

        public static void Write(Dictionary<uint, byte> memory, uint address, IEnumerable<byte> bytes)
        {
            foreach (byte b in bytes)
            {
                memory[address++] = b;
            }
        }

        void OnSend(byte target, byte sap, byte[] payload)
        {
            if ((target != Node && target != HmiNode && target != Broadcast) || payload.Length < 2)
            {
                return;
            }
            lock (gate)
            {
                from = target == Broadcast ? Node : target;
                if (sap == RevealPacket.SAP)
                {
                    var request = new RevealPacket { API = payload[0], FullOpcode = payload[1], PayLoad = payload.Skip(2).ToArray(), Destination = target };
                    if (request.IsFeedback)
                    {
                        return;
                    }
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
                    Write(IapFlash, iapAddress, data);
                    iapAddress += (uint)data.Length;
                    break;
            }
            return new byte[] { 0, 0 }.Concat(Be(iapAddress)).ToArray();
        }

        void Send(byte sap, byte[] payload)
        {
            device.Incoming.Add(new ExtendedSimplePeltarenPacket { Source = from, Destination = 0, SAP = sap, Payload = payload.ToList(), IsValid = true, TimeStamp = DateTime.Now });
        }

        static byte[] Be(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static uint BeUInt(byte[] b, int i) => (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]);
    }
}
