/*
 * Tests link a device-side VariableHandler and a tool-side NucleusHandler through two loopback
 * devices. Each device's OnSend callback pushes packets into the other device's Incoming list, and
 * each side runs under its own MessageHandlerBroker. The first test loads the label file,
 * registers its variables, and checks the tool's count and metadata requests. The second test
 * feeds two reveal packets straight into AllFixedVariableMetadata.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ServiceModule;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using Xunit;
using ZalreLin.Common;
using ZalreLin.Packets;

namespace TALVONIA.Tests
{
    /// <summary>
    /// VariableHandler plays the device on one loopback device; the tool is a NucleusHandler on a
    /// second one, and each device's sends arrive on the other.
    /// </summary>
    public class VariableHandlerTests
    {
        const byte ToolNode = 14;
        const byte DishWasher = (byte)ProductType.DishWasher;

        /// <summary>
        /// Declares two variables, indexes 1 and 2; the assertions expect both to be counted and
        /// index 2 to report UInt16.
        /// </summary>
        const string LabelFile =
            "<Configurations>" +
            "<Regulations><Regulation ReferenceId=\"1\" Name=\"Temperature\"/></Regulations>" +
            "<Product ProductType=\"11\">" +
            "<Variable><Name>DoorOpen</Name><Index>1</Index><Offset>0</Offset><DataType>Byte</DataType></Variable>" +
            "<Variable><Name>WaterTemperature</Name><Index>2</Index><Offset>0</Offset><DataType>UInt16</DataType></Variable>" +
            "</Product>" +
            "</Configurations>";

        /// <summary>
        /// The loopback send callback supplies only target, SAP and payload, so the caller passes
        /// the source address.
        /// </summary>
        static ExtendedSimplePeltarenPacket Packet(byte source, byte target, byte sap, byte[] payload)
        {
            return new ExtendedSimplePeltarenPacket { Source = source, Destination = target, SAP = sap, Payload = payload.ToList(), IsValid = true };
        }

        [Fact]
        public async Task DeviceAnswersTheToolsVariableRequests()
        {
            var toolBus = new LoopbackDevice();
            var deviceBus = new LoopbackDevice();
            var variables = new VariableHandler(new NucleusHandler(deviceBus, true), new RevealHandler(deviceBus, true),
                new MemoryStream(Encoding.UTF8.GetBytes(LabelFile))) { ProductType = DishWasher };
            // Variables are registered before the brokers start, so both exist when the tool's
            // first request arrives.
            foreach (VariableInfo info in variables.NKMHandler.GetVariableInformation(DishWasher))
            {
                variables.AddDeviceVariable(info);
            }
            // Each callback stamps its sender's address as the source (ToolNode for the tool,
            // DeviceAddress for the device), so each side's replies go back to the right node.
            toolBus.OnSend = (target, sap, payload) => deviceBus.Incoming.Add(Packet(ToolNode, target, sap, payload));
            deviceBus.OnSend = (target, sap, payload) => toolBus.Incoming.Add(Packet(variables.DeviceAddress, target, sap, payload));
            var tool = new NucleusHandler(toolBus, true);
            using (var deviceBroker = new MessageHandlerBroker())
            using (var toolBroker = new MessageHandlerBroker())
            {
                deviceBroker.AddHandler(variables);
                deviceBroker.Start(deviceBus);
                toolBroker.AddHandler(tool);
                toolBroker.Start(toolBus);

                NumberOfVariables count = await tool.RequestNumberOfVariables(variables.DeviceAddress, 2000);
                FixedVariableMetadata metadata = await tool.RequestFixedVariableMetadata(variables.DeviceAddress, 2, 2000);

                Assert.Equal(RequestDataResult.READY, count.RequestResult);
                Assert.Equal(2, count.NumberOfFixedVariables);
                Assert.Equal(RequestDataResult.READY, metadata.RequestResult);
                Assert.Equal(2, metadata.Index);
                Assert.Equal(1, metadata.NumberOfArrayElements);
                Assert.Equal(VariableDataTypes.UInt16, metadata.ElementDataType);
                // The expected connectivity ID holds index 2 in four bytes, most significant
                // first.
                Assert.Equal(new byte[] { 0, 0, 0, 2 }, metadata.ConnectivityID);
            }
        }

        [Fact]
        public void AllFixedVariableMetadataKeepsTheRecordsOfEveryPacket()
        {
            var metadata = new AllFixedVariableMetadata();

            // Each payload starts with its variable index, 1 and then 2.
            metadata.ParseData(new[] { new RevealPacket { PayLoad = new byte[] { 1, 1, 0, 0, 0, 0, 1 } }, new RevealPacket { PayLoad = new byte[] { 2, 1, 1, 0, 0, 0, 2 } } });

            // Both indexes in order means the second packet's records were added to the first's
            // rather than replacing them.
            Assert.Equal(new byte[] { 1, 2 }, metadata.VariablesMetadata.Select(m => m.Index));
        }
    }
}
