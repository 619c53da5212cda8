/*
 * Drives in-application programming of a node over the device link. It sends IAP requests, waits
 * for matching replies, and runs a full flash cycle from a record stream while reporting progress.
 * Incoming packets arrive through ParseMessage, which forwards each one to the PAEngine and then
 * releases any registered waitable queue that the packet matches. SetData registers a queue under
 * a shared lock, sends the requests, waits, and then unregisters the queue, so replies are matched
 * only while a caller is waiting. NodeInfoRequest builds on SetData with retries, pausing the
 * engine's keep-alive while it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TALVONIA.IAP.IAPResultData;
using TALVONIA.OpcodesResultData;
using ProgramAgentLib;
using ZalreLin;
using ZalreLin.Packets;
using ZalreLin.Utilities.Logger;

namespace TALVONIA.IAP
{
    public class IAPHandler : IMessageHandler
    {
      

        /// <summary>
        /// Shared engine for every operation here; it is built from the same device and also
        /// receives every incoming packet in ParseMessage.
        /// </summary>
        PAEngine agentEngine;
        IDevice device;
        /// <summary>
        /// Lock object guarding waitableMessageQueueQueue. ParseMessage iterates the list on the
        /// receive path while SetData adds and removes entries, and a foreach over a list that
        /// changes mid-loop throws.
        /// </summary>
        object waitableSingleMessageHandle = new object();
        private readonly List<WaitableIAPMessageQueue> waitableMessageQueueQueue = new List<WaitableIAPMessageQueue>();
        NodeInfoRequestWaitableMessage nodeInfoRequestWaitableMessage = new NodeInfoRequestWaitableMessage();

        private ILogger logger;

        public IAPHandler(IDevice device)
        {
            this.agentEngine = new PAEngine(device);
            this.device = device;
        }
        public void ParseMessage(IMessage data)
        {
            if (data is ExtendedSimplePeltarenPacket)
            {
                ExtendedSimplePeltarenPacket packet = data as ExtendedSimplePeltarenPacket;
                // The engine sees every packet of this type before IAP matching, whether or not it
                // parses as an IAP packet.
                this.agentEngine.ParseSimplePeltarenMessage(packet);

                try
                {
                    IAPPacket iapPkt = new IAPPacket();
                    // Only packets that parse as IAP are offered to waiting queues. A parse or
                    // matching exception is caught below and logged through the logger field when
                    // it is set, so it does not propagate out of ParseMessage.
                    var ret = iapPkt.ParseSimplePeltarenMessage(packet);
                    if (ret)
                    {
                        lock (this.waitableSingleMessageHandle)
                        {
                            foreach (var waitableMessageQueue in this.waitableMessageQueueQueue)
                            {
                                // Every registered queue is tested, so one packet can release
                                // several waiters.
                                if (waitableMessageQueue.CompareTo(iapPkt))
                                    waitableMessageQueue.ReleaseWait();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.logger?.Error(ex, "IAPHandler ParseMessage Exception");
                }

            }
        }

        /// <summary>
        /// Asks target for its node info and splits timeout across attempts. With the default 2000
        /// ms and maxRetries 10, each attempt waits 200 ms. The loop runs tries 1 to 9, so it makes
        /// at most nine attempts and stops early once result no longer reports a timeout. The same
        /// result, queue and request packet, with the same Count, are reused by every attempt.
        /// </summary>
        public async Task<IAPNodeInfo> NodeInfoRequest(byte target, int timeout = 2000)
        {

            String messageId = "IAPNodeInfo";
            int maxRetries = 10;
            int infoTimeout = timeout / maxRetries;

            IAPPacket requestMessage = this.BuildIAPPacket(IAPPacket.CMD_ID.NODE_INFO_REQUEST, target, null);

            List<IIAPData> results = new List<IIAPData>();
            IAPNodeInfo result = new IAPNodeInfo(messageId);
            results.Add(result);
            var waitableMessageQueue = new WaitableIAPMessageQueue();
            var waitableMessage = nodeInfoRequestWaitableMessage.GetIAPNodeInfoWaitableMessage(messageId, requestMessage.Count);
            waitableMessageQueue.AddToMessageQueue(waitableMessage);
            // Keep-alive traffic is stopped for the exchange and restarted once the retry loop
            // finishes.
            this.agentEngine.Stop_Alive();

            for (int tries = 1; tries < maxRetries; tries++)
            {
                var task = SetData(results, requestMessage, waitableMessageQueue, infoTimeout);
                await task;
                if (!result.Timeout)
                {
                    break;
                }
            }
            this.agentEngine.Start_Alive();
            return result;
        }

  

        /// <summary>
        /// Stamps a packet with the engine's Source and its current Msg_Count. data may be null for
        /// a request without payload; otherwise its bytes are appended.
        /// </summary>
        IAPPacket BuildIAPPacket(IAPPacket.CMD_ID cmd, byte node, byte[] data)
        {
            var packet = new IAPPacket();

            packet.Source = this.agentEngine.Source;
            packet.Cmd_Id = cmd;
            packet.Destination = node;           
            packet.Count = this.agentEngine.Msg_Count;

            if (data != null)
            {
                packet.Payload.AddRange(data);
            }

            return packet;
        }

        /// <summary>
        /// Registers the queue before anything is sent, so a reply that arrives immediately is
        /// already matched by ParseMessage. Prepended packets go out first in list order, then
        /// requestMessage if it is not null; both use IAPPacket.SAP. After the wait the queue is
        /// removed, so later replies are no longer matched for this call.
        /// </summary>
        public async Task SetData(List<IIAPData> results, IAPPacket requestMessage, WaitableIAPMessageQueue waitableMessageQueue, int timeout = 2000, List<IAPPacket> prependMessages = null)
        {
            lock (this.waitableSingleMessageHandle)
            {
                this.waitableMessageQueueQueue.Add(waitableMessageQueue);
            }

            if (prependMessages != null)
            {
                // Sending all messages that should be placed before the actual local sends
                foreach (IAPPacket message in prependMessages)
                {
                    device.SendMessage(message.Destination, IAPPacket.SAP, message.ToMessagePayload());
                }
            }
            // sending local message
            if (requestMessage != null)
            {
                device.SendMessage(requestMessage.Destination, IAPPacket.SAP, requestMessage.ToMessagePayload());
            }
            // waiting for messages
            await WaitForMessageQueue(results, waitableMessageQueue, timeout);

            lock (this.waitableSingleMessageHandle)
            {
                this.waitableMessageQueueQueue.Remove(waitableMessageQueue);
            }
        }

        [ScriptIgnore]
        private async Task WaitForMessageQueue(List<IIAPData> results, WaitableIAPMessageQueue waitableMessageQueue, int timeout)
        {
            // The blocking Wait runs on a thread-pool thread so this method can await it. false
            // means the timeout passed before every expected message arrived.
            if (!await Task.Run(() => waitableMessageQueue.Wait(timeout)))
            {
                // Only results whose MessageId is among the missed IDs are flagged; the others
                // keep their Timeout value.
                foreach (string item in waitableMessageQueue.MissedMessagesIDs)
                {
                    var msg = results.FirstOrDefault(i => item.Equals(i.MessageId));
                    if (msg != null) msg.Timeout = true;
                }
            }

            foreach (IIAPData result in results)
            {
                // Results are parsed even after a timeout, so partial replies that did arrive are
                // still used. Each result receives the MessageMatch packets of the queue entries
                // that share its ID.
                var received = waitableMessageQueue.ReceivedMessages.Where(i => result.MessageId.Equals(i.ID));
                if (received != null && received.Count() > 0)
                {
                    result.ParseData(received.Select(i => i.MessageMatch));
                }
            }
        }

        /// <summary>
        /// Configures the engine for a flash transfer: communication 80, 115200 baud, destination
        /// target, 130-byte packets, no message retries and debug logging, then starts keep-alive.
        /// Unlike EnterIAP, it also sets packet size, retry count and debug logging.
        /// </summary>
        private async Task SetFlashProgramming(byte target)
        {
            await Task.Run(() =>
            {
                /*****************************/
                /* Set Communication Diagram */
                /*****************************/
                agentEngine.SetCommunication(80);

                /*************************/
                /* Set Service Parameter */
                /*************************/

                agentEngine.SetCCBBaud(IAPPacket.SPEED.B115200);

                agentEngine.Destn_Node = target;
                agentEngine.PacketSize = 130;
                agentEngine.MsgRetry_Count = 0;

                /****************/
                /* Start Engine */
                /****************/

                agentEngine.DebugLog = true;
                agentEngine.Start_Alive();
            });
        }
        /// <summary>
        /// Same setup as SetFlashProgramming but without packet size, retry count or debug logging,
        /// then starts keep-alive.
        /// </summary>
        public async Task EnterIAP(byte target)
        {
            await Task.Run(() =>
            {

                /*****************************/
                /* Set Communication Diagram */
                /*****************************/
                agentEngine.SetCommunication(80);

                /*************************/
                /* Set Service Parameter */
                /*************************/

                agentEngine.SetCCBBaud(IAPPacket.SPEED.B115200);

                agentEngine.Destn_Node = target;

                /****************/
                /* Start Engine */
                /****************/

                agentEngine.Start_Alive();

            });
        }

        /// <summary>
        /// Stops the engine's IAP engagement, then sends command 80 with the same three bytes used
        /// by StopProgramming and by FlashFirmware when a record cannot be started.
        /// </summary>
        public async Task ExitIAP(byte target)
        {
            await Task.Run(() =>
            {

                agentEngine.Stop__EngageIAP();
                device.SendCommand(80, new byte[] { 0x02, 0x0E, 0x00 });
            });
        }


        public async Task StopProgramming(byte target)
        {
            await Task.Run(() =>
            {
                agentEngine.Stop_Programming();
                device.SendCommand(80, new byte[] { 0x02, 0x0E, 0x00 });
            });
        }

        /// <summary>
        /// Runs the whole flash cycle on a worker thread and throws if the engine is busy. It
        /// resets the node's watchdog timer through a Reveal message, configures and starts the
        /// engine, and waits timerReset milliseconds. It then loads the records and polls until the
        /// engine is free or cancelDownload is signalled. Each progress report carries the
        /// remaining payload count in the completion field, along with the engine state and elapsed
        /// milliseconds.
        /// </summary>
        public async Task FlashFirmware(CancellationTokenSource cancelDownload,IPAEngineProgress progress, Stream stream, byte target, ushort timerReset, Boolean fullChipErase)
        {
            Stopwatch stopWatch = new Stopwatch();

            Int64 elapsedTime = 0;
            await Task.Run(() =>
           {
               DatasetReadWrite.RecordFile rf = new DatasetReadWrite.RecordFile(stream);
               DatasetReadWrite.MemoryRecord memoryRecord = rf.MemoryRecord;

               stopWatch.Start();

               if (agentEngine.IsEngineFree())
               {
                   elapsedTime = stopWatch.ElapsedMilliseconds;

                   // timerReset goes out big-endian. For 0x1234, GetBytes gives [0x34, 0x12] on a
                   // little-endian machine; that is reversed to [0x12, 0x34], so the payload is
                   // {0x12, 0x34, 0x02}.
                   List<byte> resetBytes = new List<byte>(BitConverter.GetBytes(timerReset));
                   if (BitConverter.IsLittleEndian) resetBytes.Reverse();
                   byte[] resetPayload = new byte[] { resetBytes[0], resetBytes[1], 0x02 };

                   // The message is addressed to node 0x0F, and target travels inside the packet.
                   // A failed send is reported as an error with completion 100, yet the sequence
                   // still continues.
                   RevealPacket packet = new RevealPacket(0x09, 0x01, 0x00, target, resetPayload);
                   //Sending API 009 (Reset ECM Watchdog Timer)

                   if (!device.SendMessage(0x0F, RevealPacket.SAP, packet.ToMessagePayload()))
                   {
                       // ERROR
                       progress.Report(new PAEngineProgressArgs(100, "Failed sending the API009 message", elapsedTime, PAEngine.PA_STATE_TYPE.PA_STATE_ERROR));
                   }

                   // Blocking waits are used because this code already runs inside Task.Run. The
                   // delay treats timerReset as milliseconds, giving the node that long before
                   // records are started.
                   SetFlashProgramming(target).Wait();

                   Task.Delay(timerReset).Wait();
                  
                   // A false return sends the same three-byte command as ExitIAP and throws with a
                   // message naming an invalid s19 file.
                   if (agentEngine.StartRecord(memoryRecord, fullChipErase))
                   {
                       UInt32 remain_payloads = agentEngine.Queue_Remain_Messages();
                       PAEngine.PA_STATE_TYPE new_status = agentEngine.GetEngineStatus();

                       elapsedTime = stopWatch.ElapsedMilliseconds;
                       agentEngine.Start_Programming();
                       progress.Report(new PAEngineProgressArgs((int)remain_payloads, new_status.ToString(), elapsedTime, new_status));

                       // Polls without any delay and reports only when the remaining count or the
                       // engine state changes. Cancellation only ends this loop; the final report
                       // and Stop_Alive still run.
                       while (!agentEngine.IsEngineFree() && !cancelDownload.IsCancellationRequested)
                       {
                           elapsedTime = stopWatch.ElapsedMilliseconds;

                            if (remain_payloads != agentEngine.Queue_Remain_Messages() || new_status != agentEngine.GetEngineStatus())
                            {
                                new_status = agentEngine.GetEngineStatus();
                                remain_payloads = agentEngine.Queue_Remain_Messages();
                                progress.Report(new PAEngineProgressArgs((int)remain_payloads, new_status.ToString(), elapsedTime, new_status));
                            }
                        }
                       new_status = agentEngine.GetEngineStatus();
                       remain_payloads = agentEngine.Queue_Remain_Messages();
                       elapsedTime = stopWatch.ElapsedMilliseconds;
                       progress.Report(new PAEngineProgressArgs((int)remain_payloads, new_status.ToString(), elapsedTime , new_status));
                       agentEngine.Stop_Alive();
                   }
                   else
                   {
                       device.SendCommand(80, new byte[] { 0x02, 0x0E, 0x00 });

                       throw new System.Exception("Error : Invalid s.19 file(Load the .s19 file)");
                   }
               }
               else
               {
                   throw new System.Exception("Cannot start new Flash Firmware the operation is finished");
               }
           });
        }
        /// <summary>
        /// Hands the logger to the engine.
        /// </summary>
        internal void SetLogger(ILogger logger)
        {
            agentEngine.SetLogger(logger);
        }
    }
}
