/*
 * Exchanges Reveal packets with an IDevice: a background loop pulls incoming messages, turns each
 * ExtendedSimplePeltarenPacket into a RevealPacket and releases every registered
 * WaitableRevealMessageQueue whose pattern it matches, optionally sending an automatic
 * acknowledgement. The request methods register a queue under waitableSingleMessageHandle before
 * sending anything, block on it with a timeout, copy the matched packets and the ack status into
 * IRevealData results, and then unregister it. A non-feedback request also gets an expected
 * acknowledgement (API 1, opcode 1, payload of result, API and opcode) added to its wait. A
 * separate internal queue lets callers add expectations one at a time and collect them all later.
 * Dispose stops and joins the receive loop.
 */
using TALVONIA.APIWaitableMessages;
using TALVONIA.OpcodesResultData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZalreLin;
using ZalreLin.Packets;
using ZalreLin.Utilities.Logger;

namespace TALVONIA.Reveal
{
    public class RevealHandler : IDisposable, IMessageHandler
    {
        /// <summary>
        /// Byte values of opcodes from three opcode enums, exposed as constants so callers can
        /// build and match packets without the enum types.
        /// </summary>
        public const byte PublishWakeupAckOpcode = (byte)OPCODES_API001.PUBLISH_ACK_WAKEUP;
        public const byte SetLoadOpcode = (byte)OPCODES_API005.SET_LOAD;
        public const byte CallDebbugFunctionOpcode = (byte)OPCODES_API005.CALL_DEBUG_FUNCTION;
        public const byte DebugLabelOpcode = (byte)OPCODES_API005.DEBUG_LABEL;
        public const byte DebugVariableOpcode = (byte)OPCODES_API005.SET_DEBUG_VARIABLE;
        public const byte HmiTouchObjectSetOpcode = (byte)OPCODES_API005.HMI_SET_OBJECT;
        public const byte HmiPlaySoundOpcode = (byte)OPCODES_API005.HMI_PLAY_SOUND;
        public const byte TestStorageOpcode = (byte)OPCODES_API005.SET_TEST_STORAGE;
        public const byte EngageTestCycleOpcode = (byte)OPCODES_API005.ENGAGE_TEST_CYCLE;
        public const byte PhaseTestCycleOpcode = (byte)OPCODES_API005.PHASE_TEST_CYCLE;
        public const byte ExtractLoadOpcode = (byte)OPCODES_API005.EXTRACT_LOADS;
        public const byte ExtractGIsOpcode = (byte)OPCODES_API005.EXTRACT_GIS;
        public const byte JumpToStep = (byte)OPCODES_API005.JUMP_STEP;
        public const byte SetConfigurationOpcode = (byte)OPCODES_API011.SET_REGULATIONS;
        public const byte SetApplicationMode = (byte)OPCODES_API011.SET_MODE;
        public const byte HeartbeatOpcode = (byte)OPCODES_API011.MODE_HEARTBEAT;

