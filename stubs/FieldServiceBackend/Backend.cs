// Stand-in for the field-service app's backend API (Configs.ApiBaseUrl) and its identity server
// (Configs.IdentityBaseUrl): one HttpListener on 127.0.0.1 answers both. Everything it knows is in
// Data, a JSON object read from a seed file (seed.json), which the routes read and change in memory.
//
// Adding an area: write a file Backend.<Area>.cs with
//     public partial class Backend { private void Add<Area>Routes() { Route("/area/name", request => ...); } }
// and add one line calling Add<Area>Routes() in the constructor below. A route reads request.Json (the
// JSON body) and Data["<section>"] (the seed's section of that area, added to seed.json under its own
// key) and answers with Json(...), Status(...) or File(...). Route(path, handler) checks the sign-in
// ticket (body "token", the Bearer header or the TbdbToken header) and answers 401 without it;
// Route(path, handler, authenticated: false) does not. Requests are answered one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace FieldServiceBackend
{
    public partial class Backend : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, (Func<Request, Reply> Handler, bool Authenticated)> routes = new Dictionary<string, (Func<Request, Reply>, bool)>();

        public Backend(string seedFile, int port = 0) : this(JsonNode.Parse(System.IO.File.ReadAllText(seedFile)).AsObject(), port)
        {
        }

        public Backend(JsonObject seed, int port = 0)
        {
            Data = seed;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = $"http://127.0.0.1:{port}/";

            AddIdentityRoutes();
            AddUserRoutes();
            AddServiceCallRoutes();
            AddDocumentRoutes();
            AddPageRoutes();
            AddMachineRoutes(); AddCalendarRoutes(); AddGuideRoutes(); AddOrderRoutes(); AddPatternRecognitionRoutes();

            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Serve();
        }

        /// <summary>The base URL of both servers (ApiBaseUrl and IdentityBaseUrl).</summary>
        public string Url { get; }

        /// <summary>What the backend knows: the seed, as the routes have changed it.</summary>
        public JsonObject Data { get; }

        /// <summary>A JSON array section of Data (created empty when the seed has none).</summary>
        public JsonArray Section(string name)
        {
            lock (Data)
            {
                if (Data[name] is not JsonArray section)
                {
                    Data[name] = section = new JsonArray();
                }
                return section;
            }
        }

        protected void Route(string path, Func<Request, Reply> handler, bool authenticated = true) => routes[path] = (handler, authenticated);

        protected static Reply Json(object value) => new Reply(200, Encoding.UTF8.GetBytes(value is JsonNode node ? node.ToJsonString() : JsonSerializer.Serialize(value)));

        protected static Reply Status(int status, string message = "") => new Reply(status, Encoding.UTF8.GetBytes(message));

        protected static Reply File(byte[] content, string fileName) => new Reply(200, content, "application/octet-stream", fileName);

        /// <summary>A copy of a stored node, for answers that must not share it with Data.</summary>
        protected static JsonNode Copy(JsonNode node) => node?.DeepClone();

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
                _ = Task.Run(() => Answer(context));
            }
        }

        private async Task Answer(HttpListenerContext context)
        {
            var body = new MemoryStream();
            await context.Request.InputStream.CopyToAsync(body);
            var request = new Request(context.Request, body.ToArray());
            Reply reply;
            try
            {
                reply = Dispatch(request);
            }
            catch (Exception e)
            {
                reply = Status(500, e.Message);
            }
            var response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType;
            if (reply.Location != null)
            {
                response.RedirectLocation = reply.Location;
            }
            if (reply.FileName != null)
            {
                response.AddHeader("Content-Disposition", $"attachment; filename=\"{reply.FileName}\"");
            }
            try
            {
                await response.OutputStream.WriteAsync(reply.Body);
                response.Close();
            }
            catch (Exception)
            {
                response.Abort();
            }
        }

        private Reply Dispatch(Request request)
        {
            if (!routes.TryGetValue(request.Path, out var route))
            {
                return Status(404);
            }
            lock (Data)
            {
                if (route.Authenticated)
                {
                    request.User = TicketUser(request);
                    if (request.User == null)
                    {
                        return Status(401);
                    }
                }
                return route.Handler(request);
            }
        }

        public void Dispose() => listener.Close();

        /// <summary>A request as a route sees it.</summary>
        public sealed class Request
        {
            internal Request(HttpListenerRequest request, byte[] body)
            {
                Path = request.Url.AbsolutePath;
                Query = HttpUtility.ParseQueryString(request.Url.Query);
                Headers = request.Headers;
                Body = body;
            }

            public string Path { get; }
            public System.Collections.Specialized.NameValueCollection Query { get; }
            public System.Collections.Specialized.NameValueCollection Headers { get; }
            public byte[] Body { get; }
            public string Text => Encoding.UTF8.GetString(Body);

            /// <summary>The JSON body (an empty object when there is none).</summary>
            public JsonObject Json => json ??= Body.Length > 0 && JsonNode.Parse(Body) is JsonObject parsed ? parsed : new JsonObject();

            private JsonObject json;

            /// <summary>The form-encoded body.</summary>
            public System.Collections.Specialized.NameValueCollection Form => HttpUtility.ParseQueryString(Text);

            /// <summary>The signed-in user of the request's ticket (authenticated routes).</summary>
            public JsonObject User { get; internal set; }

            public string UserId => (string)User?["userId"];
        }

        public sealed class Reply
        {
            public Reply(int status, byte[] body, string contentType = "application/json", string fileName = null)
            {
                Status = status;
                Body = body;
                ContentType = contentType;
                FileName = fileName;
            }

            public int Status { get; }
            public byte[] Body { get; }
            public string ContentType { get; }
            public string FileName { get; }
            public string Location { get; init; }
        }
    }
}
