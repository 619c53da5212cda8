/*
 * Sends command packets to a target address through revealHandler and waits for the matching
 * replies. It covers five kinds of request: putting a target into and out of external PC control
 * with a background heartbeat, writing static data records and committing them, streaming
 * safety-relevant condition messages, flash erase and write, and reset and low-power requests.
 * Most requests follow one pattern: build a per-call id from the shared idCount counter, create a
 * result object whose MessageId matches a waitable message placed in a queue, build a RevealPacket
 * from an API byte, an opcode, source 0 and the target, then hand all of it to SetData or
 * RequestData with a timeout. The public static-data setters with an autoStore flag wrap private
 * builders and follow a READY write with StoreStaticData. Background work keeps state in class
 * fields: the heartbeat loop is stopped through cancelPCControl, and the safety loops live per
 * target in srConditionsTasks, which each new setup stops first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;
using ZalreLin.Utilities;

namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        #region Methods

        #region API_001
        /// <summary>
        /// Engages external control in two mode requests, then starts a heartbeat loop that runs
        /// until DisablePCControl cancels it. The returned ack is the one from the last mode
        /// request that was made.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> EnablePCControl(byte target, ushort heartbeatPeriod = 1000, int timeout = 2000)
        {
            // The new token source is stored in the field so that DisablePCControl can cancel the
            // heartbeat loop started below.
            cancelPCControl = new System.Threading.CancellationTokenSource();
            OpcodesResultData.RevealAck result = new OpcodesResultData.RevealAck();
            result.MessageId = "ACK";
            // The first step requests the ENTERING sub-mode and the second requests ENGAGED, with
            // a 50 ms pause between them. If either step is not READY, that ack is returned at
            // once and no heartbeat is started.
            result = await SetSystemMode(target, OpcodesResultData.EnumModeType.MODE_NORMAL, OpcodesResultData.EnumSubModeType.SUBMODE_NORMAL_EXT_CONTROL_ENTERING, timeout);
            if (result.RequestResult != Reveal.RequestDataResult.READY)
            {
                return result;
            }
            await Task.Delay(50);
            result = await SetSystemMode(target, OpcodesResultData.EnumModeType.MODE_NORMAL, OpcodesResultData.EnumSubModeType.SUBMODE_NORMAL_EXT_CONTROL_ENGAGED, timeout);
            if (result.RequestResult != Reveal.RequestDataResult.READY)
            {
                return result;
            }
            // The task is not awaited, so the method returns as soon as control is engaged. Each
            // heartbeat uses a fixed 2000 ms timeout whatever the timeout argument is, and its
            // result is ignored. The loop ends only through the token check, which sits at the top
            // of each pass, so a heartbeat already in progress still finishes after cancellation.
            Task.Run(async () => {
                while (!cancelPCControl.Token.IsCancellationRequested)
                {
                    await SetHeartBeat(target, 2000);
                    await Task.Delay(heartbeatPeriod);
                }
            });
            return result;
        }

        /// <summary>
        /// Stops the heartbeat first and then returns the target to the supervisor sub-mode. The
        /// returned ack is that of the mode request.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> DisablePCControl(byte target, int timeout = 2000)
        {
            OpcodesResultData.RevealAck result = new OpcodesResultData.RevealAck();
            result.MessageId = "ACK";
            // The null-conditional makes this a no-op when EnablePCControl has never been called.
            cancelPCControl?.Cancel();
            return await SetSystemMode(target, OpcodesResultData.EnumModeType.MODE_NORMAL, OpcodesResultData.EnumSubModeType.SUBMODE_NORMAL_SUPERVISOR, timeout);
        }


        #endregion
        #region API_003

        /// <summary>
        /// Writes the appliance record. If the write is READY and autoStore is true, it then
        /// commits with StoreStaticData, which uses a fixed 2000 ms timeout. The store ack is
        /// discarded, so callers always get the ack of the data write.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetApplianceData(byte target, string modelNumber, string serialNumber, byte numberOfBoards, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await ApplianceData(target, modelNumber, serialNumber, numberOfBoards, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }

        }
        /// <summary>
        /// Builds and sends the 41-byte appliance payload on API 0x13, opcode 0x02, and waits for
        /// the matching ACK.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> ApplianceData(byte target, string modelNumber, string serialNumber, byte numberOfBoards, int timeout = 2000)
        {
            // The id embeds the current idCount, so the waited-for ACK id ("ACK" + id) is unique
            // per request while the counter keeps rising.
            string id = "SetApplianceData" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x02);
            MessageQueue.AddToMessageQueue(message, false);
            // The layout is model in bytes 0-19, serial in bytes 20-39 and the board count in byte
            // 40. Padding uses '\0' on the right, so "AB" becomes "AB" followed by 18 zero bytes.
            // PadRight never truncates, so the fixed offsets hold only for strings of at most 20
            // single-byte characters.
            modelNumber = modelNumber.PadRight(20, '\0');
            serialNumber = serialNumber.PadRight(20, '\0');
            List<byte> data = new List<byte>(Encoding.UTF8.GetBytes(modelNumber));
            List<byte> dataSerialNumber = new List<byte>(Encoding.UTF8.GetBytes(serialNumber));
            // Inserting at 20 and 40 works only because the model bytes already fill exactly 20
            // bytes and the two strings together fill exactly 40.
            data.InsertRange(20, dataSerialNumber);
            data.Insert(40, numberOfBoards);
            RevealPacket command = new RevealPacket(0x13, 0x02, 0x00, target, data.ToArray());
            // The counter is bumped before awaiting, so the next request builds a different id
            // even if this one is still pending.
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            // ret is the same instance placed in RetData and is returned after SetData completes.
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Writes one board record and commits it with StoreStaticData only when the write is READY
        /// and autoStore is true. The ack of the board write is returned either way.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetBoardData(byte target, byte boardIndex, string boardPartNumber, string boardRevision, string boardSerialNumber, byte boardReplacment, byte boardNumberOfProjects, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await BoardData(target, boardIndex, boardPartNumber, boardRevision, boardSerialNumber, boardReplacment, boardNumberOfProjects, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Builds the 45-byte board payload for API 0x13, opcode 0x04: index at 0, part number at
        /// 1-20, revision at 21-22, serial at 23-42, replacement flag at 43 and project count at
        /// 44.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> BoardData(byte target, byte boardIndex, string boardPartNumber, string boardRevision, string boardSerialNumber, byte boardReplacment, byte boardNumberOfProjects, int timeout = 2000)
        {
            string id = "SetBoardData" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x04);
            MessageQueue.AddToMessageQueue(message, false);
            // The text fields are left-padded with the character '0', not a zero byte, so revision
            // "A" is sent as "0A". Values already longer than their field are not cut, which would
            // shift every later offset.
            boardPartNumber = boardPartNumber.PadLeft(20, '0');
            boardSerialNumber = boardSerialNumber.PadLeft(20, '0');
            boardRevision = boardRevision.PadLeft(2, '0');
            List<byte> data = new List<byte>();
            data.Add(boardIndex);
            data.InsertRange(1, Encoding.UTF8.GetBytes(boardPartNumber));
            data.InsertRange(21, Encoding.UTF8.GetBytes(boardRevision));
            data.InsertRange(23, Encoding.UTF8.GetBytes(boardSerialNumber));
            data.Insert(43, boardReplacment);
            data.Insert(44, boardNumberOfProjects);
            RevealPacket command = new RevealPacket(0x13, 0x04, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Writes the service-test record on API 0x13, opcode 0x07. Unlike the other static-data
        /// setters it has no autoStore step, so the caller must call StoreStaticData separately.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetServiceData(byte target, byte serviceTesterId, string serviceTesterVersion, string serviceTestDate, string serviceTestAge, string serviceTestDuration, string serviceTestResult, int timeout = 2000)
        {
            string id = "SetSericeData" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x07);
            MessageQueue.AddToMessageQueue(message, false);
            // The fields are left-padded with '0' to fixed widths that give a 24-byte layout:
            // tester id at 0, version at 1-3, date at 4-11, age at 12-15, duration at 16-17 and
            // result at 18-23.
            serviceTesterVersion = serviceTesterVersion.PadLeft(3, '0');
            serviceTestDate = serviceTestDate.PadLeft(8, '0');
            serviceTestAge = serviceTestAge.PadLeft(4, '0');
            serviceTestDuration = serviceTestDuration.PadLeft(2, '0');
            serviceTestResult = serviceTestResult.PadLeft(6, '0');
            List<byte> data = new List<byte>();
            data.Add(serviceTesterId);
            data.InsertRange(1, Encoding.UTF8.GetBytes(serviceTesterVersion));
            data.InsertRange(4, Encoding.UTF8.GetBytes(serviceTestDate));
            data.InsertRange(12, Encoding.UTF8.GetBytes(serviceTestAge));
            data.InsertRange(16, Encoding.UTF8.GetBytes(serviceTestDuration));
            data.InsertRange(18, Encoding.UTF8.GetBytes(serviceTestResult));
            RevealPacket command = new RevealPacket(0x13, 0x07, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }

        /// <summary>
        /// Writes one FVT record and commits it when the write is READY and autoStore is true. It
        /// returns the ack of the FVT write.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetFVTData(byte target, byte fvtIndex, byte fvtId, byte[] fvtTesterVersion, string fvtTestDate, byte[] fvtTestResult, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await FVTData(target, fvtIndex, fvtId, fvtTesterVersion, fvtTestDate, fvtTestResult, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Builds the 29-byte FVT payload for API 0x13, opcode 0x09: index, id, 3-byte version at
        /// 2-4, 8-character date at 5-12 and 16-byte result at 13-28.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> FVTData(byte target, byte fvtIndex, byte fvtId, byte[] fvtTesterVersion, string fvtTestDate, byte[] fvtTestResult, int timeout = 2000)
        {
            string id = "SetFVTData" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x09);
            MessageQueue.AddToMessageQueue(message, false);
            List<byte> data = new List<byte>();
            data.Add(fvtIndex); //index
            data.Add(fvtId);//fvtId
            // The version is right-aligned into 3 zero-filled bytes, so {1,2} becomes {0,1,2}. A
            // version longer than 3 bytes gives a negative offset and BlockCopy throws.
            byte[] fvttestversionbyte = new byte[3];
            int offset = fvttestversionbyte.Length - fvtTesterVersion.Length;
            Buffer.BlockCopy(fvtTesterVersion, 0, fvttestversionbyte, offset, fvtTesterVersion.Length);
            data.AddRange(fvttestversionbyte);//fvtTesterVersion
            fvtTestDate = fvtTestDate.PadLeft(8, '0');
            data.InsertRange(5, Encoding.UTF8.GetBytes(fvtTestDate));//fvtDate                    
            // The result is right-aligned the same way into 16 bytes, so it must be at most 16
            // bytes long.
            byte[] testResultbytes = new byte[16];
            offset = testResultbytes.Length - fvtTestResult.Length;
            Buffer.BlockCopy(fvtTestResult, 0, testResultbytes, offset, fvtTestResult.Length);
            data.InsertRange(13, testResultbytes);//fvtResult
            RevealPacket command = new RevealPacket(0x13, 0x09, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Writes an FVT result together with its mask, then commits when the write is READY and
        /// autoStore is true.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetFVTDataBytes(byte target, byte fvtIndex, string fvtTestResult, string fvtTestResultMask, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await FVTDataBytes(target, fvtIndex, fvtTestResult, fvtTestResultMask, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Builds the 33-byte payload for API 0x13, opcode 0x10: index at 0, a 16-character result
        /// at 1-16 and a 16-character mask at 17-32. Both strings are left-padded with '0', so
        /// "101" becomes thirteen '0' characters followed by "101".
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> FVTDataBytes(byte target, byte fvtIndex, string fvtTestResult, string fvtTestResultMask, int timeout = 2000)
        {
            string id = "SetFVTDataBytes" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x10);
            MessageQueue.AddToMessageQueue(message, false);
            fvtTestResult = fvtTestResult.PadLeft(16, '0');
            fvtTestResultMask = fvtTestResultMask.PadLeft(16, '0');
            List<byte> data = new List<byte>();
            data.Add(fvtIndex); //index
            data.InsertRange(1, Encoding.UTF8.GetBytes(fvtTestResult));
            data.InsertRange(data.Count, Encoding.UTF8.GetBytes(fvtTestResultMask));
            RevealPacket command = new RevealPacket(0x13, 0x10, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Writes one calibration block and commits it when the write is READY and autoStore is
        /// true.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetCalibrationData(byte target, byte calibrationId, byte[] calibrationData, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await CalibrationData(target, calibrationId, calibrationData, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Sends the calibration id followed by the raw bytes unchanged on API 0x13, opcode 0x0E,
        /// so the payload length is 1 plus calibrationData.Length.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> CalibrationData(byte target, byte calibrationId, byte[] calibrationData, int timeout = 2000)
        {
            string id = "SetCalibrationData" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x0E);
            MessageQueue.AddToMessageQueue(message, false);
            List<byte> data = new List<byte>();
            data.Add(calibrationId); //index
            data.AddRange(calibrationData);
            RevealPacket command = new RevealPacket(0x13, 0x0E, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Writes one EOL record and commits it when the write is READY and autoStore is true. The
        /// eolId argument is passed on as the tester id.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetEOLData(byte target, byte eolIndex, byte eolId, byte[] eolTesterVersion, string eolTestDate, byte[] eolTestResult, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await EOLData(target, eolIndex, eolId, eolTesterVersion, eolTestDate, eolTestResult, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Builds the EOL payload for API 0x13, opcode 0x0C using the same offsets as the FVT
        /// record, but nothing here is padded.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> EOLData(byte target, byte eolIndex, byte eolTesterId, byte[] eolTesterVersion, string eolTestDate, byte[] eolTestResult, int timeout = 2000)
        {
            string id = "SetEOLData" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x0C);
            MessageQueue.AddToMessageQueue(message, false);
            List<byte> data = new List<byte>();
            data.Add(eolIndex); //index
            data.Add(eolTesterId);//eolTesterId
            // The fixed insert offsets 5 and 13 line up only if the version is exactly 3 bytes and
            // the date is exactly 8 characters. A shorter version leaves fewer than 5 bytes, and
            // InsertRange then throws.
            data.AddRange(eolTesterVersion);//eolTesterVersion
            data.InsertRange(5, Encoding.UTF8.GetBytes(eolTestDate));//eolDate            
            data.InsertRange(13, eolTestResult);//eolResult
            RevealPacket command = new RevealPacket(0x13, 0x0C, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Writes an EOL result and its mask, then commits when the write is READY and autoStore is
        /// true.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetEOLDataBytes(byte target, byte eolIndex, string eolTestResult, string eolTestResultMask, int timeout = 2000, bool autoStore = true)
        {
            OpcodesResultData.RevealAck result = await EOLDataBytes(target, eolIndex, eolTestResult, eolTestResultMask, timeout);
            if (result.RequestResult == Reveal.RequestDataResult.READY & autoStore)
            {
                await StoreStaticData(target, 2000);
                return result;
            }
            else
            {
                return result;
            }
        }
        /// <summary>
        /// Uses the same 33-byte index, result and mask layout as FVTDataBytes, with '0'
        /// left-padding, but on opcode 0x0D.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> EOLDataBytes(byte target, byte eolIndex, string eolTestResult, string eolTestResultMask, int timeout = 2000)
        {
            string id = "SetEOLDataBytes" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x0D);
            MessageQueue.AddToMessageQueue(message, false);
            eolTestResult = eolTestResult.PadLeft(16, '0');
            eolTestResultMask = eolTestResultMask.PadLeft(16, '0');
            List<byte> data = new List<byte>();
            data.Add(eolIndex); //index
            data.InsertRange(1, Encoding.UTF8.GetBytes(eolTestResult));
            data.InsertRange(data.Count, Encoding.UTF8.GetBytes(eolTestResultMask));
            RevealPacket command = new RevealPacket(0x13, 0x0D, 0x00, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Sends API 0x13, opcode 0x1F with an empty payload and waits for its ACK. The autoStore
        /// wrappers call this after a READY write.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> StoreStaticData(byte target, int timeout = 2000)
        {
            string id = "StoreStaticdata" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x13, 0x1F);
            MessageQueue.AddToMessageQueue(message, false);
            RevealPacket command = new RevealPacket(0x13, 0x1F, 0x00, target, new byte[] { });
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        #endregion
        #region API_005
        /// <summary>
        /// Stops any running stream for the target and reuses or creates its CancellationTask. It
        /// then sends a setup burst of messages spaced offset ms apart and, if every one is READY,
        /// starts a periodic loop. The returned ack is that of the last setup message; failures
        /// inside the loop only end the loop.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetSafetyRelevantConditions(byte target, byte sourceAddress, byte opcode, byte dataSize, byte[] data, int period = 2000, int offset = 150, int timeout = 2000)
        {
            await StopSRConditions(target);
            if (!srConditionsTasks.ContainsKey(target))
            {
                CancellationTask cancellationTask = new CancellationTask();
                srConditionsTasks.Add(target, cancellationTask);
            }
            CancellationTask srConditionsTask = srConditionsTasks[target];
            byte sequenceValue = 0;
            byte source = sourceAddress;
            // With the defaults this gives 2000 - 2 * 150 = 1700 ms between periodic messages.
            int nextMessagePeriod = period - 2 * offset;
            OpcodesResultData.RevealAck result = new TALVONIA.OpcodesResultData.RevealAck();
            // Rejecting zero here also protects the division just below.
            if (dataSize == 0)
            {
                result.RequestResult = Reveal.RequestDataResult.UNSUP_INVALID_PARAM;
                return result;
            }
            // The division is an integer division, so leftover bytes are ignored. For example, 10
            // bytes with dataSize 4 give 2 messages. Data shorter than dataSize gives 0 messages:
            // the burst is skipped and the periodic loop starts at position 0.
            int numberOfMessages = data.Length / dataSize;
            byte nextDataPosition = 0;
            for (int i = 0; i < numberOfMessages; i++)
            {
                try
                {
                    await Task.Delay(offset, srConditionsTask.TokenSource.Token);//Handles the offset between messages of the first setup
                    // The position stays at 0 for messages 0 and 1, then advances by dataSize.
                    // With dataSize 4 and 12 bytes, the burst sends positions 0, 0 and 4, and the
                    // periodic loop keeps resending position 4.
                    if (i > 1)//First and second message has the appliance safety maxNominal, minNominal that is why it has to be the same data.
                    {
                        nextDataPosition = (byte)(nextDataPosition + dataSize);
                    }
                    result = await SendSRCommand(sequenceValue, target, source, opcode, dataSize, data, nextDataPosition, timeout);
                    sequenceValue++;
                }
                catch (OperationCanceledException)
                {
                    result.RequestResult = TALVONIA.Reveal.RequestDataResult.CANCELLED;
                    return result;
                }
                if (result.RequestResult != Reveal.RequestDataResult.READY)
                {
                    return result;
                }
            }
            // The loop shares sequenceValue and the other locals with the burst, so the sequence
            // continues from the burst count. It ends on the first non-READY result, and
            // cancellation during the delay also ends it.
            srConditionsTask.Run(async () =>
            {
                while (!srConditionsTask.TokenSource.IsCancellationRequested)
                {
                    await Task.Delay(nextMessagePeriod, srConditionsTask.TokenSource.Token);
                    // Values below 254 pass through unchanged and 254 becomes 1. After 253 the
                    // next message is therefore 1: 254 is never sent, and 0 appears only on the
                    // first burst message.
                    sequenceValue = (sequenceValue < 254) ? sequenceValue : (byte)0x01;
                    result = await SendSRCommand(sequenceValue, target, source, opcode, dataSize, data, nextDataPosition, timeout);
                    sequenceValue++;
                    if (result.RequestResult != Reveal.RequestDataResult.READY)
                    {
                        return;
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Builds the slot as sequence, source, target, then up to dataSize data bytes taken from
        /// nextDataPosition, and appends a CRC-8 over all of them with 0xFF as the seed. With
        /// dataSize 4 the slot is 3 + 4 + 1 = 8 bytes. Take returns fewer bytes if the data runs
        /// out.
        /// </summary>
        private async Task<OpcodesResultData.RevealAck> SendSRCommand(byte seq, byte target, byte source, byte opcode, byte dataSize, byte[] data, byte nextDataPosition, int timeout)
        {
            List<byte> slot = new List<byte>();
            byte previousCRC = 0xFF;
            slot.Add(seq);
            slot.Add(source);
            slot.Add(target);
            slot.AddRange(data.Skip(nextDataPosition).Take(dataSize).ToArray());
            for (int i = 0; i < slot.Count; i++)
            {
                previousCRC = Crc8.FastCRCUpdate(previousCRC, slot[i]);
            }
            slot.Add(previousCRC);
            // The slot goes on API 0x14 with the caller's opcode and source through SendMessage,
            // not through a waitable queue.
            RevealPacket command = new RevealPacket(0x14, opcode, source, target, true, slot.ToArray());
            return await revealHandler.SendMessage(command, timeout);
        }

        /// <summary>
        /// Cancels and awaits the target's task if one exists. The dictionary entry is kept, so
        /// SetSafetyRelevantConditions reuses it.
        /// </summary>
        public async Task StopSRConditions(byte target)
        {
            if (srConditionsTasks.ContainsKey(target))
            {
                await srConditionsTasks[target].Cancel(true);
            }
        }

        #endregion
        #region API_007
        /// <summary>
        /// Sends the address range bytes unchanged on API 0x07, opcode 0x0F and waits for the ACK.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetEraseFlash(byte target, byte[] addressRange, int timeout = 2000)
        {
            string id = "SetEraseFlash" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x07, 0x0F);
            MessageQueue.AddToMessageQueue(message, false);
            RevealPacket command = new RevealPacket(0x07, 0x0F, 0x00, target, addressRange);
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Sends on API 0x07, opcode 0x10 through RequestData. Instead of an ACK it waits for a
        /// FlashProcessDone message tied to this id and returns that typed result.
        /// </summary>
        public async Task<OpcodesResultData.FlashProcessDone> SetWriteFlash(byte target, byte[] addressRange, int timeout = 2000)
        {
            string id = "SetWriteFlash" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            OpcodesResultData.FlashProcessDone ret = new OpcodesResultData.FlashProcessDone() { MessageId = "FlashProcessDone" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api007WaitableMessages.FlashProcessDone("FlashProcessDone" + id, 0x10);
            MessageQueue.AddToMessageQueue(message, false);
            RevealPacket command = new RevealPacket(0x07, 0x10, 0x00, target, addressRange);
            idCount++;
            await revealHandler.RequestData(RetData, command, MessageQueue, timeout);
            return ret;
        }
        #endregion
        #region API_009

        /// <summary>
        /// Queues the ACK wait and, when waitForReset is true, also a reset-publish wait in the
        /// same queue before sending API 0x09, opcode 0x01.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> SetForceReset(byte target, int millisecondsTimeout, OpcodesResultData.ResetMode resetMode, bool waitForReset = false, int timeout = 2000)
        {
            string id = "SetForceReset" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x09, 0x01);
            MessageQueue.AddToMessageQueue(message, false);
            if (waitForReset)
            {
                message = api009WaitableMessages.GetPublishResetMessage("RESET" + id);
                MessageQueue.AddToMessageQueue(message, false);
            }
            // BitConverter uses host byte order, so reversing gives high byte first on
            // little-endian hosts: 1000 = 0x03E8 becomes {0x03, 0xE8}. The ushort cast keeps only
            // the low 16 bits, so 70000 is sent as 4464.
            byte[] time = BitConverter.GetBytes((ushort)millisecondsTimeout).Reverse().ToArray();
            // The payload is 3 bytes: the two time bytes followed by the reset mode as one byte.
            RevealPacket command = new RevealPacket(0x09, 0x01, 0x00, target, new byte[] { time[0], time[1], ((byte)resetMode) });
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        /// <summary>
        /// Converts the sleep time into units of 25 and sends them on API 0x09, opcode 0x03 as two
        /// bytes, GetHigherByte first and then GetLowerByte.
        /// </summary>
        public async Task<OpcodesResultData.RevealAck> RequestLowPowerMode(byte target, uint sleepTimer, int timeout = 2000)
        {
            string id = "RequestLowPowerMode" + idCount;
            List<Reveal.IRevealData> RetData = new List<Reveal.IRevealData>();
            Reveal.IRevealData ret = new OpcodesResultData.RevealAck() { MessageId = "ACK" + id };
            RetData.Add(ret);
            Reveal.WaitableRevealMessageQueue MessageQueue = new Reveal.WaitableRevealMessageQueue();
            Reveal.WaitableRevealMessage message = api001WaitableMessages.RevealAck("ACK" + id, 0x09, 0x03);
            MessageQueue.AddToMessageQueue(message, false);
            // The division truncates, so 1000 becomes 40 (0x0028) and 1010 also becomes 40. The
            // ushort cast keeps the low 16 bits, so 2,000,000 / 25 = 80000 is sent as 14464.
            ushort sleepCycles = (ushort)(sleepTimer / 25);
            RevealPacket command = new RevealPacket(0x09, 0x03, 0x00, target, new byte[] { sleepCycles.GetHigherByte(), sleepCycles.GetLowerByte() });
            idCount++;
            await revealHandler.SetData(RetData, command, MessageQueue, timeout);
            return ret as OpcodesResultData.RevealAck;
        }
        #endregion
        #endregion
    }
}