        private IDevice device;
        private CancellationTokenSource cancelGetMessages;
        private bool isRunning;
        private ILogger logger;
        /// <summary>
        /// Optional; every log call goes through a null check, so leaving the logger unset silences
        /// logging.
        /// </summary>
        public void SetLogger(ILogger logger)
        {
            this.logger = logger;
        }
        private Task rxTask;
        /// <summary>
        /// Lock that guards waitableMessageQueueQueue and the internal queue's contents, because
        /// the receive thread walks that list while request methods add and remove queues.
        /// </summary>
        private object waitableSingleMessageHandle = new object();
        /// <summary>
        /// Every queue currently waiting for packets; ParseMessage checks each incoming packet
        /// against all of them.
        /// </summary>
        private List<WaitableRevealMessageQueue> waitableMessageQueueQueue = new List<WaitableRevealMessageQueue>();
        /// <summary>
        /// Shared queue filled by AddToWaitMessageQueue and drained by WaitMessageQueue or
        /// ClearWaitMessageQueue; it sits in waitableMessageQueueQueue only while it holds entries.
        /// </summary>
        private WaitableRevealMessageQueue internalWaitableMessageQueue = new WaitableRevealMessageQueue();
        private int idCount = 0;
        /// <summary>
        /// Wraps instead of overflowing: when idCount is int.MaxValue the getter returns 0, so
        /// IdCount++ yields id 0 and stores 1, and generated ids restart from 0.
        /// </summary>
        private int IdCount { get => idCount == int.MaxValue ? 0 : idCount; set => idCount = value; }
        /// <summary>
        /// API numbers and opcodes that must not be auto-acknowledged; replaced as a whole by
        /// SetEnableAutoAcknowledge.
        /// </summary>
        internal List<byte> AutoAckAPIs { get; set; } = new List<byte>();
        internal List<byte> AutoAckOpcodes { get; set; } = new List<byte>();
        /// <summary>
        /// With disableGetMessage set no receive loop runs, so nothing reaches the waiting queues
        /// unless ParseMessage is called from outside.
        /// </summary>
        public RevealHandler(IDevice deviceLocal, bool disableGetMessage = false)
        {
            if (deviceLocal == null)
            {
                throw new ArgumentNullException(nameof(deviceLocal), "Device cannot be null");
            }
            cancelGetMessages = new CancellationTokenSource();
            if (!disableGetMessage)
            {
                isRunning = true;
                rxTask = Task.Run(() => { RXTask(); });
            }
            device = deviceLocal;
        }
        /// <summary>
        /// Null when the receive loop was disabled in the constructor.
        /// </summary>
        public TaskStatus? RXTaskStatus => rxTask?.Status;

        public bool EnableAutoAck { get; set; } = false;
        /// <summary>
        /// Both arrays are required, because List.AddRange throws on null; pass empty arrays to
        /// ignore nothing.
        /// </summary>
        public async Task SetEnableAutoAcknowledge(bool enable, byte[] apisToIgnore, byte[] opcodesToIgnore)
        {
            await Task.Run(() =>
            {
                this.EnableAutoAck = enable;
                AutoAckAPIs.Clear();
                AutoAckAPIs.AddRange(apisToIgnore);
                AutoAckOpcodes.Clear();
                AutoAckOpcodes.AddRange(opcodesToIgnore);
            });
        }
        /// <summary>
        /// Drains the device until GetMessage returns null, then sleeps 30 ms before polling again;
        /// any exception is logged and the loop continues, so only isRunning going false ends it.
        /// </summary>
        private void RXTask()
        {
            while (isRunning)
            {
                try
                {
                    bool repeat = false;
                    do
                    {
                        repeat = false;
                        IMessage rxMessage = device.GetMessage(cancelGetMessages.Token);
                        if (rxMessage != null)
                        {
                            // Keeps draining only while still running, so Dispose can stop a busy
                            // loop between messages.
                            repeat = isRunning;
                            ParseMessage(rxMessage);


                            if (this.logger is object)
                            {
                                string type = rxMessage is DeviceMessage ? "DM" : "SWM";
                                this.logger?.Debug("{0}: {1}:{2}", type, DateTime.Now, rxMessage);
                            }
                        }
                    } while (repeat);
                    // The pause applies only after the device has no more messages, so bursts are
                    // processed back to back.
                    Task.Delay(30).Wait();
                }
                catch (Exception ex)
                {
                    this.logger?.Error(ex, "RevealHandler RXTask Exception");
                }
            }
        }


