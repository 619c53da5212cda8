/*
 * Runs three device workflows on the shared handler. The first is a firmware update over HTTP: a
 * JSON command is sent and then followed through status and result messages. The second downloads
 * a setting file into device flash through a step-by-step state machine. The third starts, pauses
 * or resets a cycle by rewriting a regulations array. HTTP runs execute inside
 * cancelFirmwareDownloadViaHTTP, and a new download or resume first cancels the previous run. The
 * setting-file path keeps its state in instance fields that DownloadSettingFile sets and
 * AcuWriteSettingFileTableData reads and advances, so only one setting-file download should run at
 * a time.
 */
using DatasetReadWrite;
using TALVONIA.DeviceMessages;
using TALVONIA.DeviceMessages.ServiceBoxCommands;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalreLin;

namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        /// <summary>
        /// Cancels any earlier run and reports an in-progress state. It then sends the 0x50 cancel
        /// command and, inside the cancelable run, waits 10 s before sending the set-nodeUpdate
        /// JSON and following the device through WaitFirmwareFlashProcess. statusTimeout is the
        /// time in ms allowed without any status message before the run gives up. The returned task
        /// completes when the whole run has ended or been cancelled.
        /// </summary>
        public async Task FirmwareDownloadViaHTTP(IHttpFirmwareDownloadProgress progress, string url, uint crc32, byte target, EraseTypes eraseType, uint startAddress, int payloadSize = 256, int statusTimeout = 60000)
        {
            // Captured by the lambda and set from WaitFirmwareFlashProcess; it decides whether the
            // closing 10 s wait is skipped.
            bool timeout = false;
            // Cancellation comes before anything is sent, so the waits of an earlier run are asked
            // to stop before this run's commands go out.
            await CancelFirmwareDownloadViaHTTP(target);

            HttpFirmwareDownloadProgressArgs progressArgs = new HttpFirmwareDownloadProgressArgs(0, 0, 0, 0, 
                HttpFirmwareDownloadProgressArgs.FirmwareUpdateResults.PA_UPDATE_IN_PROGRESS);
            // The caller gets an in-progress report with all counters at zero before any command
            // is sent.
            progress.Report(progressArgs);

            //Cancel huge ota if still running
            deviceLocal.SendCommand(0x50, new byte[] { 0x03, 0x07 }, false, 200);

            // The lambda checks cancelFirmwareDownloadViaHTTP.TokenSource between its steps, so a
            // later Cancel stops it at the next check instead of mid-command.
            cancelFirmwareDownloadViaHTTP.Run(async () =>
            {
                //Wait for device message handler to wait for status message
                await Wait(10000, cancelFirmwareDownloadViaHTTP.TokenSource.Token);

                //Cancel huge ota was not triggered by new download
                if (!cancelFirmwareDownloadViaHTTP.TokenSource.IsCancellationRequested)
                {
                    // Builds NUL-terminated JSON; the doubled braces are literal braces for
                    // String.Format. Example: target 1, startAddress 0x1000, eraseType value 2,
                    // payloadSize 256 and crc32 0xABCD give node-info "1,1000,2,256" and crc32
                    // "ABCD". X4 pads to at least four hex digits, and larger values print all
                    // their digits.
                    var cmd = String.Format("{{\"set-nodeUpdate\":{{\"node-info\":\"{0},{1},{2},{3}\",\"crc32\":\"{4}\",\"url\":\"{5}\"}}}}\0",
                        target, startAddress.ToString("X4"), (byte)eraseType, payloadSize, crc32.ToString("X4"), url);

                    // Returns true only when status messages stopped arriving for the whole
                    // statusTimeout.
                    timeout = await WaitFirmwareFlashProcess(progress, statusTimeout, cmd);
                }

                // Sent at the end of every run, including a cancelled one. It uses 0x02 as its
                // first byte where the opening command used 0x03.
                deviceLocal.SendCommand(0x50, new byte[] { 0x02, 0x07 }, false, 200);

                // After a status timeout the run ends at once; otherwise it waits up to 10 s more
                // unless cancelled.
                if (!timeout)
                {
                    //Wait for cancelation to finish
                    await Wait(10000, cancelFirmwareDownloadViaHTTP.TokenSource.Token);
                }
                    

            });

            // Awaiting here makes the public call last until the lambda finishes or is cancelled.
            await cancelFirmwareDownloadViaHTTP.Wait();
        }

        /// <summary>
        /// Sends the command and keeps up to two device-message waits pending: a 1 s wait for a
        /// status message and a 10 s wait for a result message. Each wait that finishes is handled
        /// and usually replaced by a new one. The loop therefore runs until both are gone or
        /// cancellation is requested. Progress is copied into one shared progressArgs and reported
        /// after every handled wait. Returns true only when the status budget ran out.
        /// </summary>
        private async Task<bool> WaitFirmwareFlashProcess(IHttpFirmwareDownloadProgress progress, int statusTimeout, string command)
        {
            // Kept so that any received status restores the full budget; statusTimeout then counts
            // only status waits that time out in a row.
            int originalTimeout = statusTimeout;
            bool timeout = false;
            HttpFirmwareDownloadProgressArgs progressArgs = new HttpFirmwareDownloadProgressArgs(0, 0, 0, 0,
                HttpFirmwareDownloadProgressArgs.FirmwareUpdateResults.PA_UPDATE_IN_PROGRESS);

            // Parsers reused for every message in this run; their fields are read right after each
            // successful ParseMessage.
            PubNodeUpdateResultCommand pubResultCommand = new PubNodeUpdateResultCommand();
            PubNodeUpdateStatusCommand pubStatusCommand = new PubNodeUpdateStatusCommand();

            List<Task<DeviceMessageResult>> tlist = new List<Task<DeviceMessageResult>>();

            // Both waits are started before the command goes out.
            tlist.Add(WaitStatus(1000));
            tlist.Add(WaitResult(10000));

            // Command 0x00 carries the UTF-8 bytes of the JSON text, trailing NUL included.
            deviceLocal.SendCommand(0x00, Encoding.UTF8.GetBytes(command), false, 200);

            // A cancel takes effect only after the current WhenAny returns, because the token is
            // checked only here.
            while (tlist.Count > 0 && !cancelFirmwareDownloadViaHTTP.TokenSource.IsCancellationRequested)
            {
                // WhenAny yields whichever wait finished first; removing it leaves the other one
                // pending in tlist.
                var task = await Task.WhenAny(tlist);
                tlist.Remove(task);

                // The task has already finished, so this only takes its result.
                var result = await task;

                // ID is the name given to the WaitableDeviceMessage in WaitStatus or WaitResult.
                if (result.ID == "result")
                {
                    if (result.RequestResult == DeviceMessageRequestResult.TIMEOUT)
                    {
                        // A result timeout only starts a fresh 10 s wait; result timeouts alone
                        // never end the loop.
                        tlist.Add(WaitResult(10000));
                    }
                    else
                    {
                        // The parsed code is cast by numeric value to FirmwareUpdateResults. If
                        // parsing fails, the earlier result value is kept.
                        if (pubResultCommand.ParseMessage(result.Message))
                        {
                            progressArgs.Result = (HttpFirmwareDownloadProgressArgs.FirmwareUpdateResults)pubResultCommand.ResultCode;
                        }

                        // A result message ends the process. The pending status wait is awaited
                        // (up to 1 s) and the list emptied so the loop exits after this pass's
                        // report.
                        await Task.WhenAll(tlist);
                        tlist.Clear();
                    }

                }

                // A task is named either "status" or "result", so at most one of these two
                // branches runs per pass.
                if (result.ID == "status")
                {
                    if (result.RequestResult == DeviceMessageRequestResult.TIMEOUT)
                    {
                        // Each timed-out status wait uses up 1000 ms of budget. Example: with
                        // statusTimeout 3000, the third timeout in a row brings it to 0 and ends
                        // the process.
                        statusTimeout -= 1000;

                        if (statusTimeout <= 0)
                        {
                            // The caller sees this result in the report made at the end of the
                            // pass.
                            progressArgs.Result = HttpFirmwareDownloadProgressArgs.FirmwareUpdateResults.PA_ERROR_WAIT_FOR_RESPONSE_TIMED_OUT;

                            timeout = true;
                            // Waits for the pending result wait to end (up to 10 s) before
                            // emptying the list, so no wait is left running.
                            await Task.WhenAll(tlist);
                            tlist.Clear();
                        }
                        else
                        {
                            tlist.Add(WaitStatus(1000));
                        }
                            
                    }
                    else
                    {
                        // Any status message restores the budget, even one that fails to parse
                        // below.
                        statusTimeout = originalTimeout;

                        if (pubStatusCommand.ParseMessage(result.Message))
                        {
                            // Only a parsed message updates the counters; otherwise the previous
                            // values are reported again.
                            progressArgs.BytesWritten = pubStatusCommand.BytesWritten;
                            progressArgs.DownloadCompleteOffest = pubStatusCommand.DownloadCompleteOffest;
                            progressArgs.EpochTimeCmdReceived = pubStatusCommand.EpochTimeCmdReceived;
                            progressArgs.InstallationCompleteOffset = pubStatusCommand.InstallationCompleteOffset;
                        }
                        // A new 1 s status wait keeps the polling going.
                        tlist.Add(WaitStatus(1000));
                    }
                }

                // Reported after every handled wait, timeouts included, so the caller gets updates
                // about once a second even when nothing changed.
                progress.Report(progressArgs);
            }

            return timeout;
        }

        /// <summary>
        /// Follows an update already running on the device instead of starting a new one. It
        /// cancels any earlier run, asks for the current status with get-nodeUpdateStatus and
        /// tracks it with WaitFirmwareFlashProcess. Unlike FirmwareDownloadViaHTTP, it sends no
        /// opening 0x50 command and has no 10 s delay before the request.
        /// </summary>
        public async Task ResumeFirmwareDownloadViaHTTP(IHttpFirmwareDownloadProgress progress, int statusTimeout = 60000)
        {
            bool timeout = false;
            // Any earlier run is cancelled before the status request is sent.
            await CancelFirmwareDownloadViaHTTP(0);

            cancelFirmwareDownloadViaHTTP.Run(async () =>
            {
                string cmd = "{\"get-nodeUpdateStatus\":0}\0";

                timeout = await WaitFirmwareFlashProcess(progress, statusTimeout, cmd);

                // Sent after the process ends, as in FirmwareDownloadViaHTTP.
                deviceLocal.SendCommand(0x50, new byte[] { 0x02, 0x07 }, false, 200);

                if (!timeout)
                {
                    //Wait for cancelation to finish
                    await Wait(10000, cancelFirmwareDownloadViaHTTP.TokenSource.Token);
                }
            });

            await cancelFirmwareDownloadViaHTTP.Wait();
        }

        /// <summary>
        /// Returns true when the full delay elapsed and false when Task.Delay throws, as it does on
        /// cancellation, so callers never see the exception.
        /// </summary>
        private async Task<bool> Wait(int miliseconds, CancellationToken token)
        {
            try
            {
                await Task.Delay(miliseconds, token);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the device message handler to cancel before cancelling the run task, then awaits
        /// that cancel.
        /// </summary>
        public async Task CancelFirmwareDownloadViaHTTP(byte target)
        {
            await deviceMessageHandler.RequestCancellation();
            await cancelFirmwareDownloadViaHTTP?.Cancel(true);
        }

        private async Task<DeviceMessageResult> WaitStatus(int timeout)
        {
            // The name "status" comes back as result.ID in WaitFirmwareFlashProcess. Data holds
            // the opening text of a pub-nodeUpdateStatus message, and IgnoreLength is set on the
            // waiter.
            var waiter = new WaitableDeviceMessage("status");
            waiter.Data = Encoding.UTF8.GetBytes("{\"pub-nodeUpdateStatus");
            waiter.IgnoreLength = true;

            return await deviceMessageHandler.WaitDeviceMessage(waiter, timeout);
        }

        private async Task<DeviceMessageResult> WaitResult(int timeout)
        {
            // Named "result" for WaitFirmwareFlashProcess. Data holds the opening text of a
            // pub-nodeUpdateResult message.
            var waiter = new WaitableDeviceMessage("result");
            waiter.Data = Encoding.UTF8.GetBytes("{\"pub-nodeUpdateResult");
            waiter.IgnoreLength = true;

            return await deviceMessageHandler.WaitDeviceMessage(waiter, timeout);
        }

        /// <summary>
        /// Lets the caller supply the progress sink and the per-write timeout that
        /// DownloadSettingFile passes to each flash write.
        /// </summary>
        public async Task SettingFileDownload(ISettingFileProgress progress, Stream stream, byte target, bool isBinary = true, bool waitForResetComplete = true, int timeout = 2000)
        {
            await DownloadSettingFile(progress, stream, target , isBinary, waitForResetComplete, timeout);
        }

        /// <summary>
        /// Stores a fresh SettingFileProgress in Progress before the download, so the caller reads
        /// reports from that property. The write timeout stays at its 2000 ms default.
        /// </summary>
        public async Task SettingFileDownload(Stream stream, byte target, bool isBinary = true, bool waitForResetComplete = true)
        {
            Progress = new SettingFileProgress();
            await DownloadSettingFile(Progress, stream, target, isBinary, waitForResetComplete);
        }

        public async Task StopSettingFileDownload(byte target)
        {
            // The state machine checks this token only at the top of each loop pass, so the step
            // in progress finishes first. Before any download, cancelDownload is null and the ?.
            // makes this a no-op.
            await Task.Run(() => { cancelDownload?.Cancel(); });
        }

        /// <summary>
        /// Runs the setting-file download as a state machine on a thread-pool task. The normal
        /// order is IDLE, LOAD_FILE, REQUEST_REVEAL_MSG_SIZE, REQUEST_SF_INFOR, SET_MODE,
        /// REQUEST_FLASH_ALIGNMENT, ERASE_FLASH, then WRITE_DATA once per chunk, then
        /// WRITE_DATA_COMPLETE and DOWNLOAD_COMPLETE. A failing step sets DOWNLOAD_ERROR and
        /// reports it, and the next pass ends the loop. Each call replaces cancelDownload, so
        /// StopSettingFileDownload cancels the latest download.
        /// </summary>
        private async Task DownloadSettingFile(ISettingFileProgress progress, Stream stream, byte target, bool isBinary, bool waitForResetComplete = true, int timeout = 2000)
        {
            cancelDownload = new CancellationTokenSource();

            // Shared by both query states and reset to 0 after each success. A query fails for
            // good on its fourth failed attempt in a row: retries reaches 4, which is above
            // maxRetries.
            int retries = 0;
            int maxRetries = 3; // this is the exact value being used in the uceG01

            await Task.Run( async() =>
            {
                Stopwatch stopWatch = new Stopwatch();
                long elapsedTime = 0;
                bool done = false;

                // Shared fields read by AcuWriteSettingFileTableData are reset, so a new download
                // starts writing at index 0.
                current_progress = 0;
                acuDownloadSFIndex = 0;
                stopWatch.Start();
                downloadState = SFDownloadState.IDLE;
                while (!done && !cancelDownload.IsCancellationRequested)
                {
                    // Sampled on every pass and sent with each progress report.
                    elapsedTime = stopWatch.ElapsedMilliseconds;
                    switch (downloadState)
                    {
                        case SFDownloadState.IDLE:
                            downloadState = SFDownloadState.LOAD_FILE;
                            break;
                        case SFDownloadState.LOAD_FILE:
                            // The fresh empty list means a parse that throws before the bytes are
                            // taken is caught by the empty-file check below. In that case two
                            // error reports are made.
                            binFileData = new List<byte>();

                            // Set before parsing; the catch and the empty-file check below replace
                            // it with DOWNLOAD_ERROR.
                            downloadState = SFDownloadState.REQUEST_REVEAL_MSG_SIZE;
                            try
                            {
                                //Get data from ristretto...
                                List<HexData> table = new RecordFile(stream, isBinary).MemoryRecord.Data;
                                //...and sort it
                                table.Sort();
                                //ristretto returns { Address = uint, Value = byte }. We only need byte.
                                binFileData = table.Select(i => i.Value).ToList();

                                //mark the position of the CRC within the file
                                crcPosition = binFileData.Count - 4;
                                
                                //parsing the datasets of the file to find what is the end of the file
                                //3 bytes are part of the header of the dataset
                                //+1 checking the end, the EOF marker, present only in hex files
                                //+  the value of crc count bytes, NOT UINT BYTES 
                                int i = 0;
                                // Walks the dataset sections. Bit 0 of each header byte gives the
                                // byte order of the 16-bit count, which is read after skipping
                                // SECTION_HEADER_SIZE_IN_BYTES; the index then moves by count
                                // times 2. Example with bit 0 set: order is {1,0}, so bytes
                                // 0x10,0x00 give (0x00<<8)|0x10 = 16 and a skip of 32 bytes. The
                                // walk stops when the byte after the current index is 0xFF.
                                while (i < binFileData.Count && binFileData[i + 1] != 0xFF)
                                {
                                    //true if crc count is stored following the LSB byte first, otherwise false;
                                    bool LSBfirst = (binFileData[i] & 0x01) == 0x01;

                                    //skip the header bytes
                                    i +=SECTION_HEADER_SIZE_IN_BYTES;

                                    //get the crc byte order properly
                                    byte[] order = new byte[] {(LSBfirst) ? (byte)0x01 : (byte)0x00, (LSBfirst) ? (byte)0x00 : (byte)0x01 };

                                    //calculate the crc count of this dataset
                                    UInt16 val = (UInt16)((binFileData[i + order[0]] << 8) | (binFileData[i + order[1]]));
                                    
                                    //skip all the data belonging to the current dataset
                                    i += (UInt16)(val * 2);
                                }
                                //if we are at the end or the file is binary, just mark the length of the file
                                //If hex, add the crc count bytes from the end of the file until the EOF marker (0xFF)
                                endOfSF = (isBinary) ? (binFileData.Count) : (i);
                            }
                            catch (System.Exception e)
                            {
                                // The report carries the exception message so the caller can see
                                // why parsing failed.
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":Invalid Setting file," + e.Message, elapsedTime, downloadState));
                            }

                            if (binFileData.Count == 0)
                            {
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":Invalid Setting file, Empty File", elapsedTime, downloadState));
                            }
                            break;
                        case SFDownloadState.REQUEST_REVEAL_MSG_SIZE:

                            // Each attempt waits up to 2 s for the device's largest receive
                            // message size.
                            GetMaxMessageSize getMaxSizeResult = await GetMaxPackageSize(target, 2000);

                            // On failure the state stays the same, so the next loop pass retries
                            // the query.
                            if (getMaxSizeResult.RequestResult != RequestDataResult.READY)
                            {
                                retries++;
                                progress.Report(new SettingFileProgressArgs(current_progress, String.Format("{0}:{1}, Retry#:{2} ", downloadState.ToString(), getMaxSizeResult.RequestResult.ToString(), retries), elapsedTime, downloadState));

                                if (retries > maxRetries)
                                {
                                    downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                    progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + getMaxSizeResult.RequestResult.ToString(), elapsedTime, downloadState));
                                }
                                
                            }
                            else 
                            {
                                retries = 0;
                                // RevealMaxSize fixes the chunk size in
                                // AcuWriteSettingFileTableData: each write carries RevealMaxSize -
                                // 4 data bytes after a 4-byte address.
                                MsgMaxSize = getMaxSizeResult.MaxReceiveMessageSize;
                                RevealMaxSize = MsgMaxSize;
                                downloadState = SFDownloadState.REQUEST_SF_INFOR; 
                            }
                                
                            break;

                        case SFDownloadState.REQUEST_SF_INFOR:

                            var sfInfoResult = await GetSettingFileInfo(target, 2000);
                            // Kept in a field because ERASE_FLASH and every write read
                            // SettingFileAddress from it.
                            settingsFileInfo = sfInfoResult;
                            if (settingsFileInfo.RequestResult != RequestDataResult.READY)
                            {
                                retries++;
                                progress.Report(new SettingFileProgressArgs(current_progress, String.Format("{0}:{1}, Retry#:{2} ", downloadState.ToString(), settingsFileInfo.RequestResult.ToString(), retries), elapsedTime, downloadState));

                                if (retries > maxRetries)
                                {
                                    downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                    progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + settingsFileInfo.RequestResult.ToString(), elapsedTime, downloadState));
                                }
                            }
                            else 
                            {
                                retries = 0;
                                downloadState = SFDownloadState.SET_MODE;
                            }
                                
                            break;

                        case SFDownloadState.SET_MODE:

                            // Success is judged by the mode read back, not by this
                            // acknowledgement. Either MODE_PROGRAMMING or MODE_BAD_SETTING_FILE
                            // lets the download go on.
                            RevealAck ackResult = await SetSystemMode(target, EnumModeType.MODE_PROGRAMMING, EnumSubModeType.SUBMODE_NORMAL_INITIALIZE, 2000);
                            var modeResult = await GetSystemMode(target, 2000);
                            if (modeResult.RequestResult != RequestDataResult.READY)
                            {
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                // The error text carries the acknowledgement's result, while the
                                // branch is chosen by the mode read.
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + ackResult.RequestResult.ToString(), elapsedTime, downloadState));
                            }
                            else if (modeResult.Mode != EnumModeType.MODE_BAD_SETTING_FILE && modeResult.Mode != EnumModeType.MODE_PROGRAMMING)
                            {
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + modeResult.Mode.ToString(), elapsedTime, downloadState));
                            }
                            else
                            {
                                downloadState = SFDownloadState.REQUEST_FLASH_ALIGNMENT;
                            }
                            break;

                        case SFDownloadState.REQUEST_FLASH_ALIGNMENT:

                            var flashAlignResult = await GetSettingFileFlashAlignment(target, 2000);
                            if (flashAlignResult.RequestResult != RequestDataResult.READY)
                            {
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + flashAlignResult.RequestResult.ToString(), elapsedTime, downloadState));
                            }
                            else
                            {
                                // Stored for AcuWriteSettingFileTableData, which sizes and pads
                                // each chunk to this alignment.
                                api007DataFlashAlignment = flashAlignResult.FlashAlignment;

                                //adding 0xFF as needed to the binary file to make the end of the file align with 
                                int padding = (api007DataFlashAlignment - binFileData.Count % api007DataFlashAlignment) % api007DataFlashAlignment;
                                // padding is (A - Count % A) % A. Example: with A = 8, 1001 bytes
                                // give 7 and 1000 bytes give 0. A binary file gets real 0xFF bytes
                                // appended; for a hex file only endOfSF is extended.
                                if(isBinary)                                //add padding to binary file
                                {
                                    for (int ii = 0; ii < padding; ii++)
                                        binFileData.Add(0xFF);
                                    endOfSF = binFileData.Count;            // end of file is end of file + padding bytes
                                }
                                else                                        //pad only flash version
                                {
                                    // No bytes are added here, so writes past the parsed end read
                                    // further bytes from binFileData.
                                    endOfSF += padding;
                                }

                                downloadState = SFDownloadState.ERASE_FLASH;
                            }
                            break;

                        case SFDownloadState.ERASE_FLASH:
                            List<byte> lastBytes = new List<byte>();

                            UInt32 startAddress = 0;
                            // SettingFileAddress holds the address most significant byte first; it
                            // is reversed on little-endian hosts before BitConverter reads it.
                            // Example: {0x00,0x01,0x20,0x00} gives 0x00012000.
                            startAddress = BitConverter.ToUInt32(BitConverter.IsLittleEndian ? settingsFileInfo.SettingFileAddress.Reverse().ToArray() : settingsFileInfo.SettingFileAddress, 0);
                            
                            // The erase payload is the first and last address, each as four
                            // big-endian bytes, eight bytes in all.
                            lastBytes.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(startAddress)));

                            // The end address is the last byte included: 0x00012000 with 1024
                            // bytes gives 0x000123FF.
                            startAddress += (UInt32)(binFileData.Count - 1);

                            lastBytes.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes(startAddress)));

                            var setEraseResult = await SetEraseFlash(target, lastBytes.ToArray(), 2000);
                            if (setEraseResult.RequestResult != RequestDataResult.READY)
                            {
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                            }
                            else
                            {
                                downloadState = SFDownloadState.WRITE_DATA;
                            }
                            // Reported for success and failure alike, with the erase request's
                            // result in the text.
                            progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + setEraseResult.RequestResult.ToString(), elapsedTime, downloadState));

                            break;

                        case SFDownloadState.WRITE_DATA:
                            
                            elapsedTime = stopWatch.ElapsedMilliseconds;
                            
                            // Each WRITE_DATA pass writes a single chunk, and the call returns
                            // true only once no data is left. A false return with no error
                            // re-enters WRITE_DATA for the next chunk. A failed write sets
                            // DOWNLOAD_ERROR inside the call, and this check keeps it.
                            if (await AcuWriteSettingFileTableData(progress, target, elapsedTime, isBinary, timeout))
                                downloadState = SFDownloadState.WRITE_DATA_COMPLETE;
                            else if (downloadState != SFDownloadState.DOWNLOAD_ERROR)
                                // if no errors, try again...
                                // if errors, whatever error was generated is kept here
                                downloadState = SFDownloadState.WRITE_DATA;

                            progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString(), elapsedTime, downloadState));
                            break;

                        case SFDownloadState.WRITE_DATA_COMPLETE:

                            stopWatch.Stop();
                            elapsedTime = stopWatch.ElapsedMilliseconds;
                            // Requests a cold reset with a 5 s timeout and passes
                            // waitForResetComplete through.
                            var forceResetResult = await SetForceReset(target, 300, ResetMode.COLD, waitForResetComplete, 5000);

                            // Without waiting, the loop ends here without checking the reset
                            // result, so downloadState stays WRITE_DATA_COMPLETE instead of
                            // DOWNLOAD_COMPLETE.
                            if (!waitForResetComplete)
                            {
                                done = true;
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":Sent Reset", elapsedTime, downloadState));
                            }
                            else if (forceResetResult.RequestResult != RequestDataResult.READY)
                            {
                                downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":Force Reset Timeout", elapsedTime, downloadState));
                            }
                            else
                            {
                                // After the reset, the download counts as complete only if the
                                // device reports MODE_NORMAL within 5 s.
                                var getSysRes = await GetSystemMode(target, 5000);

                                if (getSysRes.RequestResult != RequestDataResult.READY || getSysRes.Mode != EnumModeType.MODE_NORMAL)
                                {
                                    downloadState = SFDownloadState.DOWNLOAD_ERROR;
                                    progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":Wrong System Mode", elapsedTime, downloadState));
                                }
                                else
                                {
                                    downloadState = SFDownloadState.DOWNLOAD_COMPLETE;
                                    progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString() + ":" + getSysRes.RequestResult.ToString(), elapsedTime, downloadState));
                                }
                            }

                            break;

                        // DOWNLOAD_COMPLETE and DOWNLOAD_ERROR only end the loop; the state that
                        // set them already made the report.
                        case SFDownloadState.DOWNLOAD_COMPLETE:

                            done = true;
                            stopWatch.Stop();
                            elapsedTime = stopWatch.ElapsedMilliseconds;

                            break;

                        case SFDownloadState.DOWNLOAD_ERROR:

                            done = true;
                            stopWatch.Stop();
                            break;


                    }
                }

                // The cancel report is made only when the loop stopped because of cancellation,
                // not when it finished on the same pass.
                if (cancelDownload.IsCancellationRequested && !done)
                {
                    downloadState = SFDownloadState.DOWNLOAD_CANCELED;
                    stopWatch.Stop();
                    elapsedTime = stopWatch.ElapsedMilliseconds;
                    progress.Report(new SettingFileProgressArgs(current_progress, downloadState.ToString(), elapsedTime, downloadState));
                }
                    
            });
        }

        /// <summary>
        /// Writes one chunk per call at SF_Start_addr + acuDownloadSFIndex and returns false. Once
        /// the index reaches endOfSF, a hex file gets one more write with the CRC block, and the
        /// call returns true to mark the end of the data.
        /// </summary>
        private async Task<bool> AcuWriteSettingFileTableData(ISettingFileProgress progress, byte target, long elapsedTime, bool isBinary, int timeout = 2000)
        {
            bool retval = false;

            // Bytes still to write up to endOfSF, which already includes the alignment padding.
            int remainningBytes = endOfSF - (int)acuDownloadSFIndex;

            // The chunk size is a byte, so it wraps for values above 255. Example: RevealMaxSize
            // 64 leaves 60 data bytes after the 4-byte address.
            byte this_size = (byte)(RevealMaxSize - 4);

            UInt32 SF_Start_addr = 0;
            SF_Start_addr = BitConverter.ToUInt32(settingsFileInfo.SettingFileAddress.Reverse().ToArray(), 0);

            if (remainningBytes > 0)
            {
                int remainderOfAlignment = 0;


                // The last chunk shrinks to what remains.
                if (remainningBytes < this_size) 
                {
                    this_size = (byte)remainningBytes;
                }
                 
                // Rounds the chunk down to a multiple of the alignment, e.g. 60 with alignment 8
                // becomes 56. A chunk shorter than the alignment is sent whole and filled with
                // 0xFF: 3 bytes with alignment 8 add 5 filler bytes.
                if(this_size >= api007DataFlashAlignment)    
                {
                    this_size = (byte)(this_size / api007DataFlashAlignment);
                    this_size = (byte) (this_size * api007DataFlashAlignment);
                }
                else
                    remainderOfAlignment = api007DataFlashAlignment - this_size;
                
                List<byte> lastBytes = new List<byte>();

                // Each write payload is a 4-byte big-endian address followed by the data bytes.
                lastBytes.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes((UInt32)(SF_Start_addr + acuDownloadSFIndex))));
                
                for (uint i = 0; i < this_size; i++)
                {
                    lastBytes.Add(binFileData[(int)(acuDownloadSFIndex+i)]);
                }

                for (int i = 0; i < remainderOfAlignment; i++)
                {
                    lastBytes.Add(0xff);
                }

                var setWriteResult = await SetWriteFlash(target, lastBytes.ToArray(), timeout);
                if (setWriteResult.RequestResult != RequestDataResult.READY)
                {
                    downloadState = SFDownloadState.DOWNLOAD_ERROR;
                }
                else
                {
                    // The index advances only on success; a failure sets DOWNLOAD_ERROR, which
                    // ends the loop on the next pass.
                    acuDownloadSFIndex += this_size;
                }
                
                // Whole-number percentage: index 560 of 1120 gives 50.
                current_progress = (int)((acuDownloadSFIndex * 100) / (endOfSF));

                progress.Report(new SettingFileProgressArgs(current_progress, string.Format("{0} : {1},{2},{3},{4}", downloadState, setWriteResult.RequestResult, endOfSF, acuDownloadSFIndex, this_size), elapsedTime, downloadState));
            }
            else
            {
                //depending if the file it's a flash file or a binary file, send the crc first or not
                if (!isBinary)
                {
                    // Hex files only. The CRC write starts crc_padding bytes before crcPosition,
                    // so it covers |A - 4| file bytes plus the 4 CRC bytes. Example: A = 8 gives a
                    // write of 4 + 4 bytes; A = 4 writes only the CRC.
                    var crc_padding = Math.Abs(api007DataFlashAlignment - 4);
                    List<byte> crcBytes = new List<byte>();

                    //crc position minus how much was reserved for the padding
                    crcBytes.AddRange(FromBitConverterToRevealBytes(BitConverter.GetBytes((UInt32)(SF_Start_addr + crcPosition - crc_padding))));

                    for (int i = 0; i < crc_padding; i++)
                    {
                        // The bytes before the CRC are taken from the file itself, not filled with
                        // 0xFF.
                        crcBytes.Add(binFileData[crcPosition + i - crc_padding]);
                    }

                    //add the last 4 bytes of the file
                    for (uint i = 0; i < 4; i++)
                    {
                        crcBytes.Add(binFileData[(int)(crcPosition + i)]);
                    }

                    var setWriteResult = await SetWriteFlash(target, crcBytes.ToArray(), timeout);

                    if (setWriteResult.RequestResult != RequestDataResult.READY)
                    {
                        downloadState = SFDownloadState.DOWNLOAD_ERROR;
                    }

                    progress.Report(new SettingFileProgressArgs(current_progress, string.Format("{0} : {1},WRITING CRC", downloadState, setWriteResult.RequestResult), elapsedTime, downloadState));
                }

                // Tells DownloadSettingFile that no data remains.
                retval = true;
            }
            return retval;
        }

        /// <summary>
        /// Turns BitConverter output, which follows host byte order, into most-significant-first
        /// bytes. Example: on a little-endian host 0x00012000 becomes {0x00,0x01,0x20,0x00}.
        /// </summary>
        public static byte[] FromBitConverterToRevealBytes(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
            {
                return bytes.Reverse().ToArray();
            }
            return bytes;
        }

        /// <summary>
        /// Reads the regulations and the function ids and finds the first slot whose id is 1 and
        /// the first whose id is 2. It writes the start values into those slots and sends the array
        /// back with SetRegulations. A failed read returns at once with API 11 and opcode 4
        /// (regulations) or 12 (function ids). Otherwise a plain "ACK" is returned, or
        /// SetRegulations' own acknowledgement if that call failed.
        /// </summary>
        public async Task<RevealAck> StartCycle(byte target, byte productType, byte compartment, byte cycleIndex, int timeout = 2000)
        {            
            List<byte> compartments = new List<byte>();
            List<byte> functionsId = new List<byte>();
            RevealAck result = new RevealAck { MessageId = "ACK" };


            var regulationsResponse = await GetRegulationsData(target, 2000);

            // A failed read is returned at once in the result.
            if (regulationsResponse.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 4;
                result.RequestResult = regulationsResponse.RequestResult;
                return result;
            }
            // The array read from the device is patched in place and sent back, so all other slots
            // keep their current values.
            var regulations = regulationsResponse.Regulations;

            var functionIdsResponse = await GetFunctionsId(target, 2000);

            if (functionIdsResponse.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 12;
                result.RequestResult = functionIdsResponse.RequestResult;
                return result;
            }

            compartments.AddRange(functionIdsResponse.FunctionIdsInfo.CompartmentNumber);
            functionsId.AddRange(functionIdsResponse.FunctionIdsInfo.FunctionIds);

            // Function id arrays are searched by value, so the slot positions come from the device
            // rather than being fixed.
            var pauseIndex = Array.FindIndex(functionIdsResponse.FunctionIdsInfo.FunctionIds, item => item == 1);
            var functionIndex = Array.FindIndex(functionIdsResponse.FunctionIdsInfo.FunctionIds, item => item == 2);

            // StartCycle stores cycleIndex + 1 here, while PauseCycle and ResetCycle store
            // cycleIndex unchanged. Example: cycle 0 is written as 1.
            regulations[pauseIndex] = (byte)(cycleIndex + 1);
            regulations[functionIndex] = 2;
            var startCycleResult = await SetRegulations(target, productType, regulations, timeout);

            if (startCycleResult.RequestResult != RequestDataResult.READY)
            {
                result = startCycleResult;
            }

            // The 200 ms pause comes after every path that reached SetRegulations; early read
            // failures return without it.
            await Task.Delay(200);

            return result;
        }

        /// <summary>
        /// First sends the caller's regulations as they are, then reads the cycle names for the
        /// compartment. Only if cycleIndex appears among them does it call StartCycle, which reads
        /// the regulations again and writes the start values. A failed set gives opcode 5 and a
        /// failed name read opcode 13. A missing cycle also gives opcode 5, with INVALID. Example:
        /// names {0,1,3} and cycleIndex 2 return INVALID.
        /// </summary>
        public async Task<RevealAck> StartCycleWithOptions(byte target, byte productType, byte compartment, byte[] regulations, byte cycleIndex, int timeout = 2000)
        {
            RevealAck result = new RevealAck { MessageId = "ACK" };
            List<UInt16> cycleNames = new List<UInt16>();

            var startCycleResult = await SetRegulations(target, productType, regulations, timeout);

            if (startCycleResult.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 5;
                result.RequestResult = startCycleResult.RequestResult;
            }
            else
            {
                var cycleNamesResult = await GetCycleNames(target, compartment, timeout);

                if (cycleNamesResult.RequestResult != RequestDataResult.READY)
                {
                    result.API = 11;
                    result.Opcode = 13;
                    result.RequestResult = cycleNamesResult.RequestResult;
                }
                else
                {
                    cycleNames.AddRange(cycleNamesResult.CycleNamesInfo.CycleNames);

                    // cycleIndex is widened to UInt16 to match the cycle name values.
                    if (cycleNames.Contains((UInt16)cycleIndex))
                    {
                        result = await StartCycle(target, productType, compartment, cycleIndex, timeout);
                    }
                    else
                    {
                        result.API = 11;
                        result.Opcode = 5;
                        result.RequestResult = RequestDataResult.INVALID;
                    }
                }
            }
                      
            return result;
        }

        /// <summary>
        /// Same read, patch and write pattern as StartCycle: cycleIndex goes into the slot whose id
        /// is 1 and 4 into the slot whose id is 2. Product type 0 is sent. Read failures return API
        /// 11 with opcode 4 or 12.
        /// </summary>
        public async Task<RevealAck> PauseCycle(byte target, byte compartment, byte cycleIndex, int timeout = 2000)
        {
            RevealAck result = new RevealAck { MessageId = "ACK" };

            var regulationsResponse = await GetRegulationsData(target, 2000);

            if (regulationsResponse.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 4;
                result.RequestResult = regulationsResponse.RequestResult;
                return result;
            }

            var regulations = regulationsResponse.Regulations;

            var functionIdsResponse = await GetFunctionsId(target, 2000);

            if (functionIdsResponse.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 12;
                result.RequestResult = functionIdsResponse.RequestResult;
                return result;
            }

            var pauseIndex = Array.FindIndex(functionIdsResponse.FunctionIdsInfo.FunctionIds, item => item == 1);
            var functionIndex = Array.FindIndex(functionIdsResponse.FunctionIdsInfo.FunctionIds, item => item == 2);

            regulations[pauseIndex] = cycleIndex;
            regulations[functionIndex] = 4;
            var pauseCycleResult = await SetRegulations(target, 0, regulations, timeout);

            if (pauseCycleResult.RequestResult != RequestDataResult.READY)
            {
                result = pauseCycleResult;
            }


            await Task.Delay(200);

            return result;
        }

        /// <summary>
        /// Calls the older overload with cycle index 0, which goes into the slot whose id is 1.
        /// </summary>
        public async Task<RevealAck> ResetCycle(byte target, byte compartment, int timeout = 2000)
        {
            return await ResetCycle(target, compartment, 0, timeout);
        }

        /// <summary>
        /// Same pattern as PauseCycle, with 3 in the slot whose id is 2 and cycleIndex in the slot
        /// whose id is 1. Product type 0 is sent, and there is a 200 ms pause after the write.
        /// </summary>
        [Obsolete("Use Reset Cycle without cycle index.")]
        public async Task<RevealAck> ResetCycle(byte target, byte compartment, byte cycleIndex, int timeout = 2000)
        {
            RevealAck result = new RevealAck { MessageId = "ACK" };

            var regulationsResponse = await GetRegulationsData(target, 2000);

            if (regulationsResponse.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 4;
                result.RequestResult = regulationsResponse.RequestResult;
                return result;
            }

            var regulations = regulationsResponse.Regulations;

            var functionIdsResponse = await GetFunctionsId(target, 2000);

            if (functionIdsResponse.RequestResult != RequestDataResult.READY)
            {
                result.API = 11;
                result.Opcode = 12;
                result.RequestResult = functionIdsResponse.RequestResult;
                return result;
            }

            var pauseIndex = Array.FindIndex(functionIdsResponse.FunctionIdsInfo.FunctionIds, item => item == 1);
            var functionIndex = Array.FindIndex(functionIdsResponse.FunctionIdsInfo.FunctionIds, item => item == 2);

            regulations[pauseIndex] = cycleIndex;
            regulations[functionIndex] = 3;
            var resetCycleResult = await SetRegulations(target, 0, regulations, timeout);

            if (resetCycleResult.RequestResult != RequestDataResult.READY)
            {
                result = resetCycleResult;
            }

            await Task.Delay(200);

            return result;
        }
    }
}
