using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZalreLin.Packets;
using ZalreLin;
using System.Threading;
using ZalreLin.Utilities;
using ZalreLin.Utilities.Logger;
using System.Text.RegularExpressions;


namespace TALVONIA.DeviceMessages
{
    /// <summary>
    /// Extension methods for Message Object
    /// </summary>
    public static class DeviceMessageExtensions
    {
        /// <summary>
        /// Converts data payload to JSON string 
        /// </summary>
        /// <param name="dm">Device Message Object</param>
        /// <returns>Json string from message data</returns>
        public static string ToJson(this DeviceMessage dm)
        {
            return Encoding.UTF8.GetString(dm.Data, 0, dm.Data.Length);
        }
    }

    /// <summary>
    /// Handler for Waitable (Temporarily Subscribed Device Messages) and subscribed callbacks for Device Messages
    /// </summary>
    public class DeviceMessageHandler : IMessageHandler, IDisposable
    {
        private ILogger logger;
        private IDevice localDevice;
        CancellationTokenSource cancelAllWaits;
        /// <summary>
        /// Constructor for Temporarily Subscribed Device Messages
        /// </summary>
        /// <param name="device"></param>
        public DeviceMessageHandler(IDevice device)
        {
            localDevice = device;
            cancelAllWaits = new CancellationTokenSource();
        }

