/*
 * These tests run NucleusHandler against an ApplianceEmulator on a LoopbackDevice, and a
 * MessageHandlerBroker pumps incoming packets into the handler. The constructor wraps the device's
 * send callback so that each request on RevealPacket.SAP is recorded before the emulator sees it.
 * Reply stacks further interceptors on top of that for requests the emulator leaves unanswered.
 * Each test calls a handler method and asserts on its result, on the recorded requests, or on
 * emulator state such as fault codes and flash. Setting OnSend to null silences the appliance, and
 * the timeout tests depend on that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ProgramAgentLib;
using ServiceModule;
using TALVONIA.DeviceMessages;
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
        /// <summary>
        /// Taken from the emulator so that every request addresses the node it answers for.
        /// </summary>
        const byte Node = ApplianceEmulator.Node;
        /// <summary>
        /// Wait limit passed to the handler calls; tests that expect a timeout pass a shorter 300
        /// instead.
        /// </summary>
        const int Timeout = 2000;

        // "DW_ACU_APPFW-0001   " at 0x2000 (the project name and release number), CRC-32 0x0300E938.
        const string FirmwareFile =
            ":020000040000FA\n" +
            ":1020000044575F4143555F41505046572D30303063\n" +
            ":04201000312020203B\n" +
            ":00000001FF\n";

        readonly LoopbackDevice device = new LoopbackDevice();
        readonly ApplianceEmulator appliance;
        readonly MessageHandlerBroker broker = new MessageHandlerBroker();
        readonly NucleusHandler nucleus;
        /// <summary>
        /// Requests decoded from raw payloads, with byte 0 as API, byte 1 as opcode and the rest as
        /// payload, so tests can assert that a given request was sent.
        /// </summary>
        readonly List<RevealPacket> requests = new List<RevealPacket>();

        public NucleusHandlerTests()
        {
            appliance = new ApplianceEmulator(device);
            // Read after the emulator is built, so the wrapper forwards to whatever callback that
            // construction left on the device.
            var answer = device.OnSend;
            device.OnSend = (target, sap, payload) =>
            {
                if (sap == RevealPacket.SAP)
                {
                    requests.Add(new RevealPacket { API = payload[0], FullOpcode = payload[1], PayLoad = payload.Skip(2).ToArray() });
                }
                // Forwarded for every SAP, so traffic outside the Reveal SAP still reaches the
                // emulator.
                answer(target, sap, payload);
            };
            // The handler is registered before Start, so no packet is pumped before it can receive
            // one.
            nucleus = new NucleusHandler(device, true);
            broker.AddHandler(nucleus);
            broker.Start(device);
        }

        public void Dispose()
        {
            // The broker stops pumping before the handler it feeds is disposed.
            broker.Dispose();
            nucleus.Dispose();
        }

        static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);

        /// <summary>
        /// A request the appliance does not answer is acknowledged and answered on the loopback
        /// device with one feedback packet of the given opcode and payload.
        /// </summary>
        void Reply(byte api, byte opcode, byte replyOpcode, params byte[] payload)
        {
            // Each call wraps the current callback, so several Reply calls stack. A request that
            // does not match falls through to earlier layers and finally to the recorder. A
            // matched request stops here, so it is neither recorded nor seen by the emulator.
            var others = device.OnSend;
            device.OnSend = (target, sap, request) =>
            {
                if (sap != RevealPacket.SAP || request[0] != api || request[1] != opcode)
                {
                    others(target, sap, request);
                    return;
                }
                // An acknowledgement on API 1, opcode 1 carrying READY and the echoed api and
                // opcode comes first, then the feedback packet with replyOpcode and the given
                // payload.
                foreach (RevealPacket reply in new[] { new RevealPacket(1, 1, Node, 0, true, new[] { (byte)RequestDataResult.READY, api, opcode }), new RevealPacket(api, replyOpcode, Node, 0, true, payload) })
                {
                    // Queued as valid packets from Node, which the broker delivers to the handler
                    // as appliance traffic.
                    device.Incoming.Add(new ExtendedSimplePeltarenPacket { Source = Node, SAP = RevealPacket.SAP, Payload = reply.ToMessagePayload().ToList(), IsValid = true });
                }
            };
        }

        [Fact]
        public async Task DiscoveryReportsTheNodeAndItsApis()
        {
            // The two bytes are sent low byte first: 0x34 then 0x12 must read back as password
            // 0x1234.
            Reply(3, 1, 2, 0x34, 0x12);
            // Feedback bytes map one to one onto ListOfAPIs.
            Reply(3, 3, 4, 1, 3, 7, 9, 11, 18, 19);

            RevealNodes nodes = await nucleus.GetRevealNodes(Node, Timeout);
            RevealApis apis = await nucleus.GetRevealApis(Node, Timeout);

            Assert.Equal(RequestDataResult.READY, nodes.RequestResult);
            Assert.Equal(0x1234, nodes.Password);
            Assert.Equal(RequestDataResult.READY, apis.RequestResult);
            Assert.Equal(new byte[] { 1, 3, 7, 9, 11, 18, 19 }, apis.ListOfAPIs);
        }

        [Fact]
        public async Task ApplianceDataReadsBackWhatWasSetAndStored()
        {
            // The emulator stores what is set, so the read that follows checks a round trip. The
            // last assert also checks that a request with API 19, opcode 0x1F went out.
            RevealAck set = await nucleus.SetApplianceData(Node, "WDT730PAHZ0", "FU4412345", 2, Timeout, true);
            ApplianceData read = await nucleus.GetApplianceData(Node, Timeout);

            Assert.Equal(RequestDataResult.READY, set.RequestResult);
            Assert.Equal(RequestDataResult.READY, read.RequestResult);
            Assert.Equal("WDT730PAHZ0", read.ApplianceModelNumber);
            Assert.Equal("FU4412345", read.ApplianceSerialNumber);
            Assert.Equal(2, read.NumberOfBoards);
            Assert.Contains(requests, r => r.API == 19 && r.OpCode == 0x1F);
        }

        [Fact]
        public async Task StoredFaultCodesAreReadAsFourByteRecords()
        {
            // Each record maps, by the assertion below, to fault index, code, subcode and
            // engineering code in that order.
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
                // The download must finish before GetProjectData reads the project name back from
                // the flashed image.
                await nucleus.FirmwareDownload(progress, stream, Node, 1, false);
            }
            ProjectData project = await nucleus.GetProjectData(Node, 0, 1, Timeout);

            Assert.Equal(PAEngine.PA_STATE_TYPE.PA_STATE_COMPLETED, progress.State);
            // Byte 2 of the payload of the API 9, opcode 1 request carries the reset mode.
            Assert.Contains(requests, r => r.API == 9 && r.OpCode == 1 && r.PayLoad[2] == (byte)ResetMode.ENTER_IAP);
            Assert.Equal(RequestDataResult.READY, project.RequestResult);
            // The 20 stored characters come back split into two 10-character fields.
            Assert.Equal(("DW_ACU_APP", "FW-0001   "), (project.ProjectName, project.ProjectReleaseNumber));
            // The CRC from the firmware constant, most significant byte first.
            Assert.Equal(new byte[] { 0x03, 0x00, 0xE9, 0x38 }, project.ClassBCRC);
        }

        [Fact]
        public async Task SilentApplianceGivesTimeout()
        {
            // With no send callback, requests get no answer and nothing is recorded.
            device.OnSend = null;

            ProjectData project = await nucleus.GetProjectData(Node, 0, 0, 300);

            Assert.Equal(RequestDataResult.TIMEOUT, project.RequestResult);
        }

        [Fact]
        public async Task CancellationReleasesEveryPendingDeviceMessageWaitAsCancelled()
        {
            // A separate handler on the same device, with two waits left pending until
            // cancellation.
            var messages = new DeviceMessageHandler(device);
            Task<DeviceMessageResult> status = messages.WaitDeviceMessage(new WaitableDeviceMessage("status"), Timeout);
            Task<DeviceMessageResult> result = messages.WaitDeviceMessage(new WaitableDeviceMessage("result"), Timeout);

            await messages.RequestCancellation();

            Assert.Equal(DeviceMessageRequestResult.CANCELLED, (await status).RequestResult);
            Assert.Equal(DeviceMessageRequestResult.CANCELLED, (await result).RequestResult);
        }

        [Fact]
        public async Task BinarySettingFileIsPaddedUpToTheFlashAlignment()
        {
            // 51 bytes with the appliance's alignment of 4 need one 0xFF to end aligned.
            byte[] file = Enumerable.Repeat((byte)0x5A, 51).ToArray();

            using (var stream = new MemoryStream(file))
            {
                await nucleus.SettingFileDownload(new SettingFileProgress(), stream, Node, true);
            }

            // Flash is ordered by key, so the values must be the file bytes followed by exactly
            // one padding 0xFF.
            Assert.Equal(file.Concat(new byte[] { 0xFF }), appliance.Flash.OrderBy(p => p.Key).Select(p => p.Value));
        }

        [Fact]
        public async Task PeriodicAnalogDataKeepsEveryRecordOfAPacket()
        {
            // The wait starts before the packet is queued, so the packet arrives while the handler
            // is listening.
            Task<StreamAnalogDdata> stream = nucleus.PublishPeriodicAnalogdata(Node, 0, new bool[8], 300);
            // Twelve payload bytes form two six-byte records, and the assertion expects channel 1
            // with value 10 and channel 2 with value 20.
            var packet = new RevealPacket(0xDD, 9, Node, 0, true, new byte[] { 0, 1, 10, 0, 0, 0, 0, 2, 20, 0, 0, 0 });
            device.Incoming.Add(new ExtendedSimplePeltarenPacket { Source = Node, SAP = RevealPacket.SAP, Payload = packet.ToMessagePayload().ToList(), IsValid = true });

            StreamAnalogDdata analog = await stream;

            Assert.Equal(new[] { (1, 10), (2, 20) }, analog.StreamAnalogData.Select(a => ((int)a.AnalogChannel, a.AnalogDataValue)));
        }

        [Fact]
        public async Task StartCycleOnASilentApplianceGivesTheTimeoutOfTheRegulationsRead()
        {
            device.OnSend = null;

            // StartCycle first reads regulations, and the failed read's API 11 and opcode 4 are
            // reported in the ack.
            RevealAck ack = await nucleus.StartCycle(Node, (byte)ProductType.DishWasher, 0, 1);

            Assert.Equal((RequestDataResult.TIMEOUT, (byte)11, (byte)4), (ack.RequestResult, ack.API, ack.Opcode));
        }

        [Fact]
        public async Task LliDataByGiIdGivesTheTimeoutOfTheGiConfiguration()
        {
            device.OnSend = null;

            // The GI configuration request times out first, and that result is returned in place
            // of LLI data.
            LLIData lli = await nucleus.GetLLIDataByGiId(Node, 3, 300);

            Assert.Equal(RequestDataResult.TIMEOUT, lli.RequestResult);
        }
    }
}
