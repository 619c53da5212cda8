/*
 * Connects one device to request/response queries over the Reveal protocol and routes all incoming
 * traffic. The constructor builds the waitable-message factories, a RevealHandler, a
 * DeviceMessageHandler and an IAPHandler over one IDevice. By default it also starts a background
 * loop that pulls messages from the device and passes each to ParseMessage, which sends
 * ExtendedSimplePeltarenPacket instances to the Reveal and IAP handlers and everything else to the
 * device handler. Each query method builds an ack entry and a result entry that share an id
 * derived from idCount, queues matching waitable messages, sends a RevealPacket through
 * RevealHandler.RequestData and returns the result entry. Load subscriptions poll GetLoadData on a
 * background loop governed by one shared flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZalreLin.Packets;
using ZalreLin;
using TALVONIA.API05WaitableMessages;
using TALVONIA.APIWaitableMessages;
using TALVONIA.OpcodesResultData;
using ProgramAgentLib;
using ZalreLin.Utilities.Logger;
using TALVONIA.Reveal;
using System.Threading;
using TALVONIA.IAP;
using TALVONIA.DeviceMessages;
using TALVONIA.APIWaitableMessages;
using TALVONIA.API0141WaitableMessages;
using TALVONIA.API17WaitableMessages;
using TALVONIA.API03WaitableMessages;
using TALVONIA.API11WaitableMessages;
using TALVONIA.API18WaitableMessages;
using TALVONIA.API0221WaitableMessages;
using TALVONIA.API19Type5V0WaitableMessages;
using TALVONIA.API07WaitableMessages;
using TALVONIA.API10WaitableMessages;
using ZalreLin.Common;


namespace TALVONIA
{
    public partial class NucleusHandler : IDisposable, IMessageHandler
    {
        #region Fields

        /// <summary>
        /// Built from the device in the constructor; the Agent property can later replace it, and
        /// SetLogger calls into whatever instance is held at that moment.
        /// </summary>
        private IAPHandler agent;
        private IDevice deviceLocal;
        /// <summary>
        /// Each apiNNN field below is a factory for the waitable messages of one API family; the
        /// query methods ask them for the entry that a given response must match.
        /// </summary>
        private APIWaitableMessages.API001WaitableMessages api001WaitableMessages;
        private APIWaitableMessages.API009WaitableMessages api009WaitableMessages;
        private API05WaitableMessages.API005WaitableMessages api005WaitableMessages;
        private API11WaitableMessages.API011WaitableMessages api011WaitableMessages;
        private API03WaitableMessages.API003WaitableMessages api003WaitableMessages;
        private API18WaitableMessages.API018WaitableMessages api018WaitableMessages;
        private API07WaitableMessages.API007WaitableMessages api007WaitableMessages;
        private API19Type5V0WaitableMessages.API019Type5V0WaitableMessages api019Type5V0WaitableMessages;
        private API10WaitableMessages.API010WaitableMessages api010WaitableMessages;
        private API0221WaitableMessages.API221WaitableMessages api221WaitableMessages;
        private APIWaitableMessages.API220WaitableMessages api220WaitableMessages;
        private API17WaitableMessages.API017WaitableMessages api017WaitableMessages;
        private API0141WaitableMessages.API141WaitableMessages api141WaitableMessages;
        private API0221WaitableMessages.API201WaitableMessages api201WaitableMessages;
        /// <summary>
        /// Receives every ExtendedSimplePeltarenPacket through ParseMessage and performs the
        /// send-and-wait in every query method, so it is shared by the receive loop and all
        /// callers.
        /// </summary>
        private Reveal.RevealHandler revealHandler;
        /// <summary>
        /// Gets every received message that is not an ExtendedSimplePeltarenPacket.
        /// </summary>
        private DeviceMessageHandler deviceMessageHandler;
        /// <summary>
        /// Numeric suffix appended to each request's message id; it is advanced after every request
        /// so that concurrent requests register distinct ids in their waitable queues.
        /// </summary>
        private int idCount;
        private List<byte> binFileData = new List<byte>();

        // Variables used to download .bin files
        private uint acuDownloadSFIndex;
        private byte RevealMaxSize;
        private byte api007DataFlashAlignment;
        private SFDownloadState downloadState;
         
        private OpcodesResultData.SettingFileInfo settingsFileInfo;
        private ILogger logger;
        private int current_progress;
        private byte MsgMaxSize;
        private CancellationTask cancelFirmwareDownloadViaHTTP = new CancellationTask();
        private CancellationTokenSource cancelPCControl;
        private CancellationTokenSource cancelDownload;
        private CancellationTokenSource cancelFirmwareDownload = new CancellationTokenSource();
        private CancellationTokenSource cancelGetMessages;
        private CancellationTokenSource cancelSimulateHeartbeat;
        private Dictionary<byte, CancellationTask> srConditionsTasks = new Dictionary<byte, CancellationTask>();
        private Task rxTask;
        /// <summary>
        /// Single flag polled by every loop started in SubscribeToVariableData; clearing it stops
        /// all of them, not just one index.
        /// </summary>
        private bool subscribed;
        /// <summary>
        /// Condition of the outer receive loop in RXTask; it is set to true only when the
        /// constructor starts that loop, and the inner drain loop also stops as soon as it reads
        /// false.
        /// </summary>
        private bool isRunning;
        private WaitableRevealMessage waitableMessage;
        private readonly byte SECTION_HEADER_SIZE_IN_BYTES = 2;
        private int crcPosition;
        private int endOfSF;
        private Func<byte[], byte[]> regulationsRequest;
        private UInt16 sfSectionCrc;
        private UInt16 sfSectionSize;
        private byte[] sfSectionData;
        private byte[] maxPacketSizeBytes;
        #endregion
        #region Properties

        /// <summary>
        /// IAP Agent
        /// </summary>
        public IAPHandler Agent { get { return agent; } set { agent = value; } }

        /// <summary>
        /// Only code inside this class can assign this value; nothing in the query methods here
        /// changes it.
        /// </summary>
        public OpcodesResultData.SettingFileProgress Progress { get; private set; }

        /// <summary>
        /// this function sets a Logger to log debug messages.
        /// </summary>
        /// <param name="logger">Logger</param>
        public void SetLogger(ILogger logger)
        {
            // Stores the logger for the receive loop and then passes it on, so RXTask begins
            // logging on its next message without a restart.
            this.logger = logger;
            // Relies on agent being non-null; the constructor always sets it, but a null assigned
            // through the Agent setter would make this call throw.
            this.agent.SetLogger(logger);
            this.revealHandler.SetLogger(logger);
        }

        #endregion
        #region Constructor
        /// <summary>
        /// Constructor used to Initialize the object.
        /// </summary>
        /// <param name="device">IDevice</param>
        /// <param name="revealHandlerInstance">RevealHandler</param>
        /// <param name="disableGetMessage">Disables the message receiving task</param>
        public NucleusHandler(IDevice device, Reveal.RevealHandler revealHandlerInstance, bool disableGetMessage = false)
        {
            // All waitable factories are created before the receive task starts, so a message that
            // arrives at once never finds them null.
            api005WaitableMessages = new API005WaitableMessages();
            api001WaitableMessages = new API001WaitableMessages();
            api007WaitableMessages = new API007WaitableMessages();
            api011WaitableMessages = new API011WaitableMessages();
            api003WaitableMessages = new API003WaitableMessages();
            api018WaitableMessages = new API018WaitableMessages();
            api009WaitableMessages = new API009WaitableMessages();
            api010WaitableMessages = new API010WaitableMessages();
            api017WaitableMessages = new API017WaitableMessages();
            api019Type5V0WaitableMessages = new API019Type5V0WaitableMessages();
            api221WaitableMessages = new API221WaitableMessages();
            api220WaitableMessages = new API220WaitableMessages();
            api141WaitableMessages = new API141WaitableMessages();
            api201WaitableMessages = new API201WaitableMessages();

            // Created before RXTask is launched, because the loop passes this token to every
            // GetMessage call.
            cancelGetMessages = new CancellationTokenSource();
            this.revealHandler = revealHandlerInstance;
            this.deviceLocal = device;
            // Both handlers wrap the same device instance that the receive loop reads from.
            this.deviceMessageHandler = new DeviceMessageHandler(deviceLocal);
            this.agent = new IAPHandler(deviceLocal);

            // With disableGetMessage set, no loop reads from the device, rxTask stays null, and
            // received messages reach the handlers only if the caller passes them to ParseMessage.
            if (!disableGetMessage)
            {
                this.isRunning = true;
                // Runs RXTask on a thread-pool thread, so ParseMessage and every handler it calls
                // run on that thread rather than on the caller's.
                rxTask = Task.Run(() => { this.RXTask(); });
            }
        }

        /// <summary>
        /// Constructor used to Initialize the object.
        /// Defaults the revealHandler from the device parameter.
        /// </summary>
        public NucleusHandler(IDevice device, bool disableGetMessage = false) : this(device, new Reveal.RevealHandler(device, true), disableGetMessage)
        {
        }

        /// <summary>
        /// Null when the constructor was told to skip the receive task; otherwise reports the state
        /// of the loop started in the constructor.
        /// </summary>
        public TaskStatus? RXTaskStatus => rxTask?.Status;

        #endregion
        #region Methods

        /// <summary>
        /// This method is used to process the message that is being received.
        /// </summary>
        private void RXTask()
        {
            // The outer loop survives any exception from reading or parsing: the catch below logs
            // it and the next iteration tries again.
            while (this.isRunning)
            {

                try
                {

                    bool next = false;
                    // Drains the device in one burst: it keeps reading while GetMessage returns a
                    // message and isRunning is still true, and falls through to the pause on the
                    // first null.
                    do
                    {
                        next = false;
                        // The cancelGetMessages token passes into the read, so cancelling that
                        // source affects this call as GetMessage handles it.
                        IMessage msg = deviceLocal.GetMessage(cancelGetMessages.Token);

                        if (msg != null)
                        {
                            // Captured before parsing, so a stop flag cleared while a message is
                            // being handled still lets this one message finish and then leaves the
                            // drain loop.
                            next = this.isRunning;
                            // Parsing comes before logging, so a message whose parsing throws is
                            // not written to the debug log; only the exception is logged in the
                            // catch.
                            this.ParseMessage(msg);
                            logger?.Debug(msg.ToString());
                        }      
                    }
                    while (next);

                    // Pauses about 30 ms only after the device returns no message, so bursts are
                    // handled back to back while idle polling stays light. The wait blocks this
                    // worker thread.
                    Task.Delay(30).Wait();
                }
                catch ( Exception ex)
                {
                    logger?.Error(ex, "NucleusHandler ParseMessage Exception");
                }
            }
        }

        /// <summary>
        /// This method is used to process the message that is being received.
        /// </summary>
        public void ParseMessage(ZalreLin.Packets.IMessage msg)
        {
            // Type decides the route: packets of this type go to both the Reveal handler and the
            // IAP agent and never to the device handler; all other messages go only to the device
            // handler.
            if (msg is ExtendedSimplePeltarenPacket)
            {
                // The Reveal handler sees the packet first, then the agent gets the same instance
                // cast to its concrete type.
                this.revealHandler.ParseMessage(msg);
                this.agent.ParseMessage(msg as ExtendedSimplePeltarenPacket);
                return;
            }

            this.deviceMessageHandler.ParseMessage(msg);
        }

        #region Reveal & Peltaren Agent
        #region General
        /// <summary>
        /// Gets the maximum message size to communicate with the target.
        /// </summary>
        /// <param name="target">Target</param>
        /// <returns>Returns the maximum message size.</returns>
        public async Task<GetMaxMessageSize> GetMaxPackageSize(byte target, int timeout = 2000)
        {
            // The post-increment here and the one further down advance idCount by two for this
            // request. The ack entry's id is the result id with "ACK" prepended, which is how the
            // two are told apart in the queue.
            string messageId = "GetMaxmessageSize" + idCount++;
            List<IRevealData> revealData = new List<IRevealData>();

            // revealData holds the objects handed to RequestData, in order: the ack record, then
            // the result record that is returned.
            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new GetMaxMessageSize() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // The queue registers one waitable for the result and one for the ack. The ack
            // waitable takes the same two numbers as the first two RevealPacket arguments below,
            // so the ack is matched to this request type.
            WaitableRevealMessage wrm = this.api001WaitableMessages.GetMaxPackage(messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 1, 17);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            // Sent with an empty payload; only the target byte differs between calls.
            RevealPacket request = new RevealPacket(1, 17, 0, target, new byte[] { });

            idCount++;

            // Awaits the exchange with the given timeout in milliseconds; any outcome is left for
            // RequestData to record.
            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            // Returns the instance that was put into revealData, so the caller sees whatever
            // RequestData recorded on it; this method writes nothing to it after the request.
            return main as GetMaxMessageSize;

        }
        #endregion General

        #region Node Access
        /// <summary>
        /// gets the reveal nodes in the target.
        /// </summary>
        /// <param name="target">Target</param>
        /// <returns>Returns the reveal nodes in the target.</returns>
        public async Task<RevealNodes> GetRevealNodes(byte target, int timeout = 2000)
        {
            // Unlike GetMaxPackageSize, the id is built without incrementing, so idCount advances
            // once per call, at the increment before the send.
            string messageId = "GetRevealNodes" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new RevealNodes() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api003WaitableMessages.GetRevealNodesWaitableMessage(messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 3, 1);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);


            // The pair 3 and 1 matches the pair given to the ack waitable above; a mismatch would
            // leave the ack unmatched until the timeout.
            RevealPacket request = new RevealPacket(3, 1, 0, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as RevealNodes;
        }
        #endregion Node Access

        #region Load Access
        /// <summary>
        /// gets the Reveal Apis in the target.
        /// </summary>
        /// <param name="target">Target</param>
        /// <returns>Returns the Reveal Apis.</returns>
        public async Task<RevealApis> GetRevealApis(byte target, int timeout = 2000)
        {
            // idCount advances both here and before sending, by two in total, as in
            // GetMaxPackageSize.
            string messageId = "GetRevealApis" + idCount++;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new RevealApis() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api003WaitableMessages.GetRevealApisWaitableMessage(messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 3, 3);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(3, 3, 0, target, new byte[] { });

            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as RevealApis;

        }

        /// <summary>
        /// gets reveal api informmation from a certain target.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="apiId">ApiIdentifier</param>
        /// <returns>Returns the reveal api informmation</returns>
        public async Task<ApiInfo> GetApiInfo(byte target, byte apiId, int timeout = 2000)
        {
            string messageId = "GetApiInfo" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new ApiInfo() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // Both the waitable and the request payload carry apiId, so the expected response is
            // tied to the API that was asked about.
            WaitableRevealMessage wrm = this.api003WaitableMessages.GetApiInfoWaitableMessage(apiId, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 3, 5);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);


            RevealPacket request = new RevealPacket(3, 5, 0, target, new byte[] { apiId });

            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as ApiInfo;

        }

        /// <summary>
        /// Gets all the instances in the target lower. (instances under the target node.)
        /// </summary>
        /// <param name="target">Target</param>
        public async Task<InstanceInfo> GetInstanceInfo(byte target, int timeout = 2000)
        {
            // Same pattern as the methods above, with the pair 3 and 7 used for both the ack
            // waitable and the request.
            string messageId = "InstanceInfo" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new InstanceInfo() { MessageId = messageId };
            revealData.Add(main);


            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api003WaitableMessages.GetInstanceInfoWaitableMessage(messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 3, 7);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(3, 7, 0, target, new byte[] { });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as InstanceInfo;
        }

        /// <summary>
        /// Gets information about a specific load.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="loadID">Load ID</param>
        /// <returns>Returns information about the specific load.</returns>
        public async Task<LoadData> GetLoadData(byte target, byte loadID, int timeout = 2000)
        {
            string messageId = "LoadData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new LoadData() { MessageId = messageId };
            revealData.Add(main);


            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // The single-load waitable and payload both carry loadID; GetAllLoadData uses the same
            // waitable factory with 255 in this place.
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetLoadDataWaitableMessage(loadID, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 2);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(5, 2, 0, target, new byte[] { loadID });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as LoadData;
        }

        /// <summary>
        /// Gets all the Loads.
        /// </summary>
        /// <param name="target">Target</param>
        public async Task<AllLoadData> GetAllLoadData(byte target, int timeout = 2000)
        {
            // Sends the same request as GetLoadData with 255 in the load byte, but returns an
            // AllLoadData result object instead of LoadData.
            string messageId = "AllLoadData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new AllLoadData() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetLoadDataWaitableMessage(255, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 2);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(5, 2, 0, target, new byte[] { 255 });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as AllLoadData;
        }

        /// <summary>
        /// Subscribe to a load index.
        /// </summary>
        public void SubscribeToVariableData(byte target, uint index, Action<Task<LoadData>> callback)
        {
            // Set before the loop starts, so the first check inside the task already sees true.
            this.subscribed = true;
            Task.Run
                (() =>
            {
                // Each subscription starts its own loop; calling this twice runs two loops, and
                // both read the one shared flag.
                while (this.subscribed)
                {
                    // The cast keeps only the low byte of index: 300 becomes 44. GetLoadData is
                    // not awaited, so a new request starts about every 50 ms even while earlier
                    // ones are still waiting out their timeout, and callback runs once per request
                    // as each task completes.
                    GetLoadData(target, (byte)index).ContinueWith(callback);
                    // Blocks the pool thread for the pause, which sets how often requests start.
                    Task.Delay(50).Wait();
                }
            });
        }

        /// <summary>
        /// Unsubscribe to a load index.
        /// </summary>
        public void UnsubscribeToVariableData(byte target, uint index)
        {
            // target and index are ignored: this clears the shared flag, so every subscription
            // loop stops after its current pass, and requests already started may still invoke
            // their callbacks.
            this.subscribed = false;
        }

        /// <summary>
        /// Syncronous version of GetLoadData.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="loadID">Load ID</param>
        /// <returns>Returns Information of the specific Load.</returns>
        private LoadData GetLoadDataSync(byte target, byte loadID)
        {
            // Blocks the calling thread until the async request and its timeout finish; a fault in
            // the task comes out of Wait wrapped in an AggregateException.
            Task<LoadData> task = GetLoadData(target, loadID);
            task.Wait();
            return task.Result;
        }
        /// <summary>
        /// Gets the LLI data by position.
        /// It sends a request to gets LLI data from a certain nodeId, lliType and lliPosition.
        /// the LLI has an abstraction of it in Loads (Load1, Load(lliPosition)... )
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="lliType">LLI type</param>
        /// <param name="lliPosition">LLI position</param>
        public async Task<LLIData> GetLLIData(byte target, byte lliType, byte lliPosition, int timeout = 2000)
        {
            string messageId = "LLIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new LLIData() { MessageId = messageId };
            revealData.Add(main);


            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // The waitable and the two-byte payload both carry lliType followed by lliPosition, in
            // the same order.
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetLLIDataWaitableMessage(lliType, lliPosition, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 3);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);


            RevealPacket request = new RevealPacket(5, 3, 0, target, new byte[] { lliType, lliPosition });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as LLIData;
        }
        /// <summary>
        /// Gets the LLI data by GI id.
        /// Looks up the LLI type and position of the GI id in the GI configuration and requests that LLI data.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="GiId">GI ID</param>
        public async Task<LLIData> GetLLIDataByGiId(byte target, byte GiId, int timeout = 2000)
        {            
            byte lliPosition = 0;
            byte tempLliIdType = 0;
            int index = -1;
            LLIData lliData = new LLIData();

            // Fetches the whole GI configuration first, so the call costs two round trips and the
            // same timeout applies to each.
            AllGIConfig result =await this.GetAllGIConfiguration(target, timeout);
            // On any result other than READY, returns a new LLIData that carries only the
            // configuration's result code, without making the second request.
            if (result.RequestResult != RequestDataResult.READY)
            {
                lliData.RequestResult = result.RequestResult ;
                return lliData;
            }

            // GiIds, LLiIds and LLiPositions are read as parallel arrays sharing one index. For
            // example, with GiIds [4, 9, 12] and GiId 9, the index is 1, so LLiIds[1] and
            // LLiPositions[1] are requested. Only the first occurrence of a repeated GI id is
            // used.
            index = result.GiIds.ToList().IndexOf(GiId);
            if ( index>= 0)
            {
                tempLliIdType = result.LLiIds[index];
                lliPosition = result.LLiPositions[index];

                lliData = await GetLLIData(target, tempLliIdType, lliPosition, timeout);
            }
            else
            {
                // A GI id missing from the configuration yields INVALID instead of a request.
                lliData.RequestResult = RequestDataResult.INVALID;
            }
            return lliData as LLIData;

        }
        /// <summary>
        /// Gets all the LLI Data
        /// </summary>
        /// <param name="target">Target</param>
        public async Task<AllLLIData> GetAllLLIData(byte target, int timeout = 2000)
        {
            // Uses the same 5 and 3 pair and ack as GetLLIData, but with the all-data waitable and
            // 255 as a single payload byte.
            string messageId = "AllLLIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new AllLLIData() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetAllLLIDataWaitableMessage(messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 3);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(5, 3, 0, target, new byte[] { 255 });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as AllLLIData;
        }

        /// <summary>
        /// Gets LLI data with the HmiLLIReadingInformation:
        /// Sends a request to gets Hmi LLI data from a certain nodeId, lliType and lliPosition.
        /// the HmiLLI has an abstraction of it in the Loads and GIs (Load1 & GI1, Load(lliPosition) & GI(lliPosition)... ).
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="lliType">LLI type</param>
        /// <param name="lliPosition">LLI position</param>
        public async Task<LLIData> GetHmiLLIData(byte target, byte lliType, byte lliPosition, int timeout = 2000)
        {
            // This message id prefix matches the one in GetLLIData; only idCount keeps the two
            // apart when both are in flight.
            string messageId = "LLIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new LLIData() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // Unlike the non-HMI variant, this waitable factory also receives the target.
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetHmiLLIDataWaitableMessage(target, lliType, lliPosition, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 22);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);


            RevealPacket request = new RevealPacket(5, 22, 0, target, new byte[] { lliType, lliPosition });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as LLIData;
        }

        /// <summary>
        /// Gets all LLI data with the HmiLLIReadingInformation.
        /// </summary>
        /// <param name="target">Target</param>
        public async Task<AllLLIData> GetAllHmiLLIData(byte target, int timeout = 2000)
        {
            // This message id prefix matches the one in GetAllLLIData; the pair 5 and 22 and the
            // target-aware waitable set it apart.
            string messageId = "AllLLIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new AllLLIData() { MessageId = messageId };
            revealData.Add(main);


            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetAllHmiLLIDataWaitableMessage(target, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 22);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(5, 22, 0, target, new byte[] { 255 });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as AllLLIData;
        }

        /// <summary>
        /// Gets Gi data with the GiReadingInformation.
        /// Sends a request to gets GI data from a certain nodeId and giId.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="giID">GiID</param>
        public async Task<GIData> GetGIData(byte target, byte giID, int timeout = 2000)
        {
            string messageId = "GIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new GIData() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // The single-GI request and GetAllGIData share this factory; the all variant passes
            // 255 in the giID place.
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetGIDataWaitableMessage(target, giID, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 4);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);


            RevealPacket request = new RevealPacket(5, 4, 0, target, new byte[] { giID });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as GIData;
        }

        /// <summary>
        /// Gets all GI data with the GiReadingInformation.
        /// </summary>
        /// <param name="target">Target</param>
        public async Task<AllGIData> GetAllGIData(byte target, int timeout = 2000)
        {
            string messageId = "AllGIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new AllGIData() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // 255 goes both into the waitable and into the payload, mirroring the single-GI call.
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetGIDataWaitableMessage(target, 255, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 4);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(5, 4, 0, target, new byte[] { 255 });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as AllGIData;
        }

        /// <summary>
        /// Gets GI data for sabbert hmi.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="gi">Gi</param>
        public async Task<HmiGIData> GetHmiGIData(byte target, byte gi, int timeout = 2000)
        {            
            // Takes a GI byte that is already combined; the overload below builds it from a type
            // and a position.
            string messageId = "HmiGIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new HmiGIData() { MessageId = messageId };
            revealData.Add(main);

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetHmiGIDataWaitableMessage(target, gi, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 21);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);

            RevealPacket request = new RevealPacket(5, 21, 0, target, new byte[] { gi });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as HmiGIData;
        }

        /// <summary>
        /// Gets GI data for sabbert hmi.
        /// </summary>
        /// <param name="target">Target</param>
        /// <param name="giType">GI type</param>
        /// <param name="giPosition">GI position</param>
        public async Task<HmiGIData> GetHmiGIData(byte target, byte giType, byte giPosition, int timeout = 2000)
        {
            string messageId = "HmiGIData" + idCount;
            List<IRevealData> revealData = new List<IRevealData>();

            IRevealData ack = new RevealAck() { MessageId = "ACK" + messageId };
            revealData.Add(ack);

            IRevealData main = new HmiGIData() { MessageId = messageId };
            revealData.Add(main);
            // The type goes in the top two bits and the position in the low six: giType 2 and
            // giPosition 5 give 0b10000101 = 133. A position above 63 is masked (70 becomes 6),
            // and type bits pushed past bit 7 are dropped by the byte cast (type 5 acts as 1).
            byte GiId = (byte)((giType << 6) | (((0b00111111) & giPosition)));

            WaitableRevealMessageQueue waitingRevealMessageQueue = new WaitableRevealMessageQueue();
            // The combined byte is used for both the waitable and the payload, so the match uses
            // the same value that was sent.
            WaitableRevealMessage wrm = this.api005WaitableMessages.GetHmiGIDataWaitableMessage(target, GiId, messageId);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);
            wrm = this.api001WaitableMessages.RevealAck("ACK" + messageId, 5, 21);
            waitingRevealMessageQueue.AddToMessageQueue(wrm, false);


            RevealPacket request = new RevealPacket(5, 21, 0, target, new byte[] { GiId });
            idCount++;

            await revealHandler.RequestData(revealData, request, waitingRevealMessageQueue, timeout);

            return main as HmiGIData;
        }
        #endregion Load Access

        #region Setting Files
        #region Upload
        #endregion Upload
        #region Download
        #endregion Download
        #endregion

        #region Generic IProtocolAccess Opcodes
        #region Session

        #endregion Session
        #endregion Generic IProtocolAccess Opcodes

        #region Firmware Update Access
        #region Send to M&D
        #endregion Send to M&D

        #region Send via  CAN
        #endregion Send via  CAN

        #region Send via RS-485
        #endregion Send via RS-485

        #region Send via HTTP
        #endregion Send via HTTP
        #endregion Firmware Update Access
        #endregion Reveal & Peltaren Agent

        #region General utility functions
        #endregion General utility functions

        #endregion Methods
        #region Helper Methods
        
        #endregion Helper Methods
    }
}
