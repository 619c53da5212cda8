using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TestHelpers
{
    /// <summary>
    /// An HTTP server on a free port of 127.0.0.1, for the tests' own servers: it hands each request
    /// to the answer, without waiting for the ones before, and then closes the response.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerContext, Task> answer;

        public LoopbackServer(Func<HttpListenerContext, Task> answer)
        {
            this.answer = answer;
            Url = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>The base address, ending with a slash.</summary>
        public string Url { get; }

        /// <summary>A port of 127.0.0.1 that nothing listens on now.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(async () =>
                {
                    await answer(context);
                    context.Response.Close();
                });
            }
        }

        public void Dispose() => listener.Close();
    }
}
