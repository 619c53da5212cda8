/*
 * Round-trips packets through their wide frame. A simple packet is encoded and decoded back, and a
 * corrupted frame no longer matches its CRC. Reveal and IAP packets are rebuilt from a frame or
 * from a simple packet. Packet builds the simple packets that each test compares against.
 */
using System.Collections.Generic;
using System.Linq;
using ProgramAgentLib;
using Xunit;
using ZalreLin.Packets;

namespace DeviceLibraries.Tests
{
    public class PacketTests
    {
        static SimplePeltarenPacket Packet(byte source, byte destination, byte sap, params byte[] payload)
        {
            return new SimplePeltarenPacket { Source = source, Destination = destination, SAP = sap, Payload = payload.ToList() };
        }

        [Fact]
        public void WideFrameIsDecodedWithItsCrcAndACorruptedFrameFailsTheCrc()
        {
            byte[] frame = Packet(3, 5, 4, 0x02, 0x25, 0x10).GetWideMessage();

            // For source 3, destination 5 and SAP 4 the first three bytes are fixed, and the
            // payload follows them unchanged from the fourth byte.
            Assert.Equal(new byte[] { 0xED, 0x35, 0x43, 0x02, 0x25, 0x10 }, frame.Take(6));
            var decoded = new SimplePeltarenPacket();
            Assert.True(decoded.SetWideMessage(frame));
            Assert.Equal(new byte[] { 3, 5, 4, 0x02, 0x25, 0x10 }, decoded.ToArray());
            // Encoding the decoded fields again gives the identical frame, trailing CRC included.
            Assert.Equal(frame, Packet(decoded.Source, decoded.Destination, decoded.SAP, decoded.Payload.ToArray()).GetWideMessage());

            byte[] corrupted = (byte[])frame.Clone();
            // Flips the low bit of byte 4, the second payload byte, and leaves the trailing CRC as
            // it was sent.
            corrupted[4] ^= 0x01;
            var received = new SimplePeltarenPacket();
            received.SetWideMessage(corrupted);
            // Re-encoding what was read computes a new CRC over the altered byte, so its last two
            // bytes differ from the two that the corrupted frame carries.
            byte[] expected = Packet(received.Source, received.Destination, received.SAP, received.Payload.ToArray()).GetWideMessage();
            Assert.NotEqual(corrupted.Skip(corrupted.Length - 2), expected.Skip(expected.Length - 2));
        }

        [Fact]
        public void RevealPacketIsParsedBackFromItsWideFrameAndItsSimplePacket()
        {
            var sent = new RevealPacket(0x11, 0x85, 1, 2, true, new byte[] { 9, 8, 7 });
            byte[] frame = sent.ToSimplePeltarenPacket().GetWideMessage();

            var fromFrame = new RevealPacket();
            Assert.True(fromFrame.ParseWidePacket(frame));
            var fromSimple = new RevealPacket();
            var simple = new SimplePeltarenPacket();
            simple.SetWideMessage(frame);
            // The same frame is read in two ways: straight from the wide bytes, and through a
            // SimplePeltarenPacket decoded first.
            Assert.True(fromSimple.ParseSimplePeltarenMessage(simple));

            foreach (RevealPacket parsed in new[] { fromFrame, fromSimple })
            {
                Assert.Equal(sent.ToString(), parsed.ToString());
                Assert.Equal(0xA5, parsed.FullOpcode);
            }
            Assert.False(new RevealPacket().ParseSimplePeltarenMessage(Packet(1, 2, 14, 0x11, 0x05)));
        }

        [Fact]
        public void IapFeedbackIsParsedBackAndACommandIsRefused()
        {
            var reply = new IAPPacket { Count = 7, Cmd_Id = IAPPacket.CMD_ID.NODE_WRITE, Fbd_Status = true };
            reply.Payload.AddRange(new byte[] { 0, 3, 0, 0, 0x10, 0x08 });
            // A feedback reply is framed from source 1 to destination 0 on the IAP SAP.
            SimplePeltarenPacket frame = Packet(1, 0, IAPPacket.SAP, reply.ToMessagePayload());

            var parsed = new IAPPacket();
            Assert.True(parsed.ParseSimplePeltarenMessage(frame));
            Assert.Equal((7, IAPPacket.CMD_ID.NODE_WRITE, true), (parsed.Count, parsed.Cmd_Id, parsed.Fbd_Status));
            Assert.Equal(reply.Payload, parsed.Payload);

            var command = new IAPPacket { Count = 8, Cmd_Id = IAPPacket.CMD_ID.NODE_ERASE };
            // A command's payload is its count byte followed by one byte for the command id, and a
            // command without Fbd_Status is refused when parsed back.
            Assert.Equal(new byte[] { 8, 0x04 }, command.ToMessagePayload());
            Assert.False(new IAPPacket().ParseSimplePeltarenMessage(Packet(1, 0, IAPPacket.SAP, command.ToMessagePayload())));
        }
    }
}
