/*
 * Builds request packets for product nodes, sends them through revealHandler and waits for the
 * matching acknowledgements or published replies. Most methods follow one pattern: derive a
 * message id from the shared idCount counter, create a RevealAck result object, register a
 * waitable acknowledgement under the same id in a WaitableRevealMessageQueue, pack a payload into
 * a RevealPacket, then pass the result list, packet and queue to revealHandler.SetData and return
 * that same result object. GetWakeUpAckList instead broadcasts one packet and collects many
 * PublishWakeUpAckData replies through revealHandler.RequestData. SimulateHeartbeat and
 * StopHeartBeat share the cancelSimulateHeartbeat field to start and stop a background loop of
 * PublishWakeup calls.
 */
using TALVONIA.APIWaitableMessages;
using TALVONIA.OpcodesResultData;
using TALVONIA.Reveal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;
using static TALVONIA.OpcodesResultData.PublishData;

namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        #region REVEAL PUBLISHED DATA

        /// <summary>
        /// Asks for all wake up ACK frames for every NODE.
        /// If a node doesn't answer to the RevealMessage it won't be returned.
        /// </summary>
        /// <param name="ignoreNode">Allows to ignore one node from being asked for its WakeUpAck</param>
        /// <returns>The list containing the data received. If a node doesn't respond it won't be included.</returns>
        public async Task<PublishWakeUpAckData[]> GetWakeUpAckList(byte ignoreNode = 14, int timeout = 2000)
        {
            // One result object per asked node goes into this list before anything is sent.
            // RequestData gets the list and the queue together, and the final filter reads each
            // object's RequestResult, so a node that never answers stays in this list but is left
            // out of the returned array.
            List<IRevealData> results = new List<IRevealData>();
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            // Node addresses 0 to 14 are asked. With the default ignoreNode of 14 that gives 14
            // entries (nodes 0 to 13), while an ignoreNode of 15 or more skips nothing and gives
            // 15.
            for (byte i = 0; i < 15; i++)
            {
                if (i != ignoreNode)
                {
                    // The same "_NODE_i" string is passed to GetWakeUpAck below, so each expected
                    // reply and its result object share one id.
                    PublishWakeUpAckData result = new PublishWakeUpAckData() { MessageId = $"_NODE_{i}" };
                    results.Add(result);
                    var dataRequest = api001WaitableMessages.GetWakeUpAck($"_NODE_{i}", i);
                    dataMessages.AddToMessageQueue(dataRequest, false);
                }
            }

            // One packet with target 15 and an empty payload is built for all nodes rather than
            // one packet per node; the per-node waitables queued above are what tell the replies
            // apart.
            RevealPacket request = new RevealPacket((byte)1, (byte)RevealHandler.PublishWakeupAckOpcode, (byte)0, 15, true, new byte[0]);
            await revealHandler.RequestData(results, request, dataMessages, timeout);
            // Each element is cast back with as; every item added above is a PublishWakeUpAckData,
            // so none becomes null here. Only entries whose RequestResult is READY are kept, in
            // node order.
            return results.Select((i) => { return i as PublishWakeUpAckData; }).Where((i) => { return i.RequestResult == RequestDataResult.READY; }).ToArray();
        }

        /// <summary>
        /// Function to simulate the heartbeat on a virtual product.
        /// </summary>
        /// <param name="heartbeatPeriod">Period of the simulated heartbeat (ms)</param>
        /// <returns>How was the request resolved.</returns>
        public async Task<RevealAck> SimulateHeartbeat(ushort heartbeatPeriod = 2000)
        {
            // A new cancellation source replaces the field on every call, and StopHeartBeat
            // cancels whichever source is stored at that moment.
            cancelSimulateHeartbeat = new CancellationTokenSource();
            RevealAck result = new RevealAck();
            // The result is marked READY before any wakeup is published, so it only reports that
            // the loop was started, not that any node responded.
            result.RequestResult = RequestDataResult.READY;
            // The loop task is not awaited, so this method returns at once while publishing goes
            // on in the background. The lambda reads the field on every pass, so if a later call
            // replaces the source, loops started earlier also watch the new token.
            Task.Run(async () => 
            {
                // Cancellation is checked only here, so after Cancel the loop still finishes a
                // pending PublishWakeup and the delay that follows it before it exits.
                while (!cancelSimulateHeartbeat.Token.IsCancellationRequested)
                {
                    await PublishWakeup();
                    // With the default period of 2000 ms, wakeups go out about every 2 s plus
                    // however long PublishWakeup itself takes.
                    await Task.Delay(heartbeatPeriod);
                }
            });

            return await Task.FromResult(result);
        }
        /// <summary>
        /// Async function to stop the simulation of Heartbeat.
        /// </summary>
        public async Task StopHeartBeat()
        {
            await Task.Run(() => 
            {
                // The null-conditional call makes stopping before any simulation was started do
                // nothing.
                cancelSimulateHeartbeat?.Cancel();
            });
        }
        #endregion

        #region REVEAL SET DATA
        /// <summary>
        /// Convenience overload: the size byte comes from loadData.Length cast to byte, which wraps
        /// in the default unchecked context, so a 300-byte array is announced as size 44.
        /// </summary>
        public async Task<RevealAck> SetLoad(byte target, byte loadId, byte[] loadData, int timeout = 2000)
        {            
            return await SetLoad(target, loadId,(byte)loadData.Length,loadData,timeout);
        }

        public async Task<RevealAck> SetLoad(byte target, byte loadId, byte loadSize, byte[] loadData, int timeout = 2000)
        {
            // The id uses idCount before the increment below, so this request and its
            // acknowledgement share "ACKSetLoadN" and the next request gets N+1.
            string id = $"SetLoad{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            // This object is both placed in results for SetData and returned at the end, so
            // whatever SetData records in it is what the caller receives.
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            // The expected acknowledgement is registered under the same "ACK" + id string as the
            // result object so the two can be matched.
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, 1);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // Payload layout is load id, size byte, then the raw bytes; loadId 3 with data {1, 2}
            // and size 2 gives {3, 2, 1, 2}. loadSize is used as given and is not checked against
            // loadData.Length.
            List<byte> data = new List<byte>();
            data.Add(loadId);
            data.Add(loadSize);
            data.AddRange(loadData);
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.SetLoadOpcode, (byte)0, target, data.ToArray());
            // The counter moves on before SetData is awaited, so a request started while this one
            // waits already gets the next number.
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sets multiple loads.
        /// </summary>
        /// <param name="target">Target NODE .</param>
        /// <param name="loadData">Load Id, its Data and Size of the Data.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetMultipleLoads(byte target, LoadData[] loadData, int timeout = 2000)
        {
            // The id is read here, but idCount is only incremented after the GetLoadsInfo awaits
            // below, so the counter stays unchanged while those lookups run.
            string id = $"SetLoad{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.LoadData);
            WaitableRevealMessageQueue waitableMessageQueue = new WaitableRevealMessageQueue();
            waitableMessageQueue.AddToMessageQueue(messageQueue, false);

            List<byte> data = new List<byte>();

            List<LoadData> lData = loadData.ToList();
            // The ids of all requested loads are collected so the target can be asked for their
            // current info in a single GetLoadsInfo call.
            List<byte> ids = new List<byte>();
            foreach (LoadData item in lData)
            {
                ids.Add(item.LoadId);
            }

            // Each pass appends one triple of load id, size and data. The size is the DataSize
            // reported by the target, not the caller's. Example: loads id 1 with data {10} and id
            // 4 with data {20, 21}, reported sizes 1 and 2, give {1, 1, 10, 4, 2, 20, 21}.
            for (int i = 0; i < loadData.Length; i++)
            {
                // GetLoadsInfo is called again on every pass with the full id list, so n loads
                // mean n calls to GetAllLoadData before the set request goes out. Indexing by i
                // assumes one entry per id in the same order; otherwise the sizes shift or
                // IndexOutOfRangeException is thrown.
                LoadData[] loadDatas = await GetLoadsInfo(target, ids.ToArray());
                data.Add(loadData[i].LoadId);
                data.Add(loadDatas[i].DataSize);
                data.AddRange(loadData[i].Data);
            }

            // With an empty loadData array the loop never runs and the packet carries an empty
            // payload.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.SetLoadOpcode, (byte)0, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(results, request, waitableMessageQueue, timeout);
            return result as RevealAck;
        }
            
        public async Task<LoadData[]> GetLoadsInfo(byte target, byte[] loadIds)
        {

            // Every load on the target is fetched once through GetAllLoadData, and the requested
            // ids are then picked out of that list locally.
            List<LoadData> allLoads = (await GetAllLoadData(target)).LoadAllData.ToList();
            List<LoadData> result = new List<LoadData>();
    
            // aux starts as an array of loadIds.Length null entries but is replaced by the matches
            // so far on every pass, so its final length is the number of matches, not the number
            // of requested ids. With an empty loadIds, or no match at all, an empty array is
            // returned.
            LoadData[] aux = new LoadData[loadIds.Length];
            for (int i = 0; i < loadIds.Length; i++)
            {
                // Each match becomes a new LoadData with the same LoadId, DataSize and Data.
                // Results follow the order of loadIds, and an id asked twice, or held by several
                // loads, adds an entry each time.
                var matchingLoads = allLoads.Where((load) => { return load.LoadId == loadIds[i]; }).Select(load => new LoadData { LoadId = load.LoadId, DataSize = load.DataSize, Data = load.Data }).ToArray();
                result.AddRange(matchingLoads);
                aux = result.ToArray();
            }      
            
            return aux;
        }

        /// <summary>
        /// Sends the instruction to turn off all the outputs.
        /// </summary>
        /// <param name="target">Node address.</param>
        /// <param name="timeout">Timeout before request outdate.</param>
        /// <returns>Result of the operation.</returns>
        public async Task<RevealAck> SetAllLoadOff(byte target, int timeout = 2000)
        {
            // Shares the "SetLoad" id prefix with SetLoad and SetMultipleLoads, so only the
            // counter value tells their acknowledgements apart.
            string id = $"SetLoad{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);
            // The acknowledgement is registered with the same arguments SetLoad uses, since both
            // send SetLoadOpcode.
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, 1);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.SetLoadOpcode, (byte)0, target, new byte[] { 255 }); //0xFF == all loads
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Set the debug label to the target NODE.
        /// </summary>
        /// <param name="target">Target NODE .</param>
        /// <param name="debugFunctionIndex">Debug function Index.</param>
        /// <param name="label">Display message.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetDebugLabel(byte target, byte debugFunctionIndex, string label, int timeout = 2000)
        {
            // The payload is always two bytes: the function index, then the label converted to a
            // single byte.
            string id = $"SetDebuglabel{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.DebugLabelTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // Convert.ToByte on a string parses it as a number in the current culture, so "42"
            // becomes the byte 42 and a null label becomes 0, while text that is not a whole
            // number from 0 to 255 throws here, before SetData runs and before idCount is
            // incremented.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.DebugLabelOpcode, (byte)0, target, new byte[] {debugFunctionIndex,  Convert.ToByte(label) });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Set the debug variable to the target NODE.
        /// </summary>
        /// <param name="target">Target NODE.</param>
        /// <param name="debugFunctionIndex">Debug function Index.</param>
        /// <param name="varaiableValue">Value assigned to the debug variable.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetDebugVariable(byte target, byte debugFunctionIndex, byte[] varaiableValue, int timeout = 2000)
        {
            string id = $"SetDebugVariable{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.DebugVarieableTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // The payload is the function index followed by the value bytes as given; index 2 with
            // value {5, 6} gives {2, 5, 6}, and an empty value sends only the index.
            List<byte> data = new List<byte>();
            data.Add(debugFunctionIndex);
            data.AddRange(varaiableValue);

            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.DebugVariableOpcode, (byte)0, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sets an HMI object. Objects can identified by their TYPE and INDEX.
        /// </summary>
        /// <param name="target">Target NODE.</param>
        /// <param name="objectType">Object TYPE.</param>
        /// <param name="objectIndex">Object INDEX.</param>
        /// <param name="objectValue">Value to be set at the object.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetHMIObject(byte target, byte objectType, ushort objectIndex, ushort objectValue, int timeout = 2000)
        {
            string id = $"SetHMIObject{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.HmiTouchObjectTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // The payload is five bytes: type, then index and value as two bytes each.
            // BitConverter yields them in the machine's byte order, then FixEndianess is applied
            // with false as its flag, while the motor methods below pass true.
            List<byte> data = new List<byte>();
            data.Add(objectType);
            byte[] objIndex = BitConverter.GetBytes(objectIndex);
            objIndex = FixEndianess(objIndex, false);
            data.AddRange(objIndex);
            byte[] objValue = BitConverter.GetBytes(objectValue);
            objValue = FixEndianess(objValue, false);
            data.AddRange(objValue);

            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.HmiTouchObjectSetOpcode, (byte)0, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Set the command to play HMI sound.
        /// </summary>
        /// <param name="target">Target NODE .</param>
        /// <param name="soundIndex">Sound's identifier.</param>
        /// <param name="volume">Sound's volume.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> PlayHMISound(byte target, byte soundIndex, byte volume, int timeout = 2000)
        {
            string id = $"PlayHMISound{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.HmiSoundTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // Two-byte payload, sound index then volume, sent as given with no range check on
            // either value.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.HmiPlaySoundOpcode, (byte)0, target, new byte[] { soundIndex, volume });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Set Test Storage.
        /// </summary>
        /// <param name="target">Target NODE .</param>
        /// <param name="storage">? </param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetTestStorage(byte target, byte storage, int timeout = 2000)
        {
            string id = $"SetTestStorage{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);
            #pragma warning disable CS0618 // Type or member is obsolete
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.TestStorageTALVONIAAndControlHub);
            #pragma warning restore CS0618 // Type or member is obsolete

            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // The payload is the single storage byte, passed through without checks.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.TestStorageOpcode, (byte)0, target, new byte[] { storage});
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Engages again a test cycle.
        /// </summary>
        /// <param name="target">Node address.</param>
        /// <param name="testCyle">Test cycle identifier.</param>
        /// <param name="timeout">Timeout before the request is outdated.</param>
        /// <returns>Result of the operation.</returns>
        public async Task<RevealAck> EngageTestCycle(byte target, TALVONIA.OpcodesResultData.TestCycles testCycle, int timeout = 2000)
        {
            string id = $"EngageTestCycle{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.EngageTestCycleTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);
            // A zero byte always leads the payload. The enum is then cast to byte, so only its low
            // eight bits are sent if its value exceeds 255.
            byte placeholder = 0;
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.EngageTestCycleOpcode, (byte)0, target, new byte[] {placeholder, (byte)testCycle });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Starts a step of a test cycle.
        /// </summary>
        /// <param name="target">Target Node.</param>
        /// <param name="testPhaseCycle">Test cycle phase.</param>
        /// <param name="timeout">Timeout of the request.</param>
        /// <returns>Result of the request.</returns>
        public async Task<RevealAck> PhaseTestCycle(byte target, byte testPhaseCycle, int timeout = 2000)
        {
            string id = $"PhaseTestCycle{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.PhaseTestCycleTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);
            // Same layout as EngageTestCycle: a fixed zero byte, then the phase byte; the (byte)
            // cast on a byte parameter has no effect.
            byte placeholder = 0;
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.PhaseTestCycleOpcode, (byte)0, target, new byte[] { placeholder, (byte)testPhaseCycle });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sets extract load.
        /// </summary>
        /// <param name="target"Node address></param>
        /// <param name="extractLoadState">Extract load state.</param>
        /// <param name="timeout">Timeout of the request.</param>
        /// <returns>Result of the operatoin.</returns>
        public async Task<RevealAck> SetExtractLoad(byte target, byte extractLoadState, int timeout = 2000)
        {
            string id = $"SetExtractLoad{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            #pragma warning disable CS0618 // Type or member is obsolete
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.ExtractLoadTALVONIAAndControlHub);
            #pragma warning restore CS0618 // Type or member is obsolete
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);
            // One-byte payload holding the state value as given.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.ExtractLoadOpcode, (byte)0, target, new byte[] {extractLoadState });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sets extracts GIs.
        /// </summary>
        /// <param name="target"Node address></param>
        /// <param name="extractGIsState">Extract GIs state.</param>
        /// <param name="timeout">Timeout of the request.</param>
        /// <returns>Result of the operatoin.</returns>
        public async Task<RevealAck> SetExtractGIs(byte target, byte extractGIsState, int timeout = 2000)
        {
            string id = $"SetExtractGIs{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            #pragma warning disable CS0618 // Type or member is obsolete
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.ExtractGisTALVONIAAndControlHub);
            #pragma warning restore CS0618 // Type or member is obsolete
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // One-byte payload holding the state value as given; the acknowledgement and packet
            // use their own opcodes, separate from SetExtractLoad's.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.ExtractGIsOpcode, (byte)0, target, new byte[] { extractGIsState });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Call a debug function on the target product.
        /// </summary>
        public async Task<RevealAck> CallDebugFunction(byte target, byte debugFunctionIndex, int timeout = 2000)
        {
            string id = $"CallDebugFunction{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.DebugfunctionTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);
            // The payload is just the function index, with no other arguments for the function.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.CallDebbugFunctionOpcode, (byte)0, target, new byte[] { debugFunctionIndex });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Jump to step.
        /// </summary>
        public async Task<RevealAck> JumpToStep(byte target, byte compartment, byte testCycleStep, int timeout = 2000)
        {
            string id = $"JumpToStep{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, DataNotificationOpcodes.JumpToStepTALVONIAAndControlHub);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // Two-byte payload, compartment first and step second.
            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.JumpToStep, (byte)0, target, new byte[] { compartment, testCycleStep });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Starts the motor.
        /// </summary>
        /// <param name="target"> Target NODE.</param>
        /// <param name="velocity">Signal velocity.</param>
        /// <param name="acceleration">Signal accelaration.</param>
        /// <param name="timeout"> Resquest timeout. By default equals 2 seconds</param>
        /// <returns> Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> StartMotorLoad(byte target, short velocity, ushort acceleration, ushort options, int timeout = 2000)
        {
            // Load id 0 and mode byte 6 are fixed, so this is a SetLoadOpcode request whose
            // payload is always eight bytes: load id, mode, then velocity, acceleration and
            // options at two bytes each.
            byte loadId = 0;
            byte mode = 6;
            string id = $"StartMotor{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            // The acknowledgement is keyed to SetLoadOpcode, the same opcode the packet carries,
            // not to a DataNotificationOpcodes member.
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, (byte)RevealHandler.SetLoadOpcode);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            List<byte> data = new List<byte>();
            data.Add(loadId);
            data.Add(mode);
            // velocity is a signed short, so a negative value such as -1 is packed as its two's
            // complement bytes 0xFF 0xFF.
            byte[] velo = BitConverter.GetBytes(velocity);
            // The motor fields pass true to FixEndianess, where SetHMIObject passes false.
            velo = FixEndianess(velo, true);
            data.AddRange(velo);
            byte[] accel = BitConverter.GetBytes(acceleration);
            accel = FixEndianess(accel, true);
            data.AddRange(accel);
            byte[] opt = BitConverter.GetBytes(options);
            opt = FixEndianess(opt, true);
            data.AddRange(opt);

            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.SetLoadOpcode, (byte)0, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Stops the motor.
        /// </summary>
        /// <param name="target"> Target NODE.</param>
        /// <param name="decelerationRate">Signal decelaration.</param>
        /// <param name="timeout">Resquest timeout. By default equals 2 seconds</param>
        /// <returns> Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> StopMotorLoad(byte target, ushort decelerationRate, int timeout = 2000)
        {
            // Load id 0 and mode byte 2 are fixed, giving a four-byte payload: load id, mode, then
            // the two deceleration bytes.
            byte loadId = 0;
            byte mode = 2;
            string id = $"StopMotor{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 5, (byte)RevealHandler.SetLoadOpcode);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            List<byte> data = new List<byte>();
            data.Add(loadId);
            data.Add(mode);
            byte[] velo = BitConverter.GetBytes(decelerationRate);
            velo = FixEndianess(velo, true);
            data.AddRange(velo);

            RevealPacket request = new RevealPacket((byte)ProductType.AncillaryModule, (byte)RevealHandler.SetLoadOpcode, (byte)0, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sets the system mode.
        /// </summary>
        /// <param name="target">Target NODE .</param>
        /// <param name="mode">Mode.</param>
        /// <param name="subMode">SubMode.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetSystemMode(byte target, EnumModeType mode, EnumSubModeType subMode, int timeout = 2000)
        {
            string id = $"SetSystemMode{idCount}";
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            // Every DishWasher request in this file registers its acknowledgement with 11, and
            // every AncillaryModule request with 5.
            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 11, (byte)RevealHandler.SetApplicationMode);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            // Both enums are cast to byte, giving a two-byte payload of mode then sub-mode.
            RevealPacket request = new RevealPacket((byte)ProductType.DishWasher, (byte)RevealHandler.SetApplicationMode, (byte)0, target, new byte[] { (byte)mode, (byte)subMode });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sets regulations.
        /// </summary>
        /// <param name="target">Target NODE.</param>
        /// <param name="regulations">THE regulation</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetRegulations(byte target, byte productType, byte[] regulations, int timeout = 2000)
        {
            string id = $"SetRegulations{idCount}";
            // The productType parameter goes into the payload as its first byte, while the
            // packet's own product type stays DishWasher whatever is passed; productType 2 with
            // regulations {7, 8} gives {2, 7, 8}.
            List<byte> data = new List<byte>();
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 11, (byte)RevealHandler.SetConfigurationOpcode);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);
            data.Add(productType);
            data.AddRange(regulations);

            RevealPacket request = new RevealPacket((byte)ProductType.DishWasher, (byte)RevealHandler.SetConfigurationOpcode, (byte)0, target, data.ToArray());
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }

        /// <summary>
        /// Sends a heartbeat to the product.
        /// If no heartbeat is sent after 5s the product goes to safe mode.
        /// </summary>
        /// <param name="target">Target NODE.</param>
        /// <param name="timeout">Request timeout. By default equals 2 seconds.</param>
        /// <returns>Returns the result of the RevealRequest</returns>
        public async Task<RevealAck> SetHeartBeat(byte target, int timeout = 2000)
        {
            string id = $"SetHeartBeat{idCount}";
            // The payload is always the single fixed byte 0xAA; target only picks which node
            // receives it.
            byte data = 0xAA;
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck() { MessageId = "ACK" + id };
            results.Add(result);

            var messageQueue = api001WaitableMessages.RevealAck("ACK" + id, 11, (byte)RevealHandler.HeartbeatOpcode);
            WaitableRevealMessageQueue dataMessages = new WaitableRevealMessageQueue();
            dataMessages.AddToMessageQueue(messageQueue, false);

            RevealPacket request = new RevealPacket((byte)ProductType.DishWasher, (byte)RevealHandler.HeartbeatOpcode, (byte)0, target, new byte[] { data });
            idCount++;
            await revealHandler.SetData(results, request, dataMessages, timeout);
            return result as RevealAck;
        }
        #endregion
    }
}