        /// <summary>
        /// Public so messages from another source can be fed in by hand; anything other than an
        /// ExtendedSimplePeltarenPacket, or one that fails to parse, is ignored.
        /// </summary>
        public void ParseMessage(IMessage msg)
        {
            try
            {
                if (msg is ExtendedSimplePeltarenPacket)
                {
                    RevealPacket reveal = new RevealPacket();
                    if (reveal.ParseSimplePeltarenMessage(msg as ExtendedSimplePeltarenPacket))
                    {
                        lock (waitableSingleMessageHandle)
                        {
                            // One packet may release several queues, because every matching queue
                            // is signalled, not just the first.
                            foreach (var waitableQueue in waitableMessageQueueQueue)
                            {
                                if (waitableQueue.CompareTo(reveal))
                                {
                                    waitableQueue.ReleaseWait();
                                }
                            }
                        }
                        // Feedback packets are never acknowledged, which keeps acknowledgements
                        // from being acknowledged in turn; a packet is skipped if either its API
                        // or its opcode is on an ignore list.
                        if (EnableAutoAck && !reveal.IsFeedback && !AutoAckAPIs.Contains(reveal.API) && !AutoAckOpcodes.Contains(reveal.OpCode))
                        {
                            var ackPacket = GetRevealAckPacket(reveal, RequestDataResult.READY);
                            device.SendMessage(ackPacket.Destination, RevealPacket.SAP, ackPacket.ToMessagePayload(), false, 200);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger?.Error(ex, "RevealHandler ParseMessage Exception");
            }
        }

        /// <summary>
        /// Splits a payload into packets of at most maxPayloadSize bytes; for example 300 bytes
        /// with the default 128 gives 300/128 = 2 plus 1 for the 44-byte remainder, so three
        /// packets of 128, 128 and 44 bytes, while an empty payload gives none.
        /// </summary>
        [ScriptIgnore()]
        public async Task<List<RevealPacket>> GetRevealPackets(byte api, byte opcode, byte source, byte destination,
            bool isFeedback, byte[] payload, int maxPayloadSize = 128)
        {
            return await Task.Run(() =>
            {
                List<RevealPacket> packet = new List<RevealPacket>();
                int packetCoumt = payload.Length / maxPayloadSize;
                packetCoumt += (payload.Length == 0 ? 0 : (((payload.Length % maxPayloadSize) > 0) ? 1 : 0));
                RevealPacket rp = new RevealPacket();
                for (int i = 0; i < packetCoumt; i++)
                {
                    // This sets the flag on the packet built in the previous pass (the first pass
                    // touches only a throwaway instance), so each packet but the last is marked as
                    // having more to follow.
                    rp.MoreMessagePending = true;
                    rp = new RevealPacket(api, opcode, source, destination, isFeedback, new byte[0]);
                    UInt16 addr = (ushort)(i * maxPayloadSize);
                    rp.PayLoad = payload.Skip(addr).Take(maxPayloadSize).ToArray();
                    packet.Add(rp);
                }
                return packet;
            });
        }
        /// <summary>
        /// Result entries are created from the queue before the overload adds its acknowledgement
        /// expectation, so the ack status arrives through RequestResult and not as an entry of its
        /// own.
        /// </summary>
        [ScriptIgnore()]
        public async Task<List<RevealData>> RequestData(RevealPacket requestMessage, WaitableRevealMessageQueue waitableMessageQueue, int timeout = 2000, List<RevealPacket> prependMessages = null)
        {
            this.logger?.Debug("{0} RequestData({1}, {2}, {3})", DateTime.Now.ToString(), requestMessage.ToString(), waitableMessageQueue.ToString(), timeout);
            List<IRevealData> results = new List<IRevealData>();
            foreach (var i in waitableMessageQueue)
            {
                results.Add(new RevealData() { MessageId = i.ID });
            }

            await RequestData(results, requestMessage, waitableMessageQueue, timeout, prependMessages);
            this.logger?.Debug("RequestDataResult", requestMessage, waitableMessageQueue, timeout, DateTime.Now.ToString());

            return results.Select(i => i as RevealData).ToList();
        }
        [ScriptIgnore()]
        public async Task RequestData(List<IRevealData> results, RevealPacket requestMessage, WaitableRevealMessageQueue waitableMessageQueue, int timeout = 2000, List<RevealPacket> prependMessages = null)
        {
            // A null request means wait only; feedback requests are not acknowledged by the peer,
            // so only other requests wait for an ack.
            if (requestMessage != null && !requestMessage.IsFeedback)
            {
                var revealAck = new API001WaitableMessages();
                WaitableRevealMessage revealAckMessage = revealAck.RevealAck("__ACK__", requestMessage.API, requestMessage.OpCode);
                waitableMessageQueue.AddToMessageQueue(revealAckMessage, false);
            }
            await SetData(results, requestMessage, waitableMessageQueue, timeout, prependMessages);
        }
        /// <summary>
        /// The queue is registered before any packet is sent so a reply that arrives during the
        /// send is still matched; prepended packets go out in list order, ahead of the request.
        /// </summary>
        [ScriptIgnore()]
        public async Task SetData(List<IRevealData> results, RevealPacket requestMessage, WaitableRevealMessageQueue waitableMessageQueue, int timeout = 2000, List<RevealPacket> prependMessages = null)
        {
            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Add(waitableMessageQueue);
            }

            //Send prepended messages first
            if (prependMessages != null)
            {
                foreach (var pm in prependMessages)
                {
                    device.SendMessage(pm.Destination, RevealPacket.SAP,
                        pm.ToMessagePayload(),
                        true, 200);
                }
            }

            if (requestMessage != null)
            {
                device.SendMessage(requestMessage.Destination, RevealPacket.SAP,
                    requestMessage.ToMessagePayload(),
                    true, 200);
            }
            await WaitForMessageQueue(results, waitableMessageQueue, timeout);

            // Unregistering stops the receive loop from signalling a queue that no caller is
            // waiting on any more.
            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Remove(waitableMessageQueue);
            }
        }

        /// <summary>
        /// Blocks on a pool thread until every expectation in the queue is met or timeout ms pass,
        /// then fills each result from the received messages whose ID equals its MessageId.
        /// </summary>
        [ScriptIgnore()]
        private async Task WaitForMessageQueue(List<IRevealData> results, WaitableRevealMessageQueue waitableMessageQueue, int timeout)
        {
            await Task.Run(() =>
            {
                bool status = waitableMessageQueue.Wait(timeout);
                foreach (var result in results)
                {
                    var rvw = waitableMessageQueue.ReceivedMessages.Where(i => result.MessageId.Equals(i.ID));
                    if (rvw != null && rvw.Count() > 0)
                        result.ParseData(rvw.Select(i => i.MessageMatch));
                    // An acknowledgement status that is not INVALID is copied to every result, so
                    // all of them report the same READY or error code.
                    if (waitableMessageQueue.RevealAck != RequestDataResult.INVALID)
                    {
                        result.RequestResult = waitableMessageQueue.RevealAck;
                    }
                }
                // Applied after the ack status, so a result whose message never arrived reads
                // TIMEOUT even when the ack came.
                if (!status)
                {
                    foreach (string item in waitableMessageQueue.MissedMessagesIDs)
                    {
                        IRevealData module = results.FirstOrDefault(i => item.Equals(i.MessageId));
                        if (module != null)
                        {
                            module.RequestResult = RequestDataResult.TIMEOUT;
                        }
                    }
                }

                // Matched messages are parsed into the results once more after the timeout pass,
                // leaving parsed data as the last step.
                foreach (var result in results)
                {
                    var rvw = waitableMessageQueue.ReceivedMessages.Where(i => result.MessageId.Equals(i.ID));
                    if (rvw != null && rvw.Count() > 0)
                        result.ParseData(rvw.Select(i => i.MessageMatch));
                }
            });
        }
        /// <summary>
        /// Only waits for packets: no request is sent and no acknowledgement is expected, so the
        /// result order follows the queue's order.
        /// </summary>
        [ScriptIgnore()]
        public async Task<RevealData[]> WaitMessage(WaitableRevealMessageQueue waitableMessageQueue, int timeout = 2000)
        {
            List<IRevealData> results = new List<IRevealData>();
            foreach (var i in waitableMessageQueue)
            {
                RevealData result = new RevealData()
                {
                    MessageId = i.ID
                };
                results.Add(result);

            }

            await RequestData(results, null, waitableMessageQueue, timeout, null);
            return results.Select(i => i as RevealData).ToArray();
        }
        /// <summary>
        /// Builds a one-entry queue with a generated "__waitId__N" id and waits for a single
        /// matching packet; source and destination default to -1.
        /// </summary>
        public async Task<RevealData> WaitMessage(byte api, byte fullOpcode, byte[] payload, byte[] payloadMask = null, int source = -1, int destination = -1, int timeout = 2000)
        {
            List<IRevealData> results = new List<IRevealData>();
            WaitableRevealMessage waitableMessage = CreateWaitableRevealMessage("__waitId__" + (IdCount++), api, fullOpcode, payload, payloadMask, source, destination);


            RevealData result = new RevealData()
            {
                MessageId = waitableMessage.ID
            };
            results.Add(result);

            WaitableRevealMessageQueue waitableMessageQueue = new WaitableRevealMessageQueue();
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            await RequestData(results, null, waitableMessageQueue, timeout, null);
            return result;
        }
        /// <summary>
        /// Sends the packet to target and waits both for the peer's acknowledgement, when the sent
        /// opcode is not feedback, and for the described reply; the returned result covers the
        /// reply only.
        /// </summary>
        public async Task<RevealData> SendAndWaitMessage(byte target, byte api, byte fullOpcode, byte[] payload, byte expectedApi, byte expectedFullOpcode, byte[] expectedPayload, byte[] expectedPayloadMask = null,
            int expectedSource = -1, int expectedDestination = -1, int timeout = 2000)
        {
            List<IRevealData> results = new List<IRevealData>();
            WaitableRevealMessage waitableMessage = CreateWaitableRevealMessage("__waitId__" + (IdCount++), expectedApi, expectedFullOpcode, expectedPayload, expectedPayloadMask, expectedSource, expectedDestination);
            RevealData result = new RevealData()
            {
                MessageId = waitableMessage.ID
            };
            results.Add(result);

            WaitableRevealMessageQueue waitableMessageQueue = new WaitableRevealMessageQueue();
            waitableMessageQueue.AddToMessageQueue(waitableMessage, false);
            RevealPacket rp = new RevealPacket(api, 0, 0, target, payload);
            // Set after construction so the full opcode byte, with its flag bits, is applied to
            // the sent packet.
            rp.FullOpcode = fullOpcode;
            await RequestData(results, rp, waitableMessageQueue, timeout, null);
            return result;
        }
        /// <summary>
        /// A throwaway RevealPacket splits fullOpcode into OpCode and the feedback, fragmentation
        /// and more-pending flags so the expectation matches the same encoding as received packets;
        /// IgnoreLength is always set.
        /// </summary>
        private WaitableRevealMessage CreateWaitableRevealMessage(string id, byte api, byte fullOpcode, byte[] payload, byte[] payloadMask, int source, int destination)
        {

            RevealPacket msgTmp = new RevealPacket(api, fullOpcode, 0, 0, payload);
            WaitableRevealMessage waitableMessage = new WaitableRevealMessage(id)
            {
                API = msgTmp.API,
                OpCode = msgTmp.OpCode,
                IsFeedback = msgTmp.IsFeedback,
                IsFragmented = msgTmp.IsFragmented,
                MoreMessagePending = msgTmp.MoreMessagePending,
                Source = source,
                Destination = destination,
                PayLoad = payload != null ? payload.ToList() : null,
                PayloadMask = payloadMask != null ? payloadMask.ToList() : null,
                IgnoreLength = true,
            };
            return waitableMessage;
        }
        /// <summary>
        /// Registers a caller's queue for matching; nothing here removes it, so the caller has to
        /// take it off again.
        /// </summary>
        internal void Subscribe(WaitableRevealMessageQueue waitableMessageQueue)
        {
            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Add(waitableMessageQueue);
            }
        }
        /// <summary>
        /// The internal queue is registered when its first entry is added, so packets that match
        /// while the caller is still adding entries are already caught; returns a snapshot of all
        /// entries added so far.
        /// </summary>
        public async Task<AddToQueueResultData[]> AddToWaitMessageQueue(string id, byte api, byte fullOpcode, byte[] payload, byte[] payloadMask = null, int source = -1, int destination = -1)
        {
            return await Task.Run(() =>
            {
                if (internalWaitableMessageQueue.Count() == 0)
                {
                    lock (waitableSingleMessageHandle)
                    {
                        waitableMessageQueueQueue.Add(internalWaitableMessageQueue);
                    }
                }

                var messageId = CreateWaitableRevealMessage(id, api, fullOpcode, payload, payloadMask, source, destination);
                internalWaitableMessageQueue.AddToMessageQueue(messageId, true);
                return internalWaitableMessageQueue.Select(i =>
                {
                    AddToQueueResultData res = new AddToQueueResultData();
                    res.ParseWaitableMessage(i as WaitableRevealMessage);
                    return res;
                }).ToArray();
            });
        }
        /// <summary>
        /// Results cover entries still pending and entries already matched before this call,
        /// because the queue was listening since its first addition.
        /// </summary>
        public async Task<RevealData[]> WaitMessageQueue(int timeout = 5000)
        {
            List<IRevealData> results = new List<IRevealData>();
            lock (waitableSingleMessageHandle)
            {
                foreach (var i in internalWaitableMessageQueue)
                {
                    RevealData result = new RevealData()
                    {
                        MessageId = i.ID
                    };
                    results.Add(result);
                }

                foreach (var i in internalWaitableMessageQueue.ReceivedMessages)
                {
                    RevealData result = new RevealData()
                    {
                        MessageId = i.ID
                    };
                    results.Add(result);
                }
            }
            await WaitForMessageQueue(results, internalWaitableMessageQueue, timeout);

            // Clearing and unregistering together means the next AddToWaitMessageQueue starts from
            // an empty queue and registers it again.
            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Remove(internalWaitableMessageQueue);
                internalWaitableMessageQueue.ClearMessageQueue();
            }
            return results.Select(i => i as RevealData).ToArray();
        }
        /// <summary>
        /// Drops all pending expectations without waiting and stops the internal queue from being
        /// matched.
        /// </summary>
        public async Task ClearWaitMessageQueue()
        {
            await Task.Run(() =>
            {
                {
                    lock (waitableSingleMessageHandle)
                    {
                        waitableMessageQueueQueue.Remove(internalWaitableMessageQueue);
                        internalWaitableMessageQueue.ClearMessageQueue();
                    }
                }
            });
        }
        /// <summary>
        /// The id takes the current IdCount and the counter is advanced only after a wait, so a
        /// feedback send reuses the same number.
        /// </summary>
        [ScriptIgnore()]
        public async Task<RevealAck> SendMessage(RevealPacket rvp, int timeout = 2000)

