// Stand-in for Unosquare EmbedIO (not served): a static file server on the framework's
// HttpListener, with only the members the Service Tool calls. Files are served from the folder
// given to WithStaticFolderAt; CORS adds the allow-any-origin header.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Unosquare.Labs.EmbedIO
{
    public class WebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        internal string StaticFolder;
        internal bool Cors;

        private WebServer(string urlPrefix)
        {
            listener.Prefixes.Add(urlPrefix);
        }

        public static WebServer Create(string urlPrefix)
        {
            return new WebServer(urlPrefix);
        }

        public async Task RunAsync(CancellationToken ct = default)
        {
            listener.Start();
            using (ct.Register(() => listener.Close()))
            {
                while (!ct.IsCancellationRequested)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (ct.IsCancellationRequested || !listener.IsListening)
                    {
                        return;
                    }
                    Serve(context);
                }
            }
        }

        private void Serve(HttpListenerContext context)
        {
            using (HttpListenerResponse response = context.Response)
            {
                // EnableCors here only adds this one header, whereas EmbedIO's CORS module also
                // answers preflight requests.
                if (Cors)
                {
                    response.AddHeader("Access-Control-Allow-Origin", "*");
                }
                // Unlike EmbedIO's static-files module, this stub sets no Content-Type and serves
                // no default document for a folder, so a request for "/" gives 404.
                string root = Path.GetFullPath(StaticFolder ?? ".");
                string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
                if (!path.StartsWith(root) || !File.Exists(path))
                {
                    response.StatusCode = 404;
                    return;
                }
                byte[] body = File.ReadAllBytes(path);
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    public static class WebServerExtensions
    {
        public static WebServer EnableCors(this WebServer server)
        {
            server.Cors = true;
            return server;
        }

        /// <summary>
        /// Sessions are not used by the static files served here.
        /// </summary>
        public static WebServer WithLocalSession(this WebServer server)
        {
            return server;
        }

        public static WebServer WithStaticFolderAt(this WebServer server, string localPath)
        {
            server.StaticFolder = localPath;
            return server;
        }
    }
}
