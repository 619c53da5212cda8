using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ProgramAgentLib;
using ServiceModule;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using Xunit;
using ZalreLin.Common;
using ZalreLin.Packets;

namespace TALVONIA.Tests
{
    /// <summary>
    /// NucleusHandler joined as NucleusHelper joins it (a MessageHandlerBroker pumping the device
    /// into NucleusHandler(device, true)), talking to an emulated appliance on a loopback device.
    /// </summary>
    public class NucleusHandlerTests : IDisposable
    {
        const byte Node = ApplianceEmulator.Node;
        const int Timeout = 2000;

        // 20 bytes 0x10..0x23 at 0x2000.
        const string FirmwareFile =
            ":020000040000FA\n" +
            ":10200000101112131415161718191A1B1C1D1E1F58\n" +
            ":042010002021222346\n" +
            ":00000001FF\n";

        readonly LoopbackDevice device = new LoopbackDevice();
        readonly ApplianceEmulator appliance;
        readonly MessageHandlerBroker broker = new MessageHandlerBroker();
        readonly NucleusHandler nucleus;
        readonly List<RevealPacket> requests = new List<RevealPacket>();

        public NucleusHandlerTests()
        {
            appliance = new ApplianceEmulator(device);
            var answer = device.OnSend;
            device.OnSend = (target, sap, payload) =>
            {
                if (sap == RevealPacket.SAP)
                {
                    requests.Add(new RevealPacket { API = payload[0], FullOpcode = payload[1], PayLoad = payload.Skip(2).ToArray() });
                }
                answer(target, sap, payload);
            };
            nucleus = new NucleusHandler(device, true);
            broker.AddHandler(nucleus);
            broker.Start(device);
        }

        public void Dispose()
        {
            broker.Dispose();
            nucleus.Dispose();
        }

        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        /// <summary>The appliance answers the request with one feedback packet of the given opcode and payload.</summary>
        void Reply(byte api, byte opcode, byte replyOpcode, params byte[] payload)
        {
            appliance.On(api, opcode, r => new[] { new RevealPacket(api, replyOpcode, Node, 0, true, payload) });
        }

        [Fact]
        public async Task DiscoveryReportsTheNodeAndItsApis()
        {
            Reply(3, 1, 2, 0x34, 0x12);
            Reply(3, 3, 4, 1, 3, 7, 9, 11, 18, 19);

            RevealNodes nodes = await nucleus.GetRevealNodes(Node, Timeout);
            RevealApis apis = await nucleus.GetRevealApis(Node, Timeout);

            Assert.Equal(RequestDataResult.READY, nodes.RequestResult);
            Assert.Equal(0x1234, nodes.Password);
            Assert.Equal(RequestDataResult.READY, apis.RequestResult);
            Assert.Equal(new byte[] { 1, 3, 7, 9, 11, 18, 19 }, apis.ListOfAPIs);
        }

        [Fact]
        public async Task ProjectDataIsParsedFromTheReply()
        {
            Reply(19, 5, 5, new byte[] { 0, 1 }
                .Concat(Ascii("DW_ACU_APP")).Concat(Ascii("01.02.0003")).Concat(Ascii("20240615"))
                .Concat(new byte[] { 1, 2, 3, (byte)MicroVendorname.Renesas, (byte)MicroSpecific.RENESAS_RX130, (byte)PlatformType.Dishwasher, (byte)DeviceType.ACU, 0x81, 0x0B })
                .Concat(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0x00 }).Concat(Ascii("CLASSB-0001")).ToArray());

            ProjectData project = await nucleus.GetProjectData(Node, 0, 1, Timeout);

            Assert.Equal(RequestDataResult.READY, project.RequestResult);
            Assert.Equal((0, 1), (project.BoardIndex, project.ProjectIndex));
            Assert.Equal("DW_ACU_APP", project.ProjectName);
            Assert.Equal("01.02.0003", project.ProjectReleaseNumber);
            Assert.Equal("20240615", project.ProjectReleaseDate);
            Assert.Equal(new byte[] { 1, 2, 3 }, project.ProjectReleaseRevision);
            Assert.Equal(MicroVendorname.Renesas, project.MicroVendor);
            Assert.Equal(MicroSpecific.RENESAS_RX130, project.MicroSpecific);
            Assert.Equal(PlatformType.Dishwasher, project.PlatformType);
            Assert.Equal(DeviceType.ACU, project.DeviceType);
            Assert.Equal(0x81, project.ProductConfigurationBitmap);
            Assert.Equal(0x0B, project.ProductType);
            Assert.Equal(new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, project.ClassBCRC);
            Assert.Equal(Ascii("CLASSB-0001"), project.ClassBID);
        }

        [Fact]
        public async Task ApplianceDataReadsBackWhatWasSetAndStored()
        {
            RevealAck set = await nucleus.SetApplianceData(Node, "WDT730PAHZ0", "FU4412345", 2, Timeout, true);
            ApplianceData read = await nucleus.GetApplianceData(Node, Timeout);

            Assert.Equal(RequestDataResult.READY, set.RequestResult);
            Assert.Equal(RequestDataResult.READY, read.RequestResult);
            Assert.Equal("WDT730PAHZ0", read.ApplianceModelNumber);
            Assert.Equal("FU4412345", read.ApplianceSerialNumber);
            Assert.Equal(2, read.NumberOfBoards);
            Assert.Equal(appliance.ApplianceData[Node], appliance.StoredApplianceData[Node]);
        }

        [Fact]
        public async Task StoredFaultCodesAreReadAsFourByteRecords()
        {
            appliance.FaultCodes.Add(new byte[] { 0, 0x21, 0x03, 0x10 });
            appliance.FaultCodes.Add(new byte[] { 1, 0x05, 0x01, 0x00 });
            appliance.FaultCodes.Add(new byte[] { 2, 0x33, 0x02, 0x7F });

            AllSavedFaultCodes faults = await nucleus.GetAllStoredFaultCodes(Node, Timeout);

            Assert.Equal(RequestDataResult.READY, faults.RequestResult);
            Assert.Equal(appliance.FaultCodes.Select(f => (f[0], f[1], f[2], f[3])),
                faults.AllFaultCodes.Select(f => (f.FaultIndex, f.Code, f.SubCode, f.EngineeringCode)));
        }

        [Fact]
        public async Task FirmwareDownloadFlashesTheImageThroughTheIapNode()
        {
            var progress = new PAEngineProgress();

            using (var stream = new MemoryStream(Ascii(FirmwareFile)))
            {
                await nucleus.FirmwareDownload(progress, stream, Node, 1, false);
            }

            Assert.Equal(PAEngine.PA_STATE_TYPE.PA_STATE_COMPLETED, progress.State);
            Assert.Contains(requests, r => r.API == 9 && r.OpCode == 1 && r.PayLoad[2] == (byte)ResetMode.ENTER_IAP);
            Assert.Equal(Enumerable.Range(0x10, 20).Select(i => (byte)i), appliance.IapFlash.OrderBy(p => p.Key).Select(p => p.Value));
            Assert.Equal(0x2000u, appliance.IapFlash.Keys.Min());
        }

        [Fact]
        public async Task SilentApplianceGivesTimeout()
        {
            device.OnSend = null;

            ProjectData project = await nucleus.GetProjectData(Node, 0, 0, 300);

            Assert.Equal(RequestDataResult.TIMEOUT, project.RequestResult);
        }
    }
}