        {
            string id = "SendMessage" + IdCount;
            List<IRevealData> results = new List<IRevealData>();
            IRevealData result = new RevealAck()
            {
                MessageId = "ACK" + id
            };
            results.Add(result);
            WaitableRevealMessageQueue waitableMessageQueue;
            // A feedback packet is not acknowledged by the peer, so the result comes only from
            // whether the device accepted the send: READY or UNREACHABLE.
            if (rvp.IsFeedback)
            {
                var sm = device.SendMessage(rvp.Destination, RevealPacket.SAP, rvp.ToMessagePayload(), false, 200);
                return new RevealAck()
                { ReasonCode = 0, RequestResult = sm ? RequestDataResult.READY : RequestDataResult.UNREACHABLE, API = rvp.API, Opcode = rvp.FullOpcode };
            }
            else
            {
                // Expects the layout GetRevealAckPacket produces; the mask is 0 on the first,
                // result-code byte and 0xFF on the API and opcode bytes.
                WaitableRevealMessage resultMsg = new WaitableRevealMessage("ACK" + id);
                resultMsg.API = 1;
                resultMsg.OpCode = 1;
                resultMsg.IsFeedback = true;
                resultMsg.PayLoad = new List<byte>(new byte[] { 0, rvp.API, rvp.OpCode });
                resultMsg.PayloadMask = new List<byte>(new byte[] { 0, 0xFF, 0xFF });
                waitableMessageQueue = new WaitableRevealMessageQueue();

                waitableMessageQueue.AddToMessageQueue(resultMsg, false);
                // Calls SetData directly so the "__ACK__" expectation of RequestData is not added
                // next to this one.
                await SetData(results, rvp, waitableMessageQueue, timeout);
            }
            IdCount++;
            return result as RevealAck;
        }
        public async Task<RevealAck> SendMessage(byte target, byte api, byte opcode, byte[] payload, int timeout = 2000)
        {
            return await SendMessage(new RevealPacket(api, opcode, 0, target, payload), timeout);
        }
        public async Task<RevealAck> SendAck(RevealPacket receivedPacket, RequestDataResult requestDataResult, int timeout = 2000)
        {
            return await SendMessage(GetRevealAckPacket(receivedPacket, requestDataResult), timeout);
        }
        /// <summary>
        /// The ack goes back to the received packet's source as a feedback packet with API 1,
        /// opcode 1 and payload {result, API, opcode}; for example READY for API 5, opcode 3 gives
        /// {READY, 5, 3}.
        /// </summary>
        public static RevealPacket GetRevealAckPacket(RevealPacket receivedPacket, RequestDataResult requestDataResult)
        {
            RevealPacket ackPacket = new RevealPacket(1, 1, 0, receivedPacket.Source, true, new byte[] { (byte)requestDataResult, receivedPacket.API, receivedPacket.OpCode });
            return ackPacket;
        }
        /// <summary>
        /// Publish a list of packets
        /// </summary>
        /// <param name="timeout">Timeout in milliseconds</param>
        [ScriptIgnore()]
        public async Task<List<RevealData>> PublishRevealPacket(WaitableRevealMessageQueue wrmq, MessageReceivedDelegate messageReceived,
            int timeout = 2000, RequestDataResult resquestResult = RequestDataResult.INVALID)
        {
            // Each expectation gets its own task that waits on that entry alone, so every matched
            // request is answered as soon as it arrives rather than after the whole queue is done.
            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Add(wrmq);
            }