        public void SetLogger(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Blocks until every pending wait has been released, so the handler can be torn down
        /// without waits left running.
        /// </summary>
        public void Dispose()
        {
            RequestCancellation().Wait();
        }



        /// <summary>
        /// Method to check the incoming messages for subscribed or temporarily subscribed messages
        /// </summary>
        /// <param name="message"></param>
        public void ParseMessage(IMessage message)
        {
            try
            {
                if (message is DeviceMessage)
                {
                    // This takes the same lock used when waits are added and removed, so the list
                    // is not changed while it is being walked.
                    lock (waitableSingleMessageHandle)
                    {
                        foreach(var queue in waitableMessageQueueQueue)
                        {
                            if(queue.CompareTo(message as DeviceMessage))
                            {
                                queue.ReleaseWait();
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                logger?.Error(ex, "DeviceMessageHandler ParseMessage Exception");
            }
        }

        List<WaitableDeviceMessageQueue> waitableMessageQueueQueue = new List<WaitableDeviceMessageQueue>();
        object waitableSingleMessageHandle = new Object();

        /// <summary>
        /// Blocking call to wait for device message, first subscribes to the device message and waits for 2 seconds for message to be received, then it unsubscribes from the Message
        /// </summary>
        /// <param name="message">Message of type WaitableDeviceMessage.</param>
        /// <returns>DeviceMessageResult: Enumaration with Ack, Nack, BitMatch</returns>
        public async Task<DeviceMessageResult> WaitDeviceMessage(WaitableDeviceMessage message, int timeout = 2000)
        {
            DeviceMessageResult messageMatch = new DeviceMessageResult() { ID = message.ID };

            WaitableDeviceMessageQueue queue = new WaitableDeviceMessageQueue();
            queue.AddToMessageQueue(message, false);

            lock (waitableSingleMessageHandle)
            {
                waitableMessageQueueQueue.Add(queue);
            }

            //Async wait until timeout
            bool matched = await Task.Run(() => { return message.Wait(timeout); }); //Don't use CancellationToken Here as it cancels as soon as Waitable Message is released
            lock (waitableSingleMessageHandle)
            {
                if (matched)
                {
                    messageMatch.Message = message.MessageMatch;
                    // A release caused by RequestCancellation also counts as matched, so the
                    // cancel flag is checked to tell the two cases apart.
                    messageMatch.RequestResult = cancelAllWaits.IsCancellationRequested ? DeviceMessageRequestResult.CANCELLED : DeviceMessageRequestResult.ACK;
                }
                else
                {
                    messageMatch.RequestResult = cancelAllWaits.IsCancellationRequested ? DeviceMessageRequestResult.CANCELLED : DeviceMessageRequestResult.TIMEOUT;
                }
                waitableMessageQueueQueue.Remove(queue);
                //Reset Cancellation Token once the last wait is done, so every released wait sees the cancel
                if (waitableMessageQueueQueue.Count == 0)
                    cancelAllWaits = new CancellationTokenSource();
            }
            return messageMatch;
        }

        /// <summary>
        /// Blocking call to send a command of type byte and data of byte array
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <returns>Task<MessageResult> Ack if message send and Timeout if failed</returns>
        public async Task<DeviceMessageResult> SendCommand(byte command, byte[] data, int timeout = 2000)
        {
            DeviceMessageResult messageMatch = new DeviceMessageResult() { ID = $"SendCommand{command}", RequestResult = DeviceMessageRequestResult.TIMEOUT };
            if (await Task.Run(() => { return (localDevice != null) ? localDevice.SendCommand(command, data, true, timeout) : false; }))
            {
                messageMatch.RequestResult = DeviceMessageRequestResult.ACK;
            }
            return messageMatch;
        }

        /// <summary>
        /// Cancellation for all waits that are waiting on SingleMessage
        /// </summary>
        public async Task RequestCancellation()
        {
            await Task.Run(() =>
            {
                lock (waitableSingleMessageHandle)
                {
                    try
                    {
                        cancelAllWaits.Cancel();
                        foreach (var queue in waitableMessageQueueQueue)
                        {
                            queue.ReleaseWait();

                            foreach (var waitableMessage in queue)
                            {
                                waitableMessage.ReleaseWait();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Request Cancellation Exception");
                    }
                }
            });
        }
    }

    public class DeviceMessageResult
    {
        /// <summary>
        /// Message ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Request Result (Ack, Nack or BitMatch)
        /// </summary>
        public DeviceMessageRequestResult RequestResult { get; set; }

        /// <summary>
        /// Method Returns coorsponding message if matched to the original Waitable Device Message
        /// </summary>
        public DeviceMessage Message { get; set; }
    }

    /// <summary>
    /// Class for Waitable Device Message to wait for a particular message based on Message, Data, IgnoreLength etc
    /// </summary>
    public class WaitableDeviceMessage : WaitableMessage<DeviceMessage>
    {
        public WaitableDeviceMessage(string id) : base(id)
        {
        }

        /// <summary>
        /// String match against incoming messages
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Byte array match against incoming messages
        /// </summary>
        public byte[] Data { get; set; }

        public override bool CompareTo(DeviceMessage data, bool setMessageMatch = true)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(Message))
            {
                // Message is treated as a regular expression, not a literal, so special characters
                // in it must be escaped.
                Regex rx = new Regex(this.Message);
                result = rx.IsMatch(data.Message);
                if (!result)
                    return false;
            }
            if (Data != null)
            {
                // When IgnoreLength is set, only the shorter common prefix is compared. For
                // example, pattern 01 02 matches incoming 01 02 FF.
                result = (data.Data.Length == Data.Length) || IgnoreLength;
                for (int i = 0; (i < Data.Length) && result && (i < data.Data.Length); i++)
                {
                    if (Data[i] != data.Data[i])
                    {
                        result = false;
                    }
                }
                if (!result)
                    return false;
            }
            if (setMessageMatch)
            {
                messageMatch = data;
            }
            return true;
        }

        /// <summary>
        /// Reads MessageMatch, so it must only be called after a match has been recorded.
        /// </summary>
        public override WaitableMessage<DeviceMessage> Copy()
        {
            return new WaitableDeviceMessage(ID) { Data = Data, Message = Message, IgnoreLength = IgnoreLength, Subscribe = Subscribe, messageMatch = new DeviceMessage() { Data = MessageMatch.Data, Message = MessageMatch.Message, MessageTime = MessageMatch.MessageTime } };
        }
    }

    public class WaitableDeviceMessageQueue : WaitableMessageQueue<DeviceMessage>
    {
        public override bool CompareTo(DeviceMessage incomingMessage)
        {
            return base.CompareTo(incomingMessage);
        }
    }
}
