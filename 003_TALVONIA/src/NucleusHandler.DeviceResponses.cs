/*
 * Answers requests from a device through revealHandler and sends unsolicited settings packets.
 * Several waiting methods first store their answer data in an instance field and queue a
 * WaitableRevealMessage under a string id. They then hand PublishRevealPacket a responder that
 * checks that id, builds the reply from the field and returns null for other ids. Because these
 * fields are shared, starting a second exchange of one kind replaces the data the first would
 * answer with. Publish methods build one packet and send it with SendMessage. Dispose cancels
 * pending work and waits for rxTask.
 */
using TALVONIA.NKMParser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TALVONIA.API05WaitableMessages;
using TALVONIA.API07WaitableMessages;
using TALVONIA.Reveal;
using ZalreLin;
using ZalreLin.Packets;
using TALVONIA;
using TALVONIA.OpcodesResultData;

namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {

        /// <summary>
        /// Deserializes the whole stream into a Configurations object with XmlSerializer. Malformed
        /// or mismatched XML surfaces as InvalidOperationException, and the stream stays open for
        /// the caller to dispose.
        /// </summary>
        public Configurations LabelFileParser(Stream XMLstream)
        {
            return (Configurations)new XmlSerializer(typeof(Configurations))
                .Deserialize(XMLstream);
        }
        #region API-TO-DEVICE_Messages

        #region API:11 OpCode: 5 == REG
        /// <summary>
        /// Gets the L3 regulation response.
        /// </summary>
        /// <returns>The L3 regulation response.</returns>
        /// <param name="regulations">L3 regulations.</param>
        /// <param name="target">Target Node</param>
        public async Task<List<RevealData>> RespondToRegulations(byte target, Func<byte[], byte[]> regulations)
        {
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableRevealMessage = new WaitableRevealMessage("_REG_")
            {
                API = (byte)API.SETTINGS_REGULATIONS,
                OpCode = (byte)SettingsRegulationsOpcodes.L3_REG
            };
            waitableMessageQueue.AddToMessageQueue(waitableRevealMessage);
            // Stored in a field rather than passed along, because RespondToMessage reads it when
            // the device's request arrives. A later call replaces it for any exchange still
            // pending.
            regulationsRequest = regulations;
            // Waits a fixed 5000 ms, and RespondToMessage builds the reply.
            return await revealHandler.PublishRevealPacket(waitableMessageQueue, RespondToMessage, 5000);
        }

        /// <summary>
        /// Responder for RespondToRegulations. For the "_REG_" id it feeds the received payload
        /// through the stored regulations delegate and answers the sender with L3_REG_ACK carrying
        /// the delegate's result. Any other id returns null.
        /// </summary>
        public List<RevealPacket> RespondToMessage(string id, RevealPacket receivedMessage)
        {
            if (id == "_REG_")
            {
                var payload = regulationsRequest(receivedMessage.PayLoad.ToArray());
                var packet = new RevealPacket((byte)API.SETTINGS_REGULATIONS,
                (byte)SettingsRegulationsOpcodes.L3_REG_ACK, ErrorCodes.NO_ERROR, receivedMessage.Source, true, payload);
                return new RevealPacket[]
                {
                    packet
                }.ToList();
            }
            return null;
        }

        public async Task<RevealAck> PublishRegulations(byte target, byte productType, byte[] regulationArray, int timeout = 2000)
        {
            // The payload is the product type byte followed by the regulation bytes, e.g.
            // productType 2 and {10,20} give {2,10,20}. It is sent to target as L3_REG_ACK without
            // waiting for a request.
            var payload = new List<byte>
            {
                productType
            };
            payload.AddRange(regulationArray);

            var message = new RevealPacket((byte)API.SETTINGS_REGULATIONS,
                (byte)SettingsRegulationsOpcodes.L3_REG_ACK, ErrorCodes.NO_ERROR, target, true, payload.ToArray());

            return await revealHandler.SendMessage(message, timeout);
        }
        #endregion API:11 OpCode: 5 == REG

        #region `API:11 OpCode: 3 == STATUS`
        /// <summary>
        /// Gets the l3 status response.
        /// </summary>
        /// <returns>The l3 status response.</returns>
        /// <param name="target">Target Node</param>
        /// <param name="statusVariables">production variables array.</param>
        public async Task<List<RevealData>> SetStatus(byte target, byte productType, byte[] statusVariables)
        {
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableRevealMessage = new WaitableRevealMessage("_STATUS_")
            {
                API = (byte)API.SETTINGS_REGULATIONS,
                OpCode = (byte)SettingsRegulationsOpcodes.L3_STATUS
            };
            waitableMessageQueue.AddToMessageQueue(waitableRevealMessage);
            // Replies come from RespondToRequestStatus, with the same fixed 5000 ms wait as
            // RespondToRegulations.
            return await revealHandler.PublishRevealPacket(waitableMessageQueue, RespondToRequestStatus, 5000);
        }

        public List<RevealPacket> RespondToRequestStatus(string id, RevealPacket receivedMessage)
        {
            if (id == "_STATUS_")
            {
                // The reply payload is two bytes: a zero checksum byte followed by the single zero
                // element of statusVariables, i.e. {0,0}.
                var statusChecksum = (byte)0;
                var statusVariables = new byte[1];
                var payload = new List<byte>
                {
                    statusChecksum,
                };
                payload.AddRange(statusVariables);
                var packet = new RevealPacket((byte)API.SETTINGS_REGULATIONS,
                    (byte)SettingsRegulationsOpcodes.L3_STATUS, ErrorCodes.NO_ERROR, receivedMessage.Source, true, payload.ToArray());
                return new RevealPacket[]
                {
                    packet
                }.ToList();
            }
            return null;
        }

        public async Task<RevealAck> PublishStatus(byte target, byte productType, byte[] statusVariables, int timeout = 2000)
        {
            // The payload is productType followed by the status bytes, sent unsolicited to target
            // under L3_STATUS.
            var payload = new List<byte>
            {
                productType
            };
            payload.AddRange(statusVariables);
            var message = new RevealPacket((byte)API.SETTINGS_REGULATIONS,
                (byte)SettingsRegulationsOpcodes.L3_STATUS, ErrorCodes.NO_ERROR, target, true, payload.ToArray());

            return await revealHandler.SendMessage(message, timeout);
        }
        #endregion `API:11 OpCode: 3 == STATUS`
        #region API:7 OpCode: 19|20
        public async Task<RevealData[]> WaitRequestSettingsFileSectionID(byte sectionId, ushort crc, ushort size, RequestDataResult requestDataResult = RequestDataResult.READY, int timeout = 2000)
        {
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // The section id is built into the waitable id, e.g. section 3 gives
            // "_SF_SECTION_ID_3", and is also set as the expected payload.
            WaitableRevealMessage waitableRevealMessage = new WaitableRevealMessage($"_SF_SECTION_ID_{sectionId}")
            {
                API = (byte)API.REVEAL_UPGRADE_FIRMWARE,
                OpCode = (byte)ProgramCodesOpcodes.SF_SECTION_ID,
                PayLoad = new List<byte>
                {
                    sectionId
                }
            };
            waitableMessageQueue.AddToMessageQueue(waitableRevealMessage);
            // CRC and size go into fields before publishing because the responder reads them when
            // the request arrives.
            sfSectionCrc = crc;
            sfSectionSize = size;
            var waitableMsgs = await revealHandler.PublishRevealPacket(waitableMessageQueue, RespondToRequestSettingsFileSectionID, timeout);
            return waitableMsgs.ToArray();
        }

        List<RevealPacket> RespondToRequestSettingsFileSectionID(string id, RevealPacket receivedMessage)
        {
            // Matches on the first payload byte of the incoming request, so only a request for the
            // section that was waited on is answered. An empty payload throws here.
            if (id == $"_SF_SECTION_ID_{receivedMessage.PayLoad[0]}")
            {
                return new RevealPacket[]
                {
                    GetRespondToRequestSettingsFileSectionID(receivedMessage,sfSectionCrc,sfSectionSize)
                }.ToList();
            }
            return null;
        }

        RevealPacket GetRespondToRequestSettingsFileSectionID(RevealPacket receivedMessage, ushort sfSectionCrc, ushort sfSectionSize)
        {
            // Reply payload order is the echoed section id, then the CRC, then the size, each
            // number passed through FromBitConverterToRevealBytes after BitConverter produces its
            // host-order bytes.
            var cycle = new List<byte>
            {
                receivedMessage.PayLoad[0]
            };
            cycle.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(sfSectionCrc)));
            cycle.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(sfSectionSize)));
            return new RevealPacket((byte)API.REVEAL_UPGRADE_FIRMWARE,
                (byte)ProgramCodesOpcodes.SF_SECTION_ID, ErrorCodes.NO_ERROR, receivedMessage.Source, true, cycle.ToArray());
        }
        #endregion

        #region API:7 OpCode: 1|2
        public async Task<List<RevealData>> WaitRequestSettingsFileSectionData(byte[] secData, RequestDataResult requestDataResult = RequestDataResult.READY, int timeout = 2000)
        {
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            waitableMessageQueue.AddToMessageQueue(api007WaitableMessages.GetRequestSettingFileDataById("_SF_SECTION_Data_"));
            // Kept in a field for GetRequestSettingsFilePacket, which slices a chunk out of it for
            // each request.
            sfSectionData = secData;
            var waitableMsgs = await revealHandler.WaitMessage(waitableMessageQueue, timeout);
            return waitableMsgs.ToList();
        }

        /// <summary>
        /// Sends the data packet built by GetRequestSettingsFilePacket. That builder has already
        /// sent the SF_DATA_ACK, so the acknowledgement goes out before the data.
        /// </summary>
        async Task<RevealAck> RespondToRequestSettingsFileSectionData(RevealPacket receivedMessage)
        {
            var pkt = await GetRequestSettingsFilePacket(receivedMessage);
            return await revealHandler.SendMessage(pkt);
        }

        async Task<RevealPacket> GetRequestSettingsFilePacket(RevealPacket receivedMessage)
        {
            // Request payload layout: byte 0 is echoed as is, bytes 1 and 2 give an offset into
            // sfSectionData, and byte 3 gives a length. A payload shorter than four bytes throws.
            var payloadToSend = new List<byte>
            {
                receivedMessage.PayLoad[0],
                receivedMessage.PayLoad[1],
                receivedMessage.PayLoad[2]
            };
            // On a little-endian host, BitConverter reads {p2,p1} as offset p1*256+p2, e.g. p1=1,
            // p2=32 gives 288. Take(p3) stops early at the end of the data, so a range past it
            // yields a short or empty chunk.
            payloadToSend.AddRange(sfSectionData.Skip(BitConverter.ToUInt16(new byte[] { receivedMessage.PayLoad[2], receivedMessage.PayLoad[1] }, 0)).Take(receivedMessage.PayLoad[3]).ToArray());
            // The ack carries NO_ERROR plus the request's API and opcode, and it is sent before
            // the data packet is returned.
            var pkt = new RevealPacket((byte)API.DEVICE_TO_DEVICE_COMMUNICATION, (byte)ProgramCodesOpcodes.SF_DATA_ACK, ErrorCodes.NO_ERROR, receivedMessage.Source, true, new byte[] { (byte)ErrorCodes.NO_ERROR, receivedMessage.API, receivedMessage.OpCode });
            await revealHandler.SendMessage(pkt);
            pkt = new RevealPacket((byte)API.REVEAL_UPGRADE_FIRMWARE, (byte)ProgramCodesOpcodes.SF_SECTION_DATA, ErrorCodes.NO_ERROR, receivedMessage.Source, true, payloadToSend.ToArray());
            return pkt;
        }
        #endregion
        #region API:1 OpCode:17
        public async Task<RevealData[]> WaitRequestMaxPackageSize(byte target, byte maxSendSize, byte maxReceiveSize, RequestDataResult requestDataResult = RequestDataResult.READY, int timeout = 2000)
        {
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage waitableRevealMessage = new WaitableRevealMessage("_MAX_PACK_SIZE_")
            {
                API = (byte)API.DEVICE_TO_DEVICE_COMMUNICATION,
                OpCode = (byte)SettingsDeviceToDeviceOpcodes.SET_MAX_PACKAGE_SIZE,
                PayLoad = new List<byte>()
            };
            // Stored for RespondToWaitRequestMaxPackageSize, which copies these two bytes into its
            // reply, so it has to be set before publishing.
            maxPacketSizeBytes = new byte[2]
            {
                maxSendSize,
                maxReceiveSize
            };
            waitableMessageQueue.AddToMessageQueue(waitableRevealMessage);
            var waitableMsgs = await revealHandler.PublishRevealPacket(waitableMessageQueue, RespondToWaitRequestMaxPackageSize, timeout);
            return waitableMsgs.ToArray();
        }

        List<RevealPacket> RespondToWaitRequestMaxPackageSize(string id, RevealPacket receivedMessage)
        {
            if (id == "_MAX_PACK_SIZE_")
            {
                var payload = new List<byte>();
                // The reply payload is exactly {maxSendSize, maxReceiveSize} from the most recent
                // WaitRequestMaxPackageSize call.
                payload.AddRange(maxPacketSizeBytes);
                var packet = new RevealPacket((byte)API.DEVICE_TO_DEVICE_COMMUNICATION,
                                              (byte)SettingsDeviceToDeviceOpcodes.SET_MAX_PACKAGE_SIZE, ErrorCodes.NO_ERROR, receivedMessage.Source, true, payload.ToArray());
                return new RevealPacket[]
                {
                    packet
                }.ToList();
            }
            return null;
        }

        /// <summary>
        /// Builds the same reply as the responder, but from explicit arguments instead of the
        /// stored field.
        /// </summary>
        RevealPacket GetRequestMaxPackageSize(RevealPacket receivedMessage, byte maxSendSize, byte maxReceiveSize)
        {
            var payload = new List<byte>
            {
                maxSendSize,
                maxReceiveSize
            };
            var packet = new RevealPacket((byte)API.DEVICE_TO_DEVICE_COMMUNICATION, (byte)SettingsDeviceToDeviceOpcodes.SET_MAX_PACKAGE_SIZE, ErrorCodes.NO_ERROR, receivedMessage.Source, true, payload.ToArray());
            return packet;
        }
        #endregion
        #region API:7 REQUEST_SETTINGS_FILE_SECTION_ID
        public async Task<RevealAck> PublishSettingFileInfoByID(byte sectionId, ushort crc, ushort size)
        {
            var cycle = new List<byte>
            {
                sectionId
            };
            cycle.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(crc)));
            cycle.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(size)));
            // The payload is the section id, then the CRC, then the size. The values 1 and 15 are
            // passed positionally where other calls pass an error code and a target.
            var packet = new RevealPacket((byte)API.REVEAL_UPGRADE_FIRMWARE, (byte)ProgramCodesOpcodes.SF_SECTION_ID, 1, 15, true, cycle.ToArray());
            var result = await revealHandler.SendMessage(packet);
            // RequestResult is overwritten with READY, so the caller sees READY whatever
            // SendMessage reported.
            result.RequestResult = RequestDataResult.READY;
            return result;
        }
        #endregion
        #region API:7 REQUEST_SETTINGS_FILE_INFO
        public async Task<RevealAck> PublishSettingFileInfo(ushort acuCrc, uint acuSize, ushort hmiCrc, uint hmiSize, uint sfSize, uint sfAddress)
        {
            var payload = new List<byte>();
            // Field order is ACU CRC, ACU address, ACU size, HMI CRC, HMI address, HMI size,
            // settings-file size and settings-file address. The ACU and the settings file both use
            // sfAddress.
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(acuCrc)));
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(sfAddress)));
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(acuSize)));
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(hmiCrc)));
            // The HMI address is placed right after the ACU image, e.g. sfAddress 0x1000 and
            // acuSize 0x200 give 0x1200. In the default unchecked context the uint sum wraps
            // silently on overflow.
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(sfAddress + acuSize)));
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(hmiSize)));
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(sfSize)));
            payload.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(sfAddress)));
            var packet = new RevealPacket((byte)API.REVEAL_UPGRADE_FIRMWARE, (byte)ProgramCodesOpcodes.SF_INFO, 1, 15, true, payload.ToArray());
            var result = await revealHandler.SendMessage(packet);
            result.RequestResult = RequestDataResult.READY;
            return result;
        }
        #endregion

        #region UPDATER
        #region API:1 OpCode: 17 Request Segment Info
        public async Task<List<RevealData>> WaitRequestSegmentInfo(byte segmentId, RequestDataResult requestDataResult = RequestDataResult.READY, int timeout = 2000)
        {

            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // The segment id is built into the waitable id, e.g. segment 4 gives
            // "_SEGMENT_INFO_4". Only WaitMessage is called, so no reply is produced here.
            waitableMessageQueue.AddToMessageQueue(api007WaitableMessages.GetRequestSegmentInfo($"_SEGMENT_INFO_{segmentId}",segmentId));
            return (await revealHandler.WaitMessage(waitableMessageQueue, timeout)).ToList();
        }

        RevealPacket GetRequestSegmentInfo(RevealPacket receivedMessage)
        {
            // A fixed six-byte reply that does not depend on the request's content. It is
            // addressed back to the request's source under the SET_MAX_PACKAGE_SIZE opcode.
            var payload = new List<byte>
            {
                0,0,100,
                1,
                86,
                255
            };
            var packet = new RevealPacket((byte)API.DEVICE_TO_DEVICE_COMMUNICATION, (byte)SettingsDeviceToDeviceOpcodes.SET_MAX_PACKAGE_SIZE, ErrorCodes.NO_ERROR, receivedMessage.Source, true, payload.ToArray());
            return packet;
        }

        #endregion API:1 OpCode: 17 Request Segment Info

        #region API:1 OpCode: 19 Request Segment Data
        public async Task<List<RevealData>> WaitRequestSegmentData(byte segmentId, RequestDataResult requestDataResult = RequestDataResult.READY, int timeout = 2000)
        {
            var waitableMessageQueue = new WaitableRevealMessageQueue();
            // Uses the same GetRequestSegmentInfo factory as WaitRequestSegmentInfo and differs
            // only in the "_SEGMENT_DATA_" id prefix.
            waitableMessageQueue.AddToMessageQueue(api007WaitableMessages.GetRequestSegmentInfo($"_SEGMENT_DATA_{segmentId}",segmentId));
            return (await revealHandler.WaitMessage(waitableMessageQueue, timeout)).ToList();
        }

        async Task<RevealPacket> GetRequestSegmentData(RevealPacket receivedMessage)
        {
            // The ack's first byte is 6 rather than NO_ERROR, followed by the request's API and
            // opcode. The packet is sent and then also returned to the caller.
            var packet = new RevealPacket((byte)API.DEVICE_TO_DEVICE_COMMUNICATION, (byte)ProgramCodesOpcodes.SF_DATA_ACK, ErrorCodes.NO_ERROR, receivedMessage.Source, true, new byte[] { 6, receivedMessage.API, receivedMessage.OpCode });
            await revealHandler.SendMessage(packet);
            return packet;
        }

        #endregion API:1 OpCode: 19 Request Segment Data
        #endregion

        #endregion
        #region CTOR
        /// <summary>
        /// Awaits Task.Delay for the given milliseconds. A negative value other than -1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public async Task Delay(int milisecondsDelay)
        {
            await Task.Delay(milisecondsDelay);
        }
        public void Dispose()
        {
            // Cleared before anything is cancelled. The null-conditional calls skip operations
            // whose handles are null.
            isRunning = false;
            cancelGetMessages?.Cancel();
            cancelDownload?.Cancel();
            cancelPCControl?.Cancel();
            cancelFirmwareDownloadViaHTTP?.Cancel(true);
            cancelSimulateHeartbeat?.Cancel();
            cancelSimulateHeartbeat?.Cancel();
            // The result of each condition entry's Cancel(true) is waited synchronously, so
            // Dispose blocks until each one finishes. rxTask is waited last, after every
            // cancellation has been issued.
            foreach (var item in srConditionsTasks)
            {
                item.Value?.Cancel(true).Wait();
            }
            rxTask?.Wait();
        }
        #endregion
    }
}
