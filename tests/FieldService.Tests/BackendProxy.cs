using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using TestHelpers;

namespace FieldService.Tests
{
    /// <summary>
    /// The app's way to the backend stand-in in the tests: a proxy on 127.0.0.1 that records every
    /// request, answers a path with a fault when told to, and refuses the sessions it was told had
    /// ended; everything else it hands on to the stand-in and brings its answer back.
    /// </summary>
    public sealed class BackendProxy : IDisposable
    {
        public record Request(string Path, string Authorization, string Body)
        {
            public NameValueCollection Form => HttpUtility.ParseQueryString(Body);
        }

        private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        private static readonly string[] HopHeaders = { "Host", "Connection", "Content-Length", "Expect", "Transfer-Encoding" };
        private readonly string backendUrl;
        private readonly LoopbackServer server;
        private readonly List<(string Path, int Status)> failures = new();
        private readonly HashSet<string> endedSessions = new();

        public BackendProxy(string backendUrl)
        {
            this.backendUrl = backendUrl;
            server = new LoopbackServer(Forward);
        }

        public string Url => server.Url;

        /// <summary>Every request received, in order.</summary>
        public List<Request> Requests { get; } = new();

        /// <summary>The requests received on a path.</summary>
        public IList<Request> To(string path)
        {
            lock (Requests)
            {
                return Requests.Where(r => r.Path == path).ToList();
            }
        }

        /// <summary>The next request on the path is answered with the status (a server fault) instead; told twice, the next two.</summary>
        public void FailNext(string path, int status)
        {
            lock (Requests)
            {
                failures.Add((path, status));
            }
        }

        /// <summary>Ends every session used so far (as a server restart does): the tickets and access tokens sent until now are refused with 401.</summary>
        public void EndSessions()
        {
            lock (Requests)
            {
                endedSessions.UnionWith(Requests.Select(r => r.Authorization).Where(a => a != null));
            }
        }

        private async Task Forward(HttpListenerContext context)
        {
            var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            var request = new Request(context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], Encoding.UTF8.GetString(body.ToArray()));
            int status = 0;
            lock (Requests)
            {
                Requests.Add(request);
                var failure = failures.FindIndex(f => f.Path == request.Path);
                if (failure >= 0)
                {
                    status = failures[failure].Status;
                    failures.RemoveAt(failure);
                }
                else if (request.Authorization != null && endedSessions.Contains(request.Authorization))
                {
                    status = 401;
                }
            }
            var response = context.Response;
            if (status != 0)
            {
                response.StatusCode = status;
                await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"message\":\"Server fault\"}"));
                return;
            }
            var forward = new HttpRequestMessage(new HttpMethod(context.Request.HttpMethod), backendUrl + context.Request.Url.PathAndQuery.TrimStart('/'));
            if (body.Length > 0)
            {
                forward.Content = new ByteArrayContent(body.ToArray());
            }
            foreach (var name in context.Request.Headers.AllKeys.Except(HopHeaders, StringComparer.OrdinalIgnoreCase))
            {
                forward.Headers.TryAddWithoutValidation(name, context.Request.Headers[name]);
            }
            using var answer = await Client.SendAsync(forward);
            response.StatusCode = (int)answer.StatusCode;
            response.ContentType = answer.Content.Headers.ContentType?.ToString();
            if (answer.Headers.Location != null)
            {
                response.RedirectLocation = answer.Headers.Location.OriginalString;
            }
            if (answer.Content.Headers.ContentDisposition != null)
            {
                response.AddHeader("Content-Disposition", answer.Content.Headers.ContentDisposition.ToString());
            }
            await response.OutputStream.WriteAsync(await answer.Content.ReadAsByteArrayAsync());
        }

        public void Dispose() => server.Dispose();
    }
}
