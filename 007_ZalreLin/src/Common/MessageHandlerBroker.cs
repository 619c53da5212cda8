using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZalreLin.Packets;

namespace ZalreLin.Common
{
    /// <summary>
    /// Reads the messages of one device and hands each of them to every registered handler, so
    /// several handlers can share a device whose messages can be taken only once.
    /// </summary>
    public class MessageHandlerBroker : IDisposable
    {
        private readonly List<IMessageHandler> handlers = new List<IMessageHandler>();
        private CancellationTokenSource cancelGetMessages;
        private Task rxTask;

        public void AddHandler(IMessageHandler handler)
        {
            lock (handlers)
            {
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// Starts reading the device; a broker already running is stopped first.
        /// </summary>
        public void Start(IDevice device)
        {
            Stop();
            cancelGetMessages = new CancellationTokenSource();
            CancellationToken token = cancelGetMessages.Token;
            rxTask = Task.Run(() => RXTask(device, token));
        }

        private void RXTask(IDevice device, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                IMessage message;
                try
                {
                    message = device.GetMessage(token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                if (message == null)
                {
                    continue;
                }
                IMessageHandler[] current;
                lock (handlers)
                {
                    current = handlers.ToArray();
                }
                foreach (IMessageHandler handler in current)
                {
                    try
                    {
                        handler.ParseMessage(message);
                    }
                    catch
                    {
                        // One failing handler does not keep the message from the others.
                    }
                }
            }
        }

        public void Stop()
        {
            cancelGetMessages?.Cancel();
            rxTask?.Wait();
            rxTask = null;
            cancelGetMessages?.Dispose();
            cancelGetMessages = null;
        }

        public void Dispose()
        {
            Stop();
            lock (handlers)
            {
                handlers.Clear();
            }
        }
    }
}
