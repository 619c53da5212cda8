using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DatasetReadWrite;
using ProgramAgentLib;
using Xunit;
using ZalreLin.Packets;

namespace DeviceLibraries.Tests
{
    public class PAEngineTests
    {
        const string HexFile =
            ":020000040000FA\n" +
            ":101000000102030405060708090A0B0C0D0E0F1058\n" +
            ":04101400A1A2A3A44E\n" +
            ":00000001FF\n";

        /// <summary>
        /// An IAP node on the loopback device: it keeps an address, writes what it is sent and
        /// acknowledges each command with the count of the request.
        /// </summary>
        class IapNode
        {
            public Dictionary<uint, byte> Flash { get; } = new Dictionary<uint, byte>();
            public List<IAPPacket.CMD_ID> Commands { get; } = new List<IAPPacket.CMD_ID>();
            uint address;

            public byte[] Answer(byte[] request)
            {
                var cmd = (IAPPacket.CMD_ID)(request[1] & 0x7F);
                byte[] data = request.Skip(2).ToArray();
                Commands.Add(cmd);
                switch (cmd)
                {
                    case IAPPacket.CMD_ID.NODE_INFO_REQUEST:
                        return new byte[] { 0, 0, (byte)IAPPacket.SPEED.B115200, 0, 64, 1, 2, 3, 6, 15, 24 }.Concat(Encoding.ASCII.GetBytes("PART00000001")).ToArray();
                    case IAPPacket.CMD_ID.NODE_VALIDATE_ADDRESS:
                        return new byte[] { 0, 0 }.Concat(Be(0x1000)).Concat(Be(0x1FFF)).Concat(Be(0)).ToArray();
                    case IAPPacket.CMD_ID.NODE_SET_ADDRESS:
                        address = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
                        break;
                    case IAPPacket.CMD_ID.NODE_WRITE:
                        foreach (byte b in data)
                        {
                            Flash[address++] = b;
                        }
                        break;
                }
                return new byte[] { 0, 0 }.Concat(Be(address)).ToArray();
            }

            static byte[] Be(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        }

        [Fact]
        public void RecordFileIsFlashedThroughTheIapQueueWithItsGapFilled()
        {
            var record = new RecordFile(new MemoryStream(Encoding.ASCII.GetBytes(HexFile)));
            var node = new IapNode();
            var device = new LoopbackDevice();
            var engine = new PAEngine(device) { Destn_Node = 1, PacketSize = 10 };
            device.OnSend = (target, sap, payload) =>
            {
                if (sap == IAPPacket.SAP && target == 1)
                {
                    var reply = new ExtendedSimplePeltarenPacket { Source = 1, Destination = 0, SAP = IAPPacket.SAP };
                    reply.Payload = new[] { payload[0], (byte)(payload[1] | 0x80) }.Concat(node.Answer(payload)).ToList();
                    engine.ParseSimplePeltarenMessage(reply);
                }
            };
            var stopped = new ManualResetEventSlim();
            engine.ProgramingStop += (s, e) => stopped.Set();

            Assert.True(engine.StartRecord(record.MemoryRecord, false));
            engine.Start_Programming();
            bool done = stopped.Wait(20000);
            engine.Stop_Alive();

            Assert.True(done);
            Assert.Equal(PAEngine.PA_STATE_TYPE.PA_STATE_COMPLETED, engine.Handler_Status);
            Assert.Equal(IAPPacket.SPEED.B115200, engine.Current_Speed);
            byte[] image = Enumerable.Range(1, 16).Select(i => (byte)i).Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xA1, 0xA2, 0xA3, 0xA4 }).ToArray();
            Assert.Equal(image, node.Flash.OrderBy(p => p.Key).Select(p => p.Value));
            Assert.Equal(0x1000u, node.Flash.Keys.Min());
            Assert.Equal(3, node.Commands.Count(c => c == IAPPacket.CMD_ID.NODE_WRITE));
            Assert.Contains(IAPPacket.CMD_ID.NODE_ERASE, node.Commands);
            Assert.Equal(0x4A18D60Au, record.MemoryRecord.CalculateDataCrc32(uint.MaxValue));
        }
    }
}
