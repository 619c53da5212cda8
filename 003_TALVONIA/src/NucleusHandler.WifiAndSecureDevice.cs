/*
 * Wraps device commands in async methods that each build a RevealPacket, a result object in a
 * one-item list and a WaitableRevealMessageQueue, then await revealHandler.SetData or RequestData
 * and return that same result object. Each call's message ID is built from the shared idCount
 * counter, which is read before it is incremented, so calls get distinct IDs. Unlocking a secure
 * device first asks for the maximum package size, then splits the token into offset-prefixed
 * chunks with a CRC16 trailer and sends them in order, stopping at the first chunk whose result is
 * not READY. Firmware download is passed to the agent, and a shared cancelFirmwareDownload object
 * lets StopFirmwareDownload cancel it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALVONIA.Reveal;
using TALVONIA.OpcodesResultData;
using ProgramAgentLib;
using ZalreLin;
using ZalreLin.Packets;
using ZalreLin.Utilities;
using TALVONIA.API0141WaitableMessages;
using TALVONIA.API0221WaitableMessages;

namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
	{
        #region 141 APIs

        /// <summary>
        /// Sends API 0x8D opcode 0x0A with an empty payload and waits for a matching
        /// acknowledgement. The other ack-returning methods in this region follow the same steps
        /// and differ only in the ID prefix, opcode and payload.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetFactoryDefault(byte target, int timeout = 2000)
        {
            // The ID uses the current idCount; the increment comes after the packet is built, so
            // the next call cannot reuse this ID.
            var id = "SetFactoryDefault" + idCount;
            var requestResults = new List<IRevealData>();
            // The MessageId here must equal the string passed to RevealAck below, because the
            // waitable message accepts a reply only when its MessageId matches exactly.
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // The matcher built by API001WaitableMessages.RevealAck accepts a reply with API 0x8D
            // and opcode 0x0A, or an error reply whose API and opcode are 0; the ack's ReasonCode
            // is then taken from the first byte of the first packet's payload.
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0xA);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            // API and opcode must match the values given to the waitable message, or the reply
            // would never satisfy the matcher.
            var packet = new RevealPacket(0x8D, 0x0A, 0x00, target, new byte[0]);
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            // The object added to requestResults is the one returned, so the caller sees whatever
            // the awaited call recorded in it.
            return resultData as RevealAck;
        }

        /// <summary>
        /// Shares opcode 0x14 and the same ack matcher with DisableAutoFactory, EraseConfiguration,
        /// ProvisionToPeltarenTest and the two WiFi factory mode methods; only the payload bytes
        /// tell the device which action is meant.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> ResetAutoFactoryCounter(byte target, int timeout = 2000)
        {
            var id = "ResetAutoFactoryCounter" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x14);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x14, 0x00, target, new byte[] { 0x14 });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Same request as ResetAutoFactoryCounter except for the single payload byte, 0x13 instead
        /// of 0x14.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> DisableAutoFactory(byte target, int timeout = 2000)
        {
            var id = "DisableAutoFactory" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x14);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x14, 0x00, target, new byte[] { 0x13 });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Uses opcode 0x15 with a two-byte payload: a fixed selector byte followed by the caller's
        /// regulatoryCode.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetRegulatoryCode(byte target, byte regulatoryCode, int timeout = 2000)
        {
            var id = "DisableAutoFactory" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x15);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            // For example, regulatoryCode 0x03 gives the payload { 0x14, 0x03 }.
            var packet = new RevealPacket(0x8D, 0x15, 0x00, target, new byte[] { 0x14, regulatoryCode });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Opcode 0x15 with selector byte 0x12 followed by the power setting; the enum is cast to
        /// byte, so only its low byte is sent.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetAntennaPower(byte target, AntennaPowerConfig powerConfig, int timeout = 2000)
        {
            var id = "SetAntennaPower" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x15);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x15, 0x00, target, new byte[] { 0x12, (byte)powerConfig });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Same opcode as SetAntennaPower with selector byte 0x10, and the AntennaConfig value cast
        /// to a single byte.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetAntennaConfig(byte target, AntennaConfig antennaConfig, int timeout = 2000)
        {
            var id = "SetAntennaPower" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x15);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x15, 0x00, target, new byte[] { 0x10, (byte)antennaConfig });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Opcode 0x14 with the fixed two-byte payload { 0xFF, 0x09 }.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> EraseConfiguration(byte target, int timeout = 2000)
        {
            var id = "EraseConfiguration" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x14);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x14, 0x00, target, new byte[] { 0xFF, 0x09 });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Opcode 0x14 with the single payload byte 0xFD.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> ProvisionToPeltarenTest(byte target, int timeout = 2000)
        {
            var id = "ProvisionToPeltarenTest" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x14);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x14, 0x00, target, new byte[] { 0xFD });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Disable and enable differ only in the payload byte, 0x0D here and 0x0E in
        /// EnableModeWifiFactory.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> DisableModeWifiFactory(byte target, int timeout = 2000)
        {
            var id = "DisableModeWifiFactory" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x14);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x14, 0x00, target, new byte[] { 0x0D });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        public async Task<OpcodesResultData.RevealAck> EnableModeWifiFactory(byte target, int timeout = 2000)
        {
            var id = "EnableModeWifiFactory" + idCount;
            var requestResults = new List<IRevealData>();
            IRevealData resultData = new RevealAck() { MessageId = "ACK" + id };
            requestResults.Add(resultData);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api001WaitableMessages.RevealAck("ACK" + id, 0x8D, 0x14);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x14, 0x00, target, new byte[] { 0x0E });
            this.idCount++;
            await revealHandler.SetData(requestResults, packet, waitableMessageQueue, timeout);
            return resultData as RevealAck;
        }

        /// <summary>
        /// Get the status of the link with the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetLinkStatus> GetLinkStatus(byte target, int timeout = 2000)
        {
            // Query methods use the bare ID as MessageId, without the "ACK" prefix, and take their
            // matcher from api141WaitableMessages instead of the shared ack matcher.
            var id = "GetLinkStatus" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetLinkStatus()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // The waitable message receives both the ID and the target, so the reply it accepts is
            // tied to this call and device.
            var waitableMessage = api141WaitableMessages.GetLinkStatus(id, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x05, 0x00, target, new byte[0]);
            this.idCount++;
            // Queries await RequestData where the ack methods await SetData; the returned object
            // is the one placed in requestResults.
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get the UniqueID of the device
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetUniqueID> GetUniqueID(byte target, int timeout = 2000)
        {
            var id = "GetUniqueID" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetUniqueID()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api141WaitableMessages.GetUniqueID(id, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x0F, 0x00, target, new byte[0]);
            this.idCount++;
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get antenna power in dBm from target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="antennaId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetAntennaRSSI> GetAntennaRSSI(byte target, byte antennaId, int timeout = 20000)
        {
            var id = "GetAntennaRSSI" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetAntennaRSSI()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // antennaId goes both to the matcher and, as the only payload byte, into the packet,
            // so the reply is tied to the antenna asked about.
            var waitableMessage = api141WaitableMessages.GetAntennaRSSI(id, antennaId, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x0B, 0x00, target, new byte[] { antennaId });
            this.idCount++;
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get the regulatory of the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetRegulatoryCode> GetRegulatoryCode(byte target, int timeout = 2000)
        {
            var id = "GetRegulatoryCode" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetRegulatoryCode()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api141WaitableMessages.GetRegulatoryCode(id, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            // This packet is identical to those of GetCurrentTxPower and
            // GetAntennaPowerConfiguration (opcode 0x15, empty payload), so what each method
            // returns depends on the waitable message it registers.
            var packet = new RevealPacket(0x8D, 0x15, 0x00, target, new byte[0]);
            this.idCount++;
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get the current transmission power from the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetCurrentTxPower> GetCurrentTxPower(byte target, int timeout = 2000)
        {
            var id = "GetCurrentTxPower" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetCurrentTxPower()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api141WaitableMessages.GetCurrentTxPower(id, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x15, 0x00, target, new byte[0]);
            this.idCount++;
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get the antenna configuration package from the target device
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetAntennaPowerConfiguration> GetAntennaPowerConfiguration(byte target, int timeout = 2000)
        {
            var id = "GetAntennaPowerConfiguration" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetAntennaPowerConfiguration()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api141WaitableMessages.GetAntennaPowerConfiguration(id, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            var packet = new RevealPacket(0x8D, 0x15, 0x00, target, new byte[0]);
            this.idCount++;
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get the MAC address from the target device
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<GetMacAddress> GetMACAddress(byte target, int timeout = 2000)
        {
            var id = "GetMACAddress" + idCount;
            var requestResults = new List<IRevealData>();
            var result = new GetMacAddress()
            {
                MessageId = id
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var waitableMessage = api141WaitableMessages.GetMACAddress(id, target);
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            // Opcode 0x0D with an empty payload; the reply is read by the matcher from
            // GetMACAddress.
            var packet = new RevealPacket(0x8D, 0x0D, 0x00, target, new byte[0]);
            this.idCount++;
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }
        #endregion

        #region 221 APIs

        /// <summary>
        /// Unlock the device only until the next power cycle
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<OpcodesResultData.RevealAck> UnlockSecureDevice(byte target, byte[] token, int timeout = 2000)
        {
            // The single result has the fixed MessageId "__ACK__" and is reused for every chunk,
            // so after the loop it holds the outcome of the last chunk sent.
            var results = new List<IRevealData>();
            results.Add(new RevealAck() { MessageId = "__ACK__" });
            // No waitable messages are added to this queue; the same empty queue is passed for
            // each chunk.
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // The device's maximum package size decides how the token is split, so this request
            // must finish before any chunk is built.
            var getPackageSizeResult = await GetMaxPackageSize(target, timeout);
            if (getPackageSizeResult.RequestResult != RequestDataResult.READY)
            {
                // On failure no chunk is sent; the failed RequestResult is copied into the ack and
                // also cast to a byte as its ReasonCode, with API 0x01 and opcode 0x11 filled in.
                return new RevealAck()
                {
                    RequestResult = getPackageSizeResult.RequestResult,
                    ReasonCode = (byte)(getPackageSizeResult.RequestResult),
                    API = 0x01,
                    Opcode = 0x11
                };
            }

            var messageLength = getPackageSizeResult.MaxReceiveMessageSize;
            // Limits each packet to 122 bytes, matching the limit noted in GenerateRevealPackets;
            // a reported size of 200 becomes 122, while 64 stays 64.
            if (messageLength > 122)
            {
                messageLength = 122;
            }

            var revealPackets = new List<RevealPacket>();

            // The CRC16 covers the whole token rather than each chunk, and is sent once after the
            // last data byte.
            var crc = token.CalculateCRC16();
            revealPackets = GenerateRevealPackets(target, token, messageLength, crc, 0xC9, 0x01);

            foreach (var packet in revealPackets)
            {
                await revealHandler.RequestData(results, packet, waitableMessageQueue, timeout);
                // Stops at the first chunk whose result is not READY, so later chunks are never
                // sent and the failing result is returned.
                if (results[0].RequestResult != RequestDataResult.READY)
                {
                    break;
                }

            }
            return results[0] as RevealAck;
        }

        /// <summary>
        /// Splits data into packets whose payload is a 2-byte offset followed by up to
        /// maxPacketSize - 2 data bytes, and appends the 2-byte CRC after the last data. Example
        /// with 250 bytes and size 122: the chunks at offsets 0 and 120 each carry 120 bytes, and
        /// the one at 240 carries 10 bytes plus the CRC (14 bytes in all). With 240 bytes the
        /// second chunk is full, so the CRC goes in a third packet. Empty data yields an empty
        /// list.
        /// </summary>
        private List<RevealPacket> GenerateRevealPackets(byte target, byte[] data, byte maxPacketSize, ushort tokenCRC, byte api, byte opcode)
        {
            var requestPackets = new List<RevealPacket>();
            ushort offset = 0;
            while (offset < data.Length)
            {
                var packet = new List<byte>();
                // Each payload starts with the offset of its first data byte, taken as two bytes
                // from the ushort and passed through FixEndianess.
                packet.AddRange(FixEndianess(BitConverter.GetBytes(offset), false));
                // Taking maxPacketSize - 2 leaves room for the offset prefix; the offset only
                // advances when maxPacketSize is greater than 2.
                packet.AddRange(data.Skip(offset).Take(maxPacketSize - 2)); //122 max bytes can be transported per payload
                // The advance is the count of data bytes actually taken, which is smaller than
                // maxPacketSize - 2 only for the last chunk.
                offset += (ushort)(packet.Count - 2);

                // The packet is added to the list with an empty payload; its payload and
                // MoreMessagePending flag are set in the branches below.
                var actualPacket = new RevealPacket(api, opcode, 0x00, target, new byte[0]);
                requestPackets.Add(actualPacket);

                if (offset >= data.Length)
                {
                    // The CRC goes in this packet only if at least two bytes of the size limit are
                    // still free.
                    if (maxPacketSize - packet.Count >= 2)
                    {
                        packet.AddRange(FixEndianess(BitConverter.GetBytes(tokenCRC), false)); //add the token CRC at the end of the packet
                        actualPacket.MoreMessagePending = false;
                    }
                    else
                    {
                        // The CRC-only packet is added after the data packet, so it is sent last.
                        var packetCRC = new RevealPacket(api, opcode, 0x00, target, new byte[0]);
                        requestPackets.Add(packetCRC);
                        var packetCRCPayload = new List<byte>();
                        packetCRC.MoreMessagePending = false;
                        // Here offset equals data.Length, so the CRC packet's prefix marks the
                        // position just past the data.
                        packetCRCPayload.AddRange(FixEndianess(BitConverter.GetBytes(offset), false));
                        packetCRCPayload.AddRange(FixEndianess(BitConverter.GetBytes(tokenCRC), false)); //add the token CRC at the end of the packet

                        packetCRC.PayLoad = packetCRCPayload.ToArray();
                        // The data packet is no longer the last one, so it keeps
                        // MoreMessagePending set to true and the CRC packet alone carries false.
                        actualPacket.MoreMessagePending = true;
                    }
                    actualPacket.PayLoad = packet.ToArray();
                }
                else
                {
                    actualPacket.MoreMessagePending = true;
                    actualPacket.PayLoad = packet.ToArray();
                }

            }
            return requestPackets;
        }

        /// <summary>
        /// Lock the device after unlocking, or resume the time lock before its expiry time
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<OpcodesResultData.RevealAck> LockSecureDevice(byte target, int timeout = 2000)
        {
            // Uses the fixed MessageId "__ACK__", does not touch idCount, and registers no
            // waitable message.
            var results = new List<IRevealData>();
            results.Add(new RevealAck() { MessageId = "__ACK__" });
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            var packet = new RevealPacket(0xC9, 0x02, 0x00, target, new byte[0]);
            await revealHandler.RequestData(results, packet, waitableMessageQueue, timeout);
            return results[0] as RevealAck;
        }

        /// <summary>
        /// Get device public key for the secure unlock
        /// </summary>
        /// <param name="target"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<SecureDevicePublicKey> GetSecureDevicePublicKey(byte target, int timeout = 2000)
        {
            // The result and the first waitable message share the ID "SecureDevicePublicKey_" plus
            // idCount, while the second waitable uses a different prefix with the same number.
            var requestResults = new List<IRevealData>();
            var result = new SecureDevicePublicKey()
            {
                MessageId = string.Format("SecureDevicePublicKey_{0}", idCount)
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            waitableMessageQueue.AddToMessageQueue(api201WaitableMessages.GetPublishDeviceKeyWaitableMessage(string.Format("SecureDevicePublicKey_{0}", idCount)), false);
            waitableMessageQueue.AddToMessageQueue(api201WaitableMessages.GetLastPublishDeviceKeyWaitableMessage(string.Format("SecureLastDevicePublicKey_{0}", idCount)), false);
            // Incremented only after both IDs are formatted, so both waitable messages use the
            // same counter value.
            idCount++;
            var packet = new RevealPacket(0xC9, 0x03, 0x00, target, new byte[0]);
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Get secure device attribute of the target
        /// </summary>
        /// <param name="target"></param>
        /// <param name="attribute"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<SecureDeviceAttribute> GetSecureDeviceAttribute(byte target, SecureDeviceAttributeTypes attribute, int timeout = 2000)
        {
            // The attribute enum is cast to a byte and sent as the only payload byte of opcode
            // 0xC9/0x04.
            var requestResults = new List<IRevealData>();
            var result = new SecureDeviceAttribute()
            {
                MessageId = string.Format("SecureDeviceAtt_{0}", idCount)
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            waitableMessageQueue.AddToMessageQueue(api201WaitableMessages.GetPublishDeviceAttributeWaitableMessage(string.Format("SecureDeviceAtt_{0}", idCount)), false);
            idCount++;
            var packet = new RevealPacket(0xC9, 0x04, 0x00, target, new byte[] { (byte)attribute });
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        /// <summary>
        /// Follows the same steps as GetSecureDeviceAttribute with opcode 0x05 and an empty
        /// payload.
        /// </summary>
        public async Task<SecureDeviceStatus> GetSecureDeviceStatus(byte target, int timeout = 2000)
        {
            var requestResults = new List<IRevealData>();
            var result = new SecureDeviceStatus()
            {
                MessageId = string.Format("SecureDeviceLockStatus_{0}", idCount)
            };
            requestResults.Add(result);
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // idCount is incremented on this same line, after the ID string is built.
            waitableMessageQueue.AddToMessageQueue(api201WaitableMessages.GetPublishDeviceStatusWaitableMessage(string.Format("SecureDeviceLockStatus_{0}", idCount)), false); idCount++;
            var packet = new RevealPacket(0xC9, 0x05, 0x00, target, new byte[0]);
            await revealHandler.RequestData(requestResults, packet, waitableMessageQueue, timeout);
            return result;
        }

        #endregion

        #region Firmware Code

        /// <summary>
        /// The flash call receives the shared cancellation object, and partialImage is inverted
        /// before it is passed, so a full image sends true.
        /// </summary>
        public async Task FirmwareDownload(IPAEngineProgress progress, Stream stream, byte target, UInt16 timerReset = 1, bool partialImage = false)
        {
            await this.agent.FlashFirmware(this.cancelFirmwareDownload, progress, stream, target, timerReset, !partialImage);

            // Sent only after FlashFirmware completes; if the awaited flash throws, this command
            // is skipped.
            this.deviceLocal.SendCommand(0x50, new byte[] { 0x02, 0x0E, 0x00 });
        }

        public async Task StopFirmwareDownload(byte target)
        {
            // Cancel runs on a thread-pool task; the null-conditional call does nothing when
            // cancelFirmwareDownload is null.
            await Task.Run(() =>
                 {
                     this.cancelFirmwareDownload?.Cancel();
                 });
        }
        #endregion


    }
}
