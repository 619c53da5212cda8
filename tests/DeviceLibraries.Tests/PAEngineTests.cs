using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DatasetReadWrite;
using ProgramAgentLib;
using ServiceModule;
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

        [Fact]
        public void RecordFileIsFlashedThroughTheIapQueueWithItsGapFilled()
        {
            var record = new RecordFile(new MemoryStream(Encoding.ASCII.GetBytes(HexFile)));
            var device = new LoopbackDevice();
            var node = new ApplianceEmulator(device);
            var engine = new PAEngine(device) { Destn_Node = ApplianceEmulator.Node, PacketSize = 10 };
            Task.Run(() =>
            {
                foreach (IMessage reply in device.Incoming.GetConsumingEnumerable())
                {
                    engine.ParseSimplePeltarenMessage((SimplePeltarenPacket)reply);
                }
            });
            var stopped = new ManualResetEventSlim();
            engine.ProgramingStop += (s, e) => stopped.Set();

            Assert.True(engine.StartRecord(record.MemoryRecord, false));
            engine.Start_Programming();
            bool done = stopped.Wait(20000);
            engine.Stop_Alive();
            device.Incoming.CompleteAdding();

            Assert.True(done);
            Assert.Equal(PAEngine.PA_STATE_TYPE.PA_STATE_COMPLETED, engine.Handler_Status);
            Assert.Equal(IAPPacket.SPEED.B115200, engine.Current_Speed);
            byte[] image = Enumerable.Range(1, 16).Select(i => (byte)i).Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xA1, 0xA2, 0xA3, 0xA4 }).ToArray();
            Assert.Equal(image, node.IapFlash.OrderBy(p => p.Key).Select(p => p.Value));
            Assert.Equal(0x1000u, node.IapFlash.Keys.Min());
            Assert.Equal(0x4A18D60Au, record.MemoryRecord.CalculateDataCrc32(uint.MaxValue));
        }
    }
}
