using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

namespace UpdateService.Tests
{
    /// <summary>
    /// A plugin CDN on 127.0.0.1: serves the files it is given and records each path asked for.
    /// </summary>
    sealed class PluginFeed : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
        public string BaseUrl { get; }

        public PluginFeed()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            Task.Run(Serve);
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
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                Requests.Enqueue(path);
                if (Files.TryGetValue(path, out byte[] body))
                {
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
