/*
 * Drives a setting-file transfer to a node through the Reveal handler. Once a wakeup publish
 * returns READY, it announces the file's CRC and size. It then runs a reset, max-package-size and
 * section-info handshake, where each step goes ahead only if the one before it returned READY, and
 * then answers chunk requests until the last chunk is served. Pending tasks sit in one list
 * drained with Task.WhenAny, and only the current read task feeds the chunk logic.
 * SettingFileHelper supplies most-significant-byte-first integer and byte conversions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using TALVONIA.Reveal;
using ZalreLin;
using ZalreLin.Packets;

namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        /// <summary>
        /// sfData goes to the section-data wait task. crc and size are announced to the node, and
        /// size is also the end test and the divisor for progress. timeout governs the handshake
        /// steps, while the chunk loop uses a fixed 2000. Failures are reported through progress
        /// rather than thrown.
        /// </summary>
        public async Task SendSettingFile(byte[] sfData, byte requesterNode, byte sectionId, ushort crc, ushort size, OpcodesResultData.ISettingFileProgress progress, int timeout)
        {
            int downloadedSize = 0;
            int progressPercent = 0;
            Stopwatch sw = new Stopwatch();
            long elapsedMs = 0;

            // Auto-acknowledgement for API 1, opcodes 19, 20 and 6, is switched on before any
            // traffic and switched off only after the chunk loop.
            revealHandler.EnableAutoAck = true;
            revealHandler.AutoAckAPIs = new List<byte> { 1 };
            revealHandler.AutoAckOpcodes = new List<byte> { 19, 20, 6 };

            try
            {
                List<Task> sendRequestToNodes = new List<Task>();
                Reveal.WaitableRevealMessageQueue revealWaitQueue = new Reveal.WaitableRevealMessageQueue();
                Reveal.RevealData result = new RevealData();
                RevealPacket? RevealRequestByIdPacket = null;

                var rr_response = await PublishWakeup();
                // If the wakeup is not READY, nothing more is sent and the else branch reports
                // DOWNLOAD_ERROR.
                if (rr_response.RequestResult == TALVONIA.Reveal.RequestDataResult.READY)
                {
                    var response = await PublishSettingFileInfo((byte)0, (uint)0, crc, size, (uint)0, (uint)0);
                    await PublishSettingFileInfoByID(sectionId, crc, size);
                    progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.INITIALIZE));

                    // Reveal : reset
                    revealWaitQueue.AddToMessageQueue(api001WaitableMessages.GetWakeUp("_RESET_", requesterNode));
                    result.MessageId = "_RESET_";
                    // result goes in tagged "_RESET_" and its RequestResult is read afterwards, so
                    // the request step below runs only if the reset came back READY.
                    await revealHandler.SetData(new List<Reveal.IRevealData> { result }, null, revealWaitQueue, timeout);
                    progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.WAIT_FOR_HMI_RESET));

                    // Reveal : request by id
                    if (result?.RequestResult == Reveal.RequestDataResult.READY)
                    {
                        // The node id is the request's only payload byte.
                        RevealPacket requestPacket = new RevealPacket((byte)1, (byte)31, (byte)0, (byte)15, true, new byte[] { requesterNode });

                        // A new wait queue holds only the message this step waits for.
                        revealWaitQueue = new WaitableRevealMessageQueue();
                        revealWaitQueue.AddToMessageQueue(api001WaitableMessages.GetRequestMaxPackage("_GET_MAX_PACKAGE_SIZE_"));
                        var revealResult = await revealHandler.RequestData(requestPacket, revealWaitQueue, timeout);
                        result = revealResult.FirstOrDefault();
                        if (result?.RequestResult == Reveal.RequestDataResult.READY)
                        {
                            RevealPacket RevealRequestMaxPacket = GetRequestMaxPackageSize(result, 126, 126);
                            progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.REQUEST_REVEAL_MSG_SIZE));

                            // Reveal : request settings file id
                            revealWaitQueue = new WaitableRevealMessageQueue();
                            revealWaitQueue.AddToMessageQueue(api007WaitableMessages.GetRequestSettingsFileInfoByID("_GET_SF_INFO_", sectionId));
                            // The acknowledgement of the max-package-size reply is passed along
                            // with the section-info request.
                            revealResult = await revealHandler.RequestData(RevealRequestMaxPacket, revealWaitQueue, timeout, new List<RevealPacket>() { Reveal.RevealHandler.GetRevealAckPacket(result, Reveal.RequestDataResult.READY) });
                            result = revealResult.FirstOrDefault();
                            if (result?.RequestResult == Reveal.RequestDataResult.READY)
                            {
                                revealWaitQueue = new WaitableRevealMessageQueue();
                                // RevealRequestByIdPacket stays null unless all three handshake
                                // steps returned READY. That null decides below whether the reply
                                // is sent directly or the file info is published again.
                                RevealRequestByIdPacket = GetRespondToRequestSettingsFileSectionID(result, crc, size);
                                progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.REQUEST_SF_INFOR));
                            }
                        }
                    }

                    // The read task is kept in read_sf so the loop can tell its completion apart
                    // from the other tasks, whose results are ignored.
                    Task<List<RevealData>> read_sf = WaitRequestSettingsFileSectionData(sfData, TALVONIA.Reveal.RequestDataResult.READY, 2000);
                    sendRequestToNodes.Add(read_sf);

                    sendRequestToNodes.Add(WaitRequestMaxPackageSize(requesterNode, 126, 126, TALVONIA.Reveal.RequestDataResult.READY, 2000));
                    if (RevealRequestByIdPacket != null)
                    {
                        await revealHandler.SendAck(result, Reveal.RequestDataResult.READY, 2000);
                        await revealHandler.SendMessage(RevealRequestByIdPacket, 2000);
                    }
                    else
                    {
                        sendRequestToNodes.Add(PublishSettingFileInfo((byte)0, (uint)0, crc, size, (uint)0, (uint)0));
                        sendRequestToNodes.Add(PublishSettingFileInfoByID(sectionId, crc, size));
                    }
                    progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.STARTING));

                    // 65535 means no chunk has been answered yet, so the first offset, 0 included,
                    // always builds a request packet.
                    ushort last_offset = 65535;
                    while (sendRequestToNodes.Count > 0)
                    {
                        // Start does nothing on a running stopwatch, so time accumulates from the
                        // first pass. It is read before the await, so each report carries the time
                        // up to the start of that wait.
                        sw.Start();
                        elapsedMs = sw.ElapsedMilliseconds;
                        var requestData = await Task.WhenAny(sendRequestToNodes);
                        // Each finished task is removed, so the loop ends once no task is pending
                        // and no new read was queued.
                        sendRequestToNodes.Remove(requestData);

                        RevealData? revealData = null;
                        if (requestData.Equals(read_sf))
                        {
                            revealData = read_sf.Result.FirstOrDefault();
                        }

                        if (revealData != null)
                        {
                            // A non-READY chunk result is reported as DOWNLOAD_ERROR and no new
                            // read is queued, so the loop ends without reaching WRITE_DATA_COMPLETE.
                            if (revealData.RequestResult != TALVONIA.Reveal.RequestDataResult.READY)
                            {
                                progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, revealData.RequestResult.ToString(), elapsedMs, SFDownloadState.DOWNLOAD_ERROR));
                                continue;
                            }

                            // The offset is big-endian in payload bytes 1 and 2, and byte 3 is the
                            // chunk length. On a little-endian host, PayLoad[1]=0x01 and
                            // PayLoad[2]=0x00 give offset 256.
                            ushort offset = BitConverter.ToUInt16(new byte[2] { revealData.PayLoad[2], revealData.PayLoad[1] }, 0);
                            byte offsetSize = revealData.PayLoad[3];
                            downloadedSize += offsetSize;
                            // The sum is an int, so it cannot wrap. With size 300, a chunk at
                            // offset 252 of length 48 reaches 300 and takes the final branch.
                            if (offset + offsetSize < size)
                            {
                                RevealPacket? RevealRequestSettingFilePackket = null;
                                // A new request packet is built only when the offset differs from
                                // the last one answered.
                                if (last_offset != offset)
                                {
                                    RevealRequestSettingFilePackket = await GetRequestSettingsFilePacket(revealData);
                                    last_offset = offset;
                                }

                                revealWaitQueue = new WaitableRevealMessageQueue();
                                revealWaitQueue.AddToMessageQueue(api007WaitableMessages.GetRequestSettingFileDataById("_GET_REQUEST_BY_ID_"));
                                read_sf = revealHandler.RequestData(RevealRequestSettingFilePackket, revealWaitQueue, 2000);
                                sendRequestToNodes.Add(read_sf);

                                // Example: 150 of 300 bytes downloaded gives 50.
                                progressPercent = downloadedSize * 100 / size;
                                progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.WRITE_DATA));
                            }
                            else
                            {
                                // The last chunk gets a response task instead of a new read, so
                                // the loop ends when that task and any others finish.
                                sendRequestToNodes.Add(RespondToRequestSettingsFileSectionData(revealData));

                                // With size 0 the first chunk lands here, and the division throws
                                // into the catch.
                                progressPercent = downloadedSize * 100 / size;
                                progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, "", elapsedMs, SFDownloadState.WRITE_DATA_COMPLETE));
                            }
                        }
                    }
                    revealHandler.EnableAutoAck = false;
                    read_sf = null;
                }
                else
                {
                    progress.Report(new OpcodesResultData.SettingFileProgressArgs(progressPercent, " ", elapsedMs, SFDownloadState.DOWNLOAD_ERROR));
                }
                sendRequestToNodes = null;
                revealWaitQueue = null;
                result = null;
                RevealRequestByIdPacket = null;
            }
            catch (Exception e)
            {
                // Any exception ends the transfer with a DOWNLOAD_ERROR report at 100 percent that
                // carries the exception message.
                progress.Report(new OpcodesResultData.SettingFileProgressArgs(100, e.Message, elapsedMs, SFDownloadState.DOWNLOAD_ERROR));
            }
        }
    }

    /// <summary>
    /// Static conversions between integers and byte sequences ordered most significant byte first.
    /// </summary>
    public static class SettingFileHelper
    {
        /// <summary>
        /// Example: 0x12345678 becomes {0x12, 0x34, 0x56, 0x78}.
        /// </summary>
        internal static byte[] ConvertLongToArray(uint data)
        {
            uint tmpData = data;
            List<byte> convertValues = new List<byte>();

            for (int i = 0; i < 4; i++)
            {
                convertValues.Add((byte)((tmpData) & 0xFF));
                tmpData >>= 8;
            }
            convertValues.Reverse();
            return convertValues.ToArray();
        }
        /// <summary>
        /// Only the low 16 bits are kept. For example, 500 (0x01F4) becomes {0x01, 0xF4}.
        /// </summary>
        internal static byte[] ConvertIntToArray(int data)
        {
            List<byte> convertValues = new List<byte>();
            convertValues.Add((byte)(data >> 8));
            convertValues.Add((byte)(data & 0xFF));
            return convertValues.ToArray();
        }

        /// <summary>
        /// Reads four bytes, most significant first, starting at startIndex. An out-of-range index
        /// is swallowed and whatever was summed so far is returned, which is 0 when startIndex+3 is
        /// past the end.
        /// </summary>
        internal static uint ConvertArrayToLong(List<byte> all_payload, int startIndex)
        {
            uint longValue = 0;
            try
            {
                longValue = (uint)all_payload[startIndex + 3];
                longValue += (uint)all_payload[startIndex + 2] << 8;
                longValue += (uint)all_payload[startIndex + 1] << 16;
                longValue += (uint)all_payload[startIndex] << 24;
            }
            catch { }
            return longValue;
        }

        /// <summary>
        /// BitConverter follows host byte order, so on a little-endian host (0x01, 0xF4) gives 500.
        /// </summary>
        internal static int ConvertToUint(byte MSB, byte LSB)
        {
            return BitConverter.ToUInt16(new byte[] { LSB, MSB }, 0);
        }
    }
}