            List<Task<RevealData>> tlist = new List<Task<RevealData>>();
            List<RevealData> results = new List<RevealData>();
            foreach (var wm in wrmq)
            {
                Task<RevealData> t = new Task<RevealData>(() =>
                {
                    bool status = wm.Wait(timeout);
                    RevealData result = new RevealData();
                    result.RequestResult = RequestDataResult.READY;
                    if (!status)
                    {
                        result.RequestResult = RequestDataResult.TIMEOUT;
                    }
                    result.MessageId = wm.ID;
                    // Data and replies are handled only when a packet matched, whatever the
                    // timeout status says.
                    if (wm.MessageMatch != null)
                    {
                        List<RevealPacket> messages = messageReceived.Invoke(wm.ID, wm.MessageMatch);
                        if (messages == null)
                        {
                            messages = new List<RevealPacket>();
                        }

                        //If there is a need to send message to the calling module
                        //Always add message to the top
                        if (resquestResult != RequestDataResult.INVALID && !wm.MessageMatch.IsFeedback)
                        {
                            var ackPacket = new RevealPacket(1, 1, 0, wm.MessageMatch.Source, true, new byte[] { (byte)resquestResult, wm.MessageMatch.API, wm.MessageMatch.OpCode });

                            messages.Insert(0, ackPacket);
                        }
                        //Send message
                        foreach (var msg in messages)
                        {
                            device.SendMessage(msg.Destination, RevealPacket.SAP,
                                msg.ToMessagePayload(),
                                false, 200);
                        }
                        result.ParseData(new RevealPacket[] { wm.MessageMatch });
                    }
                    return result;
                });

                tlist.Add(t);

                t.Start();
            }
            //Wait for result
            while (tlist.Count > 0)
            {
                var finishedTask = await Task.WhenAny(tlist);
                tlist.Remove(finishedTask);
                RevealData result = await finishedTask;
                results.Add(result);
            }
            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Remove(wrmq);
            }
            //Return result
            return results;

        }

        /// <summary>
        /// Called from a pool thread for each matched packet with the entry's id; the returned
        /// packets are sent in order, and null counts as an empty list.
        /// </summary>
        public delegate List<RevealPacket> MessageReceivedDelegate(string id, RevealPacket receivedMSG);

        /// <summary>
        /// Cancelling the token releases a GetMessage blocked on it, and the loop then sees
        /// isRunning false; the wait joins the loop, so the device is no longer read once Dispose
        /// returns.
        /// </summary>
        public void Dispose()
        {
            isRunning = false;
            cancelGetMessages.Cancel();
            rxTask?.Wait();
        }
    }
}
