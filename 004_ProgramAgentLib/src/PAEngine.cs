/*
 * Programs a target node's flash over an IDevice link by exchanging request and reply IAP packets.
 * StartRecord turns a MemoryRecord into an ordered queue of status, erase, set-address and write
 * packets. Start_Programming then runs Programming_Thread on a task, which moves the node into
 * programming mode, negotiates bus speed and sends the queue one packet at a time. Every received
 * packet must be passed to ParseSimplePeltarenMessage, which stores the reply fields and releases
 * the RxStatus semaphore the programming task waits on. A keep-alive task publishes alive messages
 * while Mode_Engage is true, and the state machine stops it before the queued exchange because
 * every send takes the next message count that replies are matched against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logger = ZalreLin.Utilities.Logger;
using ZalreLin;
using System.Threading;
using DatasetReadWrite;
using ZalreLin.Packets;
using System.Diagnostics;

using ZalreLin.Utilities.Logger;

namespace ProgramAgentLib
{
    public class PAEngine
    {
        /// <summary>
        /// Holds the node software version and release date; ParseSimplePeltarenMessage fills it
        /// from the info reply through SetVersion and SetReleaseDate.
        /// </summary>
        public class Version
        {
            byte major;
            byte minor;
            byte test;
            DateTime releaseDate; //DateTime - yymmdd

            ///<summary>Returns Major Version</summary>
            public byte Major { get { return major; } set { major = value; } }

            ///<summary>Returns Minor Version</summary>
            public byte Minor { get { return minor; } set { minor = value; } }

            ///<summary>Returns Test Version</summary>
            public byte Test { get { return test; } set { test = value; } }

            ///<summary>Set Major , Minor  and Test Version into Version Object</summary>
            public void SetVersion(byte major, byte minor, byte test)
            {
                this.major = major;
                this.minor = minor;
                this.test = test;
            }

            ///<summary>Returns Release date Of Product </summary>
            public DateTime ReleaseDate { get { return releaseDate; } set { releaseDate = value; } }

            /// <summary> Set Release Date Into Version Object</summary>
            public void SetReleaseDate(byte day, byte month, byte year)
            {
                // The year byte is an offset added to 2000. An out-of-range day or month makes the
                // DateTime constructor throw ArgumentOutOfRangeException, and that exception
                // escapes into the receive handler.
                releaseDate = new System.DateTime(year + 2000, month, day);
            }

            //override method defination
            public override string ToString()
            {
                // Joins the three numbers with dots, so 1, 4 and 0 give "1.4.0".
                return (major + "." + minor + "." + test);
            }
        }

        #region Class Level

        /// <summary>
        /// Link used for every send and for baud changes; it is set only by the constructor.
        /// </summary>
        IDevice commDevice;
        /// <summary>
        /// Static, so SetLogger on any instance replaces the logger for all instances. Every use
        /// goes through ?., so a null logger only silences output.
        /// </summary>
        static ILogger _logger;
        /// <summary>
        /// Image passed to StartRecord; StartRecord gap-fills and sorts it in place.
        /// </summary>
        MemoryRecord memoryRecord;
        #endregion

        #region Packets
        /// <summary>
        /// Command id of the last reply that passed the count check in ParseSimplePeltarenMessage.
        /// </summary>
        public IAPPacket.CMD_ID RX_CMD_ID;
        /// <summary>
        /// The Fbd members hold the decoded fields of the most recent accepted reply. Each accepted
        /// reply overwrites them, and the programming task reads them after RxStatus is signaled.
        /// </summary>
        IAPPacket.CMD_STATUS cmdstatusfbd;
        public IAPPacket.CMD_STATUS Cmd_Status_Fbd { get => cmdstatusfbd; private set => cmdstatusfbd = value; }
        IAPPacket.ENGINE_STATUS enginestatusfbd;
        public IAPPacket.ENGINE_STATUS Engine_Status_Fbd { get => enginestatusfbd; private set => enginestatusfbd = value; }
        uint addressfbd = 0;
        public uint Address_Fbd { get => addressfbd; set => addressfbd = value; }
        int readfbd = 0;
        public int Read_Data_Fbd { get => readfbd; private set => readfbd = value; }
        ushort crcfbd = 0;
        public ushort Crc_Fbd { get => crcfbd; private set => crcfbd = value; }
        /// <summary>
        /// Stays at this default until an info reply reports the node's maximum speed;
        /// PA_STATE_SPEED_CHANGE publishes whatever value is here.
        /// </summary>
        IAPPacket.SPEED maxspeedfbd = IAPPacket.SPEED.B9600;
        public IAPPacket.SPEED Max_Speed_Fbd { get => maxspeedfbd; private set => maxspeedfbd = value; }
        /// <summary>
        /// Speed this side last set through SetCCBBaud.
        /// </summary>
        IAPPacket.SPEED current_speed = IAPPacket.SPEED.B9600;
        public IAPPacket.SPEED Current_Speed { get => current_speed; private set => current_speed = value; }
        ushort maxpayloadfbd;
        public ushort Max_Payload_Fbd { get => maxpayloadfbd; private set => maxpayloadfbd = value; }

        Version swVersion;
        /// <summary>
        /// Created on first read, so the info reply can fill it without a null check.
        /// </summary>
        public Version SoftwareVersion { get { if (swVersion == null) { swVersion = new Version(); } return swVersion; } set { swVersion = value; } }
        /// <summary>
        /// Twelve bytes copied from payload bytes 11 to 22 of the info reply.
        /// </summary>
        public byte[] Part_Number_Fbd = new byte[12];
        uint blockstartaddrfbd = 0;
        public uint Block_Start_Fbd { get => blockstartaddrfbd; private set => blockstartaddrfbd = value; }
        uint blockendfbd = 0;
        public uint Block_End_Fbd { get => blockendfbd; private set => blockendfbd = value; }
        uint blockcrcfbd = 0;
        public uint Block_Crc_Fbd { get => blockcrcfbd; private set => blockcrcfbd = value; }
        uint addr = 0;
        /// <summary>
        /// Last address given to NodeSetAddress or QueueNodeSetAddress; it feeds only log text.
        /// </summary>
        private uint Address { get => addr; set => addr = value; }
        /// <summary>
        /// Cleared when a reply parse begins and set once a reply of the expected length has been
        /// decoded.
        /// </summary>
        public bool Fbd_Status;

        /// <summary>
        /// Starts at 0xFF, so the first Msg_Count read wraps the byte to 0.
        /// </summary>
        private byte msgcount = 0xFF;
        #endregion

        #region Programming Class variable
        /// <summary>
        /// Semaphore with a maximum count of 1. RestartRxStatusMutex recreates it before each
        /// request whose reply the programming task waits for. The receive handler or
        /// Stop_Programming releases it.
        /// </summary>
        Semaphore RxStatus;
        /// <summary>
        /// Task running Programming_Thread; Stop_Programming waits on it.
        /// </summary>
        Task programHandler;
        Task keepAliveThread;
        bool modeengage = false;
        public bool Mode_Engage
        {
            get => modeengage;
            set
            {
                // Only a change of value acts, so repeated Start_Alive calls never start a second
                // keep-alive task.
                if (this.modeengage != value)
                {
                    if (value)
                    {
                        keepAliveThread = new Task(KeepAliveThread);
                        // The flag is set before Start, so the loop condition in KeepAliveThread
                        // is already true on its first check.
                        this.modeengage = true;
                        keepAliveThread.Start();
                    }
                    else
                    {
                        // Clearing the flag ends the keep-alive loop after its current 200 ms
                        // delay. Wait blocks the caller until then, so the caller must not be the
                        // keep-alive task itself.
                        this.modeengage = false;
                        keepAliveThread.Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Each read advances the counter, so only SendIAP should read it. Any other read, even for
        /// logging, skips a number and makes the next reply fail the count check.
        /// </summary>
        public byte Msg_Count { get { msgcount++; return (msgcount); } } //Modified to receive current message count 
        /// <summary>
        /// Count given to the packet most recently sent; ParseSimplePeltarenMessage accepts only
        /// replies that carry it.
        /// </summary>
        public byte Prev_Msg_Count { get { return (msgcount); } }

        byte destnnode;
        /// <summary>
        /// Values above 15 are ignored and the previous node stays; the initial value is 0.
        /// </summary>
        public byte Destn_Node { get => destnnode; set { if (value <= 15) { destnnode = value; } } }
        bool debuglog = false;
        public bool DebugLog { get => debuglog; set => debuglog = value; }
        byte _source;
        public byte Source { get => _source; set => _source = value; }
        /// <summary>
        /// States of Programming_Thread, roughly in the order a successful run visits them. ERROR
        /// and COMPLETED end a run from inside the loop. Stop_Programming sets ABORTED from
        /// outside. COM_TEST is entered only through StartComTest.
        /// </summary>
        public enum PA_STATE_TYPE : byte
        {
            PA_STATE_IDLE = 0,
            PA_STATE_START_FLASH,
            PA_STATE_SWITCHING_TO_IAP,
            PA_STATE_WAITING_FOR_SWITCH,
            PA_STATE_INITIALIZE,
            PA_STATE_INITIALIZE_REPLY,
            PA_STATE_SPEED_ANALYSIS,
            PA_STATE_SPEED_CHANGE,
            PA_STATE_WAIT_FOR_SPEED_CHANGE,
            PA_STATE_SEND_QUEUE_CMD,
            PA_STATE_WATCH_SENT_CMD_REPLY,
            PA_STATE_ERROR,
            PA_STATE_ABORTED,
            PA_STATE_COMPLETED,
            PA_STATE_COM_TEST,
        };

        PA_STATE_TYPE handler_status;
        public PA_STATE_TYPE Handler_Status { get => handler_status; private set => handler_status = value; }

        /// <summary>
        /// QueueMsg, QueueIsAddrValid and QueueAddr are parallel lists. Every QueueNode* and
        /// QueuePublish* method adds exactly one entry to each, so one index refers to the same
        /// command in all three.
        /// </summary>
        List<IAPPacket> QueueMsg = new List<IAPPacket>();
        List<bool> QueueIsAddrValid = new List<bool>();
        /// <summary>
        /// Start address of each set-address entry and each addressed write, and 0 for all other
        /// entries. UpdateQueueMsgWriteIndex(uint) searches this list to place the index at the
        /// address the node reports.
        /// </summary>
        List<uint> QueueAddr = new List<uint>();
        /// <summary>
        /// Index of the queued packet being sent or awaiting its reply. It equals QueueMsg.Count
        /// when the queue is done and never goes past it.
        /// </summary>
        ushort queuewriteindex;
        public ushort QueueMsgWriteIndex { get => queuewriteindex; private set => queuewriteindex = value; }

        /// <summary>
        /// Reply wait in milliseconds for queued commands. The state machine sets it to 200 before
        /// each send and after each busy poll, so the 2000 default holds only until the first send.
        /// </summary>
        public int msgtimeout = 2000;
        /// <summary>
        /// TimeoutWatch times the speed-change wait and is restarted around each send.
        /// WaitTimeWatch is restarted at START_FLASH. MsgTranTimeWatch measures the gap between
        /// consecutive sends for the interframe log. AliveTimeout is restarted on each send and on
        /// each accepted reply.
        /// </summary>
        Stopwatch TimeoutWatch = new Stopwatch();
        Stopwatch WaitTimeWatch = new Stopwatch();
        Stopwatch MsgTranTimeWatch = new Stopwatch();
        Stopwatch AliveTimeout = new Stopwatch();
        long tran_time;
        public long Tran_Time { get => tran_time; set => tran_time = value; }
        /// <summary>
        /// Counts consecutive timeouts and rejections. Programming_Thread moves to ERROR once it
        /// exceeds 100 and resets it to 0 on each successful step.
        /// </summary>
        byte retrycount;
        public byte MsgRetry_Count { get => retrycount; set => retrycount = value; }


        /// <summary>
        /// Loop flag of Programming_Thread; clearing it ends the loop once the current state's work
        /// is done.
        /// </summary>
        bool start_programming = false;
        public bool Start_programming { get => start_programming; set => start_programming = value; }

        public uint Seg_Size;

        /// <summary>
        /// Write chunks in StartRecord hold PacketSize - 2 data bytes, so a value of 130 gives
        /// 128-byte writes. It must be set before StartRecord is called.
        /// </summary>
        ushort packetsize;
        public ushort PacketSize { get => packetsize; set => packetsize = value; }

        #endregion
        #region Constructor

        public PAEngine(IDevice device)
        {
            commDevice = device;
        }

        #endregion

        #region Programing Code
        /// <summary>
        /// Gets the current status of the ProgramAgent Engine
        /// </summary>
        /// <returns>The current Engine Status, PA_STATE_TYPE</returns>
        public PA_STATE_TYPE GetEngineStatus()
        {
            return Handler_Status;
        }
        /// <summary>
        /// Makes the current programming engine status as Complete
        /// </summary>
            public void MakeComplete()
        {
            Handler_Status = PA_STATE_TYPE.PA_STATE_COMPLETED;
        }
        /// <summary>
        /// Programming Event, Programming Completion or Stop Cause Event to the Subcriber
        /// </summary>
        public event EventHandler ProgramingStop;
        private void OnProgramingStop()
        {
            ProgramingStop?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The logger is stored in a static field, so this call affects every PAEngine instance.
        /// </summary>
        public void SetLogger(ILogger logger)
        {
            _logger = logger;
        }
        /// <summary>
        /// Starts the Record i.e Initializes the Program Agent Engine witht
        /// he specified memory record.
        /// </summary>
        /// <param name="map">The MemoryRecord object containing hex data
        /// to be programmed</param>
        /// <param name="fullChipErase">Erase type, versus erasing only the
        /// blocks included in the programming data.</param>
        /// <returns>True if valid MemoryRecord, False otherwise</returns>
        public bool StartRecord(MemoryRecord map, bool fullChipErase)
        {
            // Only builds the queue; nothing is sent until Start_Programming. It returns false and
            // changes nothing when map is null or when IsEngineFree reports an active run.
            bool ret = false;

            if (map != null && IsEngineFree())
            {
                // Clears the previous queue and resets the index and retry count, so no entry from
                // an earlier image carries over into this one.
                Init_Queue();

                memoryRecord = map;
                // The record is changed in place: gaps are filled with 0xFF, then Data is sorted
                // before First and Last are read as start and end addresses. Empty Data makes
                // First throw InvalidOperationException.
                memoryRecord.FillAddressGapsOnData(0xFF);
                memoryRecord.Data.Sort();

                uint sector_start_Address;
                sector_start_Address = memoryRecord.Data.First().Address;
                
                // Queue layout: a status request, then either one chip erase or a set address,
                // validate and block erase, then another status request, a set address to the
                // image start, the write chunks and a final status request.
                QueueNodeStatusReq();

                if (fullChipErase)
                {
                    QueueNodeErase(IAPPacket.ERASE_TYPE.ERASE_CHIP);
                }
                else
                {
                    QueueNodeSetAddress(sector_start_Address + 4); // making sure the chosen block doesnt contain any IAP code
                    QueueNodeValidateAddress();
                    QueueNodeErase(IAPPacket.ERASE_TYPE.ERASE_BLOCK);
                }
                QueueNodeStatusReq();
                // Points the node at the image start before the first write. This entry's
                // QueueAddr equals the first write's, and because it comes earlier, the search in
                // UpdateQueueMsgWriteIndex(uint) finds it first.
                QueueNodeSetAddress(sector_start_Address);

                List<byte> data = new List<byte>(PacketSize);

                uint end_Address = memoryRecord.Data.Last().Address;
                uint start_Address = sector_start_Address;
                // firstbyte marks that the next element starts a new chunk and supplies that
                // chunk's start address.
                bool firstbyte = true;

                foreach (HexData element in memoryRecord.Data)
                {
                    if (firstbyte)
                    {
                        firstbyte = false;
                        start_Address = element.Address;
                        data.Clear();
                    }
                    data.Add(element.Value);
                    // A chunk is flushed when it is full or at the last address. With PacketSize
                    // 10 and bytes at 0x1000 to 0x1013, writes are queued at 0x1000 (8 bytes),
                    // 0x1008 (8 bytes) and 0x1010 (4 bytes).
                    if (data.Count == (PacketSize - 2) || element.Address == end_Address)
                    {
                        // ToArray copies the buffer, so clearing it for the next chunk does not
                        // change the queued packet.
                        QueueNodeWrite(data.ToArray(), start_Address);
                        firstbyte = true;
                    }
                }

                QueueNodeStatusReq();
                ret = true;
            }

            return ret;
        }

        public void Start_Programming()
        {
            _logger?.Info($"#### Start_Programming() ###");
            _logger?.Info($"Handler_Status {Handler_Status.ToString()}");

            // Ends any running task first. This briefly sets ABORTED before START_FLASH is set
            // below.
            Stop_Programming();

            Handler_Status = PA_STATE_TYPE.PA_STATE_START_FLASH;
            Start_programming = true;

            programHandler = new Task(Programming_Thread);

            // Keep-alive starts before the task, so alive messages go out while the state machine
            // passes the switching states; WAITING_FOR_SWITCH stops them again.
            Start_Alive();
            programHandler.Start();
        }
        public void Stop_Programming()
        {
            // Clearing the flag first lets the loop exit after its current state. Releasing
            // RxStatus cuts short a pending WaitOne instead of leaving it to run until its
            // timeout. Keep-alive is left as it is.
            Start_programming = false;
            Handler_Status = PA_STATE_TYPE.PA_STATE_ABORTED;
            ReleaseRxStatusOnce();
            // Blocks until Programming_Thread returns, so this must not be called on that task,
            // including from a ProgramingStop handler.
            programHandler?.Wait();
        }

        public void Start_EngageIAP()
        {
            // Only starts keep-alive publishing; the programming state is not touched.
            Start_Alive();
        }

        public void Stop__EngageIAP()
        {
            // Stops keep-alive before aborting the run, and each step blocks until its task has
            // ended.
            Stop_Alive();
            Stop_Programming();
        }


        public void Start_Alive()
        {
            _logger?.Info($"Start_Alive()");
            Mode_Engage = true;
        }

        public void Stop_Alive()
        {
            _logger?.Info($"Stop_Alive()");
            Mode_Engage = false;
        }

        public bool IsEngineFree()
        {
            // A run counts as busy only while Start_programming is true and the state is neither
            // IDLE nor ABORTED. Runs that ended in COMPLETED or ERROR clear the flag, so they
            // count as free.
            if ((Handler_Status == PA_STATE_TYPE.PA_STATE_IDLE) ||
                (Handler_Status == PA_STATE_TYPE.PA_STATE_ABORTED) ||
                (Start_programming == false))
            {
                return true;
            }

            return false;
        }

        public void SetCCBBaud(IAPPacket.SPEED baud)
        {
            _logger?.Info($"SetCCBBaud( {baud.ToString()} )");
            // Current_Speed is updated before the command goes out, whatever the send outcome.
            Current_Speed = baud;
            // Goes to the local device through SendCommand rather than as an IAP packet; the node
            // learns of the new speed separately through PublishSpeedChange.
            commDevice.SendCommand(7, new byte[2] { 0, (byte)baud }, false, 200);
        }

        public void SetCommunication(byte configurationCommand)
        {
            // Sends the caller's command code with a fixed three-byte argument through the local
            // device.
            commDevice.SendCommand(configurationCommand, new byte[3] { 3, 14, 3 }, false, 200);
        }

        /// <summary>
        /// Get the share of queued messages already sent
        /// </summary>
        /// <returns>Messages already sent in percentage</returns>
        public uint Queue_Remain_Messages()
        {
            // Despite the name, this returns the share already sent: index 50 of 200 queued gives
            // 25. Integer division rounds down, and an empty queue gives 0.
            if ((QueueMsg.Count() != 0) && (QueueMsgWriteIndex <= QueueMsg.Count()))
            {
                return (uint)((QueueMsgWriteIndex) * 100 / QueueMsg.Count());
            }
            return 0;
        }
        /// <summary>
        /// Runs on programHandler, and each loop pass does one state's work. The loop has no delay
        /// of its own, so IDLE and COM_TEST repeat as fast as the loop turns.
        /// </summary>
        public void Programming_Thread()
        {
            while (Start_programming)
            {
                // Checked on every pass, so more than 100 consecutive timeouts or rejections in
                // any waiting state lead to ERROR.
                if (MsgRetry_Count > 100)
                {
                    MsgRetry_Count = 0;
                    _logger?.Info("Node stopped responding...check communication");
                    Handler_Status = PA_STATE_TYPE.PA_STATE_ERROR;
                }

                switch (Handler_Status)
                {
                    case PA_STATE_TYPE.PA_STATE_IDLE:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_IDLE.ToString()}");
                        break;
                    case PA_STATE_TYPE.PA_STATE_START_FLASH:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_START_FLASH.ToString()}");
                        TimeoutWatch.Restart();
                        WaitTimeWatch.Restart();
                        Handler_Status = PA_STATE_TYPE.PA_STATE_SWITCHING_TO_IAP;
                        break;
                    case PA_STATE_TYPE.PA_STATE_SWITCHING_TO_IAP:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_SWITCHING_TO_IAP.ToString()}");
                        Handler_Status = PA_STATE_TYPE.PA_STATE_WAITING_FOR_SWITCH;
                        break;
                    case PA_STATE_TYPE.PA_STATE_WAITING_FOR_SWITCH:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_WAITING_FOR_SWITCH.ToString()}");
                        Handler_Status = PA_STATE_TYPE.PA_STATE_INITIALIZE;
                        // Stop_Alive blocks until the keep-alive task ends, so no alive message
                        // takes a message count from here through the queued exchange.
                        Stop_Alive();
                        break;
                    case PA_STATE_TYPE.PA_STATE_INITIALIZE:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_INITIALIZE.ToString()}");
                        Fbd_Status = false;
                        // A fresh semaphore before the request means only a reply arriving after
                        // this point can signal the wait below.
                        RestartRxStatusMutex();
                        NodeInfoReq();
                        TimeoutWatch.Restart();
                        Handler_Status = PA_STATE_TYPE.PA_STATE_INITIALIZE_REPLY;
                        break;
                    case PA_STATE_TYPE.PA_STATE_INITIALIZE_REPLY:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_INITIALIZE_REPLY.ToString()}");
                        if (RxStatus.WaitOne(200)) // short timeout first try to establish communication
                        {
                            // Any accepted info reply moves on. A non-ACK reply goes through
                            // SPEED_ANALYSIS, which passes straight to SPEED_CHANGE.
                            if (Cmd_Status_Fbd == IAPPacket.CMD_STATUS.CMD_STATUS_ACK)
                            {
                                MsgRetry_Count = 0;
                                Handler_Status = PA_STATE_TYPE.PA_STATE_SPEED_CHANGE;
                            }
                            else
                            {
                                MsgRetry_Count = 0;
                                Handler_Status = PA_STATE_TYPE.PA_STATE_SPEED_ANALYSIS;
                            }
                        }
                        else
                        {
                            // No reply within 200 ms: count a retry and resend the info request.
                            // After 101 consecutive timeouts the retry check moves the engine to
                            // ERROR.
                            MsgRetry_Count++;
                            Handler_Status = PA_STATE_TYPE.PA_STATE_INITIALIZE;
                        }
                        break;
                    case PA_STATE_TYPE.PA_STATE_SPEED_ANALYSIS:
                        Handler_Status = PA_STATE_TYPE.PA_STATE_SPEED_CHANGE;
                        break;
                    case PA_STATE_TYPE.PA_STATE_SPEED_CHANGE:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_SPEED_CHANGE.ToString()}");
                        // Publishes the node's reported maximum speed, or the B9600 default, to
                        // the public node.
                        PublishSpeedChange((byte)Max_Speed_Fbd);
                        Handler_Status = PA_STATE_TYPE.PA_STATE_WAIT_FOR_SPEED_CHANGE;
                        TimeoutWatch.Restart();
                        RestartRxStatusMutex();
                        break;
                    case PA_STATE_TYPE.PA_STATE_WAIT_FOR_SPEED_CHANGE:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_WAIT_FOR_SPEED_CHANGE.ToString()}");

                        // Polled every 50 ms. Once 200 ms have passed since the publish, this side
                        // switches its own baud, so both ends run the new speed before the queue
                        // starts.
                        if (TimeoutWatch.Elapsed.TotalMilliseconds > 200) // 200 ms timeout
                        {
                            _logger?.Info($"Timeout Eleapsed: {TimeoutWatch.Elapsed.TotalMilliseconds.ToString()}");
                            SetCCBBaud(Max_Speed_Fbd);

                            Handler_Status = PA_STATE_TYPE.PA_STATE_SEND_QUEUE_CMD;
                        }
                        Task.Delay(50).Wait();

                        break;
                    case PA_STATE_TYPE.PA_STATE_SEND_QUEUE_CMD:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_SEND_QUEUE_CMD.ToString()}");
                        // Clears any signal left over from an earlier exchange before the send, so
                        // only a reply to this packet can end the wait.
                        RestartRxStatusMutex();
                        msgtimeout = 200;
                        // SendQueueCmd returns false once the index reaches the end; apart from
                        // MakeComplete, this is the only path to COMPLETED.
                        if (SendQueueCmd())
                        {
                            Handler_Status = PA_STATE_TYPE.PA_STATE_WATCH_SENT_CMD_REPLY;
                        }
                        else
                        {
                            _logger?.Info("### Completed the Programming ###");

                            Handler_Status = PA_STATE_TYPE.PA_STATE_COMPLETED;
                        }
                        Task.Delay(50).Wait();
                        TimeoutWatch.Restart();
                        break;
                    case PA_STATE_TYPE.PA_STATE_WATCH_SENT_CMD_REPLY:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_WATCH_SENT_CMD_REPLY.ToString()}");
                        if (RxStatus.WaitOne(msgtimeout))
                        {
                            if (Cmd_Status_Fbd == IAPPacket.CMD_STATUS.CMD_STATUS_ACK)
                            {
                                // WRITING means the node is still busy. The engine polls with a
                                // status request and stays in this state until the engine status
                                // changes, and these polls do not count as retries.
                                if (Engine_Status_Fbd == IAPPacket.ENGINE_STATUS.ENGINE_STATUS_WRITING)
                                {
                                    RestartRxStatusMutex();
                                    TimeoutWatch.Restart();
                                    NodeStatusReq();
                                    msgtimeout = 200;
                                }
                                else if (Engine_Status_Fbd == IAPPacket.ENGINE_STATUS.ENGINE_STATUS_ERROR)
                                {
                                    _logger?.Info($"Node is in Error state mainly due to Flash error. Check Flash operation at address 0x:" + Address_Fbd.ToString("x"));
                                    Handler_Status = PA_STATE_TYPE.PA_STATE_ERROR;
                                }
                                else
                                {
                                    // The check reads the packet at the current index, which is
                                    // the one just acknowledged. After a write, the reported
                                    // address picks the next entry: a reply reporting 0x1008 moves
                                    // the index to the write queued at 0x1008. For other commands
                                    // the index advances by one.
                                    if (IsNextMessageNodeWrite())
                                        UpdateQueueMsgWriteIndex(Address_Fbd);
                                    else UpdateQueueMsgWriteIndex();
                                    MsgRetry_Count = 0;
                                    Handler_Status = PA_STATE_TYPE.PA_STATE_SEND_QUEUE_CMD;
                                }
                            }
                            else
                            {
                                // Non-ACK: the index stays, so the same packet is resent with a
                                // new message count.
                                MsgRetry_Count++;
                                Handler_Status = PA_STATE_TYPE.PA_STATE_SEND_QUEUE_CMD;
                            }
                        }
                        else
                        {
                            // No reply: a status request is sent instead of resending the command.
                            // For a non-write command, a good status reply then advances past it
                            // without a resend. After a write, the status reply's address decides
                            // where the queue resumes.
                            _logger?.Info($"Timeout Elapsed");
                            MsgRetry_Count++;
                            RestartRxStatusMutex();
                            TimeoutWatch.Restart();
                            if (DebugLog) _logger?.Debug($"{MsgRetry_Count}  Retry \r\n");
                            NodeStatusReq();
                        }
                        break;
                    case PA_STATE_TYPE.PA_STATE_ERROR:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_ERROR.ToString()}");

                        // Keep-alive is restarted so alive messages resume after a failed run. The
                        // state stays ERROR, and IsEngineFree treats it as free because the flag
                        // is cleared.
                        Start_Alive();

                        _logger?.Info($"Program Agent is in Error state \r\n");
                        Start_programming = false;

                        OnProgramingStop();
                        break;
                    case PA_STATE_TYPE.PA_STATE_COMPLETED:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_COMPLETED.ToString()}");

                        Start_Alive();
                        Start_programming = false;

                        OnProgramingStop();

                        break;
                    case PA_STATE_TYPE.PA_STATE_COM_TEST:
                        _logger?.Info($"PA_Status {PA_STATE_TYPE.PA_STATE_COM_TEST.ToString()}");
                        // Sends a status request on every pass without waiting for its reply.
                        NodeStatusReq();
                        break;
                    default:
                        _logger?.Info($"PA_Status Default");
                        break;
                }
            }
        }

        /// <summary>
        /// Checks if the Next message in List is Node Write or not
        /// </summary>
        bool IsNextMessageNodeWrite() // if not write then update csum or count error updates have to happen in next iteration not in same iteration 
        {
            // Reads the entry at the current index, which is the packet just sent; it returns
            // false when the index is already past the end.
            if ((QueueMsg.Count() > QueueMsgWriteIndex) && (QueueMsg[QueueMsgWriteIndex].Cmd_Id == IAPPacket.CMD_ID.NODE_WRITE))
            {
                return true;
            }
            return false;
        }

        public void StartComTest()
        {
            // Only changes the state. A running Programming_Thread picks it up on its next pass,
            // and nothing here starts one.
            Handler_Status = PA_STATE_TYPE.PA_STATE_COM_TEST;
        }

        public void StopComTest()
        {
            // Leaves a running loop in IDLE, logging on every pass, until Stop_Programming is
            // called.
            Handler_Status = PA_STATE_TYPE.PA_STATE_IDLE;
        }

        #endregion

        #region  Receive Message Handler
        /// <summary>
        /// Returns nothing and signals the programming task through RxStatus. A packet that fails
        /// parsing, the count check or the length check only clears Fbd_Status, and may set
        /// RX_CMD_ID and AliveTimeout. It never signals, so the waiter times out.
        /// </summary>
        public void ParseSimplePeltarenMessage(SimplePeltarenPacket data) // Handle RX message
        {
            IAPPacket iap_pkt = new IAPPacket();
            iap_pkt.Source = Source;
            Fbd_Status = false;
            if (iap_pkt.ParseSimplePeltarenMessage(data))
            {
                // The reply count must equal the count of the last packet sent, so replies to
                // earlier sends or superseded retries are dropped. Alive messages sent in between
                // also move this count.
                if (iap_pkt.Fbd_Status && iap_pkt.Count == Prev_Msg_Count)
                {
                    AliveTimeout.Restart();
                    RX_CMD_ID = iap_pkt.Cmd_Id;
                    switch (iap_pkt.Cmd_Id)
                    {
                        case IAPPacket.CMD_ID.NODE_SET_ADDRESS:
                        case IAPPacket.CMD_ID.NODE_WRITE:
                        case IAPPacket.CMD_ID.NODE_ERASE:
                        case IAPPacket.CMD_ID.NODE_STATUS_REQUEST:
                            // Six bytes: command status, engine status, then a big-endian address.
                            // Bytes 00 00 10 08 give 0x1008.
                            if (6 == iap_pkt.Payload.Count())
                            {
                                Cmd_Status_Fbd = (IAPPacket.CMD_STATUS)iap_pkt.Payload[0];
                                Engine_Status_Fbd = (IAPPacket.ENGINE_STATUS)iap_pkt.Payload[1];
                                Address_Fbd = (uint)(iap_pkt.Payload[2] << 24) | (uint)(iap_pkt.Payload[3] << 16) | (uint)(iap_pkt.Payload[4] << 8) | (uint)(iap_pkt.Payload[5]);
                                Fbd_Status = true;
                                // Fields are stored before the release, so the waiting task reads
                                // the values of this reply.
                                ReleaseRxStatusOnce();
                                if (DebugLog)
                                    _logger?.Info("<<== " + Address_Fbd.ToString("X") + " _RESPONSE CMD_STATUS : " + Cmd_Status_Fbd + ", ENG_STATUS :" + Engine_Status_Fbd);
                            }
                            break;
                        case IAPPacket.CMD_ID.NODE_VALIDATE_ADDRESS:
                            // Fourteen bytes: two status bytes, then big-endian block start, block
                            // end and block CRC words of four bytes each.
                            if (14 == iap_pkt.Payload.Count())
                            {
                                Cmd_Status_Fbd = (IAPPacket.CMD_STATUS)iap_pkt.Payload[0];
                                Engine_Status_Fbd = (IAPPacket.ENGINE_STATUS)iap_pkt.Payload[1];
                                Block_Start_Fbd = (uint)(iap_pkt.Payload[2] << 24) | (uint)(iap_pkt.Payload[3] << 16) | (uint)(iap_pkt.Payload[4] << 8) | (uint)(iap_pkt.Payload[5]);
                                Block_End_Fbd = (uint)(iap_pkt.Payload[6] << 24) | (uint)(iap_pkt.Payload[7] << 16) | (uint)(iap_pkt.Payload[8] << 8) | (uint)(iap_pkt.Payload[9]);
                                Block_Crc_Fbd = (uint)(iap_pkt.Payload[10] << 24) | (uint)(iap_pkt.Payload[11] << 16) | (uint)(iap_pkt.Payload[12] << 8) | (uint)(iap_pkt.Payload[13]);
                                if (DebugLog)
                                    _logger?.Info($"{iap_pkt.Cmd_Id}_RESPONSE CMD_STATUS : {Cmd_Status_Fbd}" +
                                    $", ENG_STATUS :{Engine_Status_Fbd}" +
                                    $", BLOCK_START_ADDRESS : 0x{Block_Start_Fbd.ToString("X")}" +
                                    $", BLOCK_END_ADDRESS : 0x{Block_End_Fbd.ToString("X")}" +
                                    $" , BLOCK_CRC_ADDRESS : 0x{Block_Crc_Fbd.ToString("X")}");
                                ReleaseRxStatusOnce();
                                Fbd_Status = true;
                            }
                            break;
                        case IAPPacket.CMD_ID.NODE_READ_REQUEST:
                            // Decodes the same six leading bytes as the status-style replies;
                            // later payload bytes are not stored.
                            if (2 < iap_pkt.Payload.Count())
                            {
                                Cmd_Status_Fbd = (IAPPacket.CMD_STATUS)iap_pkt.Payload[0];
                                Engine_Status_Fbd = (IAPPacket.ENGINE_STATUS)iap_pkt.Payload[1];
                                Address_Fbd = (uint)(iap_pkt.Payload[2] << 24) | (uint)(iap_pkt.Payload[3] << 16) | (uint)(iap_pkt.Payload[4] << 8) | (uint)(iap_pkt.Payload[5]);
                                Fbd_Status = true;
                                ReleaseRxStatusOnce();
                            }
                            break;
                        case IAPPacket.CMD_ID.NODE_CRC_REQUEST:
                            if (6 == iap_pkt.Payload.Count())
                            {
                                Cmd_Status_Fbd = (IAPPacket.CMD_STATUS)iap_pkt.Payload[0];
                                Engine_Status_Fbd = (IAPPacket.ENGINE_STATUS)iap_pkt.Payload[1];
                                // Only bytes 4 and 5 form the 16-bit CRC, high byte first; bytes 2
                                // and 3 are not read.
                                Crc_Fbd = (ushort)(iap_pkt.Payload[4] << 8 | (iap_pkt.Payload[5]));
                                if (DebugLog)
                                    _logger?.Info(iap_pkt.Cmd_Id + "_RESPONSE CMD_STATUS : " + Cmd_Status_Fbd + ", ENG_STATUS :" + Engine_Status_Fbd + " CALC_CRC : 0x" + Crc_Fbd.ToString("X"));
                                Fbd_Status = true;
                                ReleaseRxStatusOnce();
                            }
                            break;
                        case IAPPacket.CMD_ID.NODE_INFO_REQUEST:
                            // Twenty-three bytes: status, engine status, max speed code,
                            // big-endian max payload in bytes 3 and 4, version in bytes 5 to 7,
                            // month in 8, day in 9, year offset in 10, and part number in 11 to
                            // 22.
                            if (23 == iap_pkt.Payload.Count())
                            {
                                Cmd_Status_Fbd = (IAPPacket.CMD_STATUS)iap_pkt.Payload[0];
                                Engine_Status_Fbd = (IAPPacket.ENGINE_STATUS)iap_pkt.Payload[1];
                                Max_Speed_Fbd = (IAPPacket.SPEED)iap_pkt.Payload[2];
                                Max_Payload_Fbd = (ushort)(iap_pkt.Payload[3] << 8 | (iap_pkt.Payload[4]));
                                SoftwareVersion.SetVersion(iap_pkt.Payload[5], iap_pkt.Payload[6], iap_pkt.Payload[7]);
                                // Day comes from byte 9 and month from byte 8, matching the
                                // parameter order of SetReleaseDate.
                                SoftwareVersion.SetReleaseDate(iap_pkt.Payload[9], iap_pkt.Payload[8], iap_pkt.Payload[10]);
                                for (byte i = 0; i < 12; i++)
                                {
                                    Part_Number_Fbd[i] = iap_pkt.Payload[11 + i];
                                }
                                if (DebugLog)
                                {
                                    _logger?.Info($"{iap_pkt.Cmd_Id}_RESPONSE CMD_STATUS : {Cmd_Status_Fbd}" +
                                       $", ENG_STATUS :{Engine_Status_Fbd}");


                                    _logger?.Info("MAX_SUPPORTED_SPEED : " + Max_Speed_Fbd + ",  MAX_PAYLOAD_SIZE  : " + Max_Payload_Fbd);

                                    _logger?.Info("SW_VER: " + SoftwareVersion.ToString());
                                    _logger?.Info("SOFTWARE DATE:" + SoftwareVersion.ReleaseDate.ToString("yyyy/MM/dd"));
                                    _logger?.Info("PART_NUMBER : " + Part_Number_Fbd.ToString());
                                }

                                Fbd_Status = true;
                                ReleaseRxStatusOnce();
                            }
                            break;
                    }
                }
            }
        }

        #endregion

        #region  IAP Functionality // Publish, Command transfer, Received reply handling

        /// <summary>
        /// Sends PUBLISH_ALIVE to the public node every 200 ms plus send time. Each send takes a
        /// message count through SendIAP.
        /// </summary>
        void KeepAliveThread()
        {
            while (Mode_Engage)
            {
                PublishAlive();
                Task.Delay(200).Wait();
            }
        }


        readonly object rxstatuslock = new object();
        void RestartRxStatusMutex()
        {
            // The lock stops this swap from interleaving with a release coming from the receive
            // handler.
            lock (rxstatuslock)
            {
                try
                {
                    // Releasing the old semaphore wakes any thread still waiting on it. A
                    // semaphore already at its maximum throws SemaphoreFullException, which is
                    // swallowed.
                    RxStatus?.Release();
                }
                catch
                {
                }
                // The new semaphore starts unsignaled with a maximum of 1, so the next WaitOne
                // blocks until a reply or Stop_Programming releases it.
                RxStatus = new Semaphore(0, 1);
            }
        }

        void ReleaseRxStatusOnce()
        {
            lock (rxstatuslock)
            {
                try
                {
                    // Several releases before a wait collapse into one signal, since each release
                    // after the first throws SemaphoreFullException and is swallowed.
                    RxStatus?.Release();
                }
                catch
                {
                }
            }
        }

        #endregion

        #region Immediate Send Functions

        void Init_Queue()
        {
            QueueMsg.Clear();
            QueueIsAddrValid.Clear();
            QueueAddr.Clear();
            QueueMsgWriteIndex = 0;
            Fbd_Status = false;
            QueueMsgWriteIndex = 0;
            MsgRetry_Count = 0;
        }

        /// <summary>
        /// The Node and Publish methods send at once and bypass the queue. Their replies still go
        /// through ParseSimplePeltarenMessage and can release RxStatus.
        /// </summary>
        public void NodeSetAddress(uint address)
        {
            // Big-endian on the wire: 0x00001000 becomes 00 00 10 00 on a little-endian host.
            byte[] Data = BitConverter.GetBytes(address);
            if (BitConverter.IsLittleEndian)
            {
                Data = Data.Reverse().ToArray();
            }

            Address = address;
            _logger?.Info("Set Address : 0x" + address.ToString("X"));
            SendIAP(IAPPacket.CMD_ID.NODE_SET_ADDRESS, Destn_Node, Data);
        }

        public void NodeValidateAddress()
        {
            _logger?.Info("Validate Address - BLOCK_START_ADDRESS : 0x" + Address.ToString("X") + "");
            SendIAP(IAPPacket.CMD_ID.NODE_VALIDATE_ADDRESS, Destn_Node);
        }

        /// <summary>
        /// data is sent unchanged as the payload; the node writes at whatever address it last
        /// received through a set address.
        /// </summary>
        public void NodeWrite(byte[] data)
        {
            _logger?.Info("Write at : 0x" + Address.ToString("X"));
            SendIAP(IAPPacket.CMD_ID.NODE_WRITE, Destn_Node, data);
        }

        public void NodeReadReq(ushort size)
        {
            // Two bytes, high byte first.
            byte[] Data = BitConverter.GetBytes(size);
            if (BitConverter.IsLittleEndian)
            {
                Data = Data.Reverse().ToArray();
            }
            _logger?.Info("Read from : 0x" + Address.ToString("X") + " , READ_SIZE : " + size.ToString());
            SendIAP(IAPPacket.CMD_ID.NODE_READ_REQUEST, Destn_Node, Data);
        }

        public void NodeChipErase()
        {
            NodeErase(IAPPacket.ERASE_TYPE.ERASE_CHIP);

        }
        public void NodeErase(IAPPacket.ERASE_TYPE erase_type)
        {
            byte[] Data = new byte[1] { (byte)erase_type };
            _logger?.Info("Erase mode : " + erase_type.ToString());
            SendIAP(IAPPacket.CMD_ID.NODE_ERASE, Destn_Node, Data);
        }

        public void NodeCrcReq(uint start_address, uint end_address)
        {
            // Eight bytes: the start address, then the end address, each big-endian. 0x1000 and
            // 0x1FFF give 00 00 10 00 00 00 1F FF.
            byte[] Data = { 0, 0, 0, 0, 0, 0, 0, 0 };

            byte[] startaddress = BitConverter.GetBytes(start_address);
            if (BitConverter.IsLittleEndian)
            {
                startaddress = startaddress.Reverse().ToArray();
            }

            byte[] endaddress = BitConverter.GetBytes(end_address);
            if (BitConverter.IsLittleEndian)
            {
                endaddress = endaddress.Reverse().ToArray();
            }

            for (byte i = 0; i < startaddress.Length; i++)
            {
                Data[i] = startaddress[i];
            }
            for (byte i = 0; i < endaddress.Length; i++)
            {
                Data[(i + 4)] = endaddress[i];
            }
            _logger?.Info("Crc Request - START_ADDRESS : 0x" + start_address.ToString("X") + ", END ADDRESS : 0x" + end_address.ToString("X"));
            SendIAP(IAPPacket.CMD_ID.NODE_CRC_REQUEST, Destn_Node, Data);
        }

        public void NodeInfoReq()
        {
            if (DebugLog)
                _logger?.Info("Info - NODE :" + Destn_Node);
            SendIAP(IAPPacket.CMD_ID.NODE_INFO_REQUEST, Destn_Node);
        }

        public void NodeStatusReq()
        {
            SendIAP(IAPPacket.CMD_ID.NODE_STATUS_REQUEST, Destn_Node);
        }

        /// <summary>
        /// Publish messages go to IAPPacket.PUBLIC_NODE rather than Destn_Node.
        /// </summary>
        public void PublishAlive()
        {
            SendIAP(IAPPacket.CMD_ID.PUBLISH_ALIVE, IAPPacket.PUBLIC_NODE);
        }

        public void PublishGo()
        {
            _logger?.Info("### Publish Go");
            SendIAP(IAPPacket.CMD_ID.PUBLISH_GO, IAPPacket.PUBLIC_NODE);
        }

        public void PublishReset()
        {
            _logger?.Info("### PublishReset");
            SendIAP(IAPPacket.CMD_ID.PUBLISH_RESET, IAPPacket.PUBLIC_NODE);
        }

        public void PublishSpeedChange(byte bus_speed)
        {
            _logger?.Info($"### Change Speed to : {bus_speed.ToString()} ");
            byte[] data = new byte[1] { bus_speed };
            SendIAP(IAPPacket.CMD_ID.PUBLISH_SPEED_CHANGE, IAPPacket.PUBLIC_NODE, data);
        }

        #endregion

        #region Queue Sending Function

        /// <summary>
        /// QueueAddr gets the address, so a reply reporting it can move the index back to this
        /// entry.
        /// </summary>
        void QueueNodeSetAddress(uint address)
        {
            byte[] Data = BitConverter.GetBytes(address);
            if (BitConverter.IsLittleEndian)
            {
                Data = Data.Reverse().ToArray();
            }

            Address = address;
            QueueIsAddrValid.Add(true);
            QueueAddr.Add(address);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_SET_ADDRESS, Destn_Node, Data);
        }

        void QueueNodeValidateAddress()
        {
            _logger?.Info($"Validate Address - BLOCK_START_ADDRESS : 0x{Address.ToString("X")}");
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0); //Just to keep address count as in Node Write
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_VALIDATE_ADDRESS, Destn_Node);
        }

        void QueueNodeWrite(byte[] data)
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0); //Just to keep address count as in Node Write
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_WRITE, Destn_Node, data);
        }

        void QueueNodeWrite(byte[] data, uint address)
        {
            QueueIsAddrValid.Add(true);
            QueueAddr.Add(address);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_WRITE, Destn_Node, data);
        }
        void QueueNodeReadReq(ushort size)
        {
            byte[] Data = BitConverter.GetBytes(size);
            _logger?.Info($"QueueNodeReadReq : 0x{size.ToString()}");
            if (BitConverter.IsLittleEndian)
            {
                Data = Data.Reverse().ToArray();
            }
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_READ_REQUEST, Destn_Node, Data);
        }

        void QueueNodeErase(IAPPacket.ERASE_TYPE erase_type)
        {
            byte[] Data = new byte[1] { (byte)erase_type };
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_ERASE, Destn_Node, Data);
        }

        void QueueNodeCrcReq(uint start_address, uint end_address)
        {
            byte[] Data = { 0, 0, 0, 0, 0, 0, 0, 0 };

            byte[] startaddress = BitConverter.GetBytes(start_address);
            _logger?.Info($"QueueNodeCrcReq : 0x{start_address.ToString()} , 0x{end_address.ToString()}");
            if (BitConverter.IsLittleEndian)
            {
                startaddress = startaddress.Reverse().ToArray();
            }

            byte[] endaddress = BitConverter.GetBytes(end_address);
            if (BitConverter.IsLittleEndian)
            {
                endaddress = endaddress.Reverse().ToArray();
            }

            for (byte i = 0; i < startaddress.Length; i++)
            {
                Data[i] = startaddress[i];
            }
            for (byte i = 0; i < endaddress.Length; i++)
            {
                Data[(i + 4)] = endaddress[i];
            }
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_CRC_REQUEST, Destn_Node, Data);

        }

        void QueueNodeInfoReq()
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_INFO_REQUEST, Destn_Node);
        }

        void QueueNodeStatusReq()
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_STATUS_REQUEST, Destn_Node);
        }

        /// <summary>
        /// addrupdate only sets the QueueIsAddrValid flag; QueueAddr still gets 0.
        /// </summary>
        void QueueNodeStatusReq(bool addrupdate)
        {
            QueueIsAddrValid.Add(addrupdate);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.NODE_STATUS_REQUEST, Destn_Node);
        }
        void QueuePublishAlive()
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.PUBLISH_ALIVE, IAPPacket.PUBLIC_NODE);
        }

        void QueuePublishGo()  // Go IAP Device to IDLE mode 
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.PUBLISH_GO, IAPPacket.PUBLIC_NODE);
        }

        void QueuePublishReset() // Reset IAP MCU device
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            QueueWriteCmd(IAPPacket.CMD_ID.PUBLISH_RESET, IAPPacket.PUBLIC_NODE);
        }

        void QueuePublishSpeedChange(byte bus_speed) // Change bus speed
        {
            QueueIsAddrValid.Add(false);
            QueueAddr.Add(0);
            byte[] Data = new byte[1] { bus_speed };
            QueueWriteCmd(IAPPacket.CMD_ID.PUBLISH_SPEED_CHANGE, IAPPacket.PUBLIC_NODE, Data);
        }

        #endregion

        #region IAP Messages

        /// <summary>
        /// Stamps a new count on every send, including resends of a queued packet, whose stored
        /// object is changed. Replies are then matched against this newest count.
        /// </summary>
        void SendIAP(IAPPacket iap_pkt)
        {
            iap_pkt.Count = Msg_Count;
            iap_pkt.Fbd_Status = false; // Just to clear the status

            // Logs the gap when more than 200 ms have passed since the previous send.
            if (MsgTranTimeWatch.ElapsedMilliseconds > 200)
                _logger?.Info($"Interframe delay in milli second : {MsgTranTimeWatch.ElapsedMilliseconds.ToString()}");

            MsgTranTimeWatch.Restart();
            AliveTimeout.Restart();
            commDevice.SendMessage(iap_pkt.Destination, IAPPacket.SAP, iap_pkt.ToMessagePayload(), false, 200);
        }

        void SendIAP(IAPPacket.CMD_ID cmd, byte node)
        {
            SendIAP(cmd, node, null);
        }

        void SendIAP(IAPPacket.CMD_ID cmd, byte node, byte[] data)
        {
            IAPPacket iap_pkt = new IAPPacket();
            iap_pkt.Source = Source;
            iap_pkt.Cmd_Id = cmd; // store the CMD ID
            iap_pkt.Destination = node; // store destination node
            if (data != null)
            {
                iap_pkt.Payload.AddRange(data);
            }
            SendIAP(iap_pkt);

        }

        void QueueWriteCmd(IAPPacket iap_pkt)
        {
            QueueMsg.Add(iap_pkt);
        }

        void QueueWriteCmd(IAPPacket.CMD_ID cmd, byte node)
        {
            QueueWriteCmd(cmd, node, null);
        }

        /// <summary>
        /// Builds the same packet as SendIAP but stores it instead of sending; Count is left for
        /// SendIAP to stamp at send time.
        /// </summary>
        void QueueWriteCmd(IAPPacket.CMD_ID cmd, byte node, byte[] data)
        {
            IAPPacket iap_pkt = new IAPPacket();
            iap_pkt.Source = Source;
            iap_pkt.Cmd_Id = cmd; // store the CMD ID
            iap_pkt.Destination = node; // store destination node
            if (data != null)
            {
                iap_pkt.Payload.AddRange(data);
            }
            QueueWriteCmd(iap_pkt);
        }

        /// <summary>
        /// Sends the entry at the index without advancing it; only a good reply moves the index.
        /// </summary>
        bool SendQueueCmd()
        {
            bool ret = false;
            if (QueueMsg.Count() > QueueMsgWriteIndex)
            {
                SendIAP(QueueMsg[QueueMsgWriteIndex]);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Stops at Count, so repeated calls at the end leave the index equal to Count.
        /// </summary>
        void UpdateQueueMsgWriteIndex()
        {
            if (QueueMsg.Count() > QueueMsgWriteIndex)
            {
                QueueMsgWriteIndex++;
            }
        }

        /// <summary>
        /// Linear search for the first entry whose QueueAddr equals address, falling back to a
        /// single step forward when none matches. Placeholder 0 entries match a reported address of
        /// 0. A reported image start matches the set-address entry before the first write, so that
        /// set address is sent again first.
        /// </summary>
        void UpdateQueueMsgWriteIndex(uint address)
        {
            UInt16 i;
            for (i = 0; i < QueueAddr.Count(); i++)
            {
                if (address == QueueAddr[i])
                {
                    QueueMsgWriteIndex = i;
                    break;
                }
            }
            if (i >= QueueAddr.Count())
            {
                UpdateQueueMsgWriteIndex();
            }
        }
        #endregion
    }
}
