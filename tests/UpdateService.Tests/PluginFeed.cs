/*
 * Stands in for the plugin download site in the updater tests. A LoopbackServer hands each request
 * to Serve, which logs the path and answers with the matching entry of Files, or with 404 when
 * there is none.
 */
using System.Collections.Concurrent;
using System.Net;
using TestHelpers;

namespace UpdateService.Tests
{
    /// <summary>
    /// A plugin CDN on 127.0.0.1: serves the files it is given and records each path asked for.
    /// </summary>
    sealed class PluginFeed : IDisposable
    {
        private readonly LoopbackServer server;

        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();
        public string BaseUrl => server.Url;

        public PluginFeed()
        {
            server = new LoopbackServer(Serve);
        }

        private Task Serve(HttpListenerContext context)
        {
            // Keys of Files are paths without the leading slash, such as repository.json or
            // Demo.Plugin/pro/releases.json.
            string path = context.Request.Url.AbsolutePath.TrimStart('/');
            Requests.Enqueue(path);
            if (Files.TryGetValue(path, out byte[] body))
            {
                // The status stays at its default of 200 when a body is written.
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            return Task.CompletedTask;
        }

        public void Dispose() => server.Dispose();
    }
}
