// Stand-in for the web-app bridge library: a small HTTP server on 127.0.0.1 that serves a web
// app's folder and a document store, and relays messages between the pages and the handler that
// a web service registers.
//   GET  /{service}/{path}                      a file of the web-app folder (for a name that is no
//                                               file, the folder's or the web app's index.html)
//   GET  /{path}                                a file of the document store, else of the web-app folder
//   GET  /bridge/{service}/events               the messages sent to the pages, as server-sent events
//                                               ("data: {"event": ..., "data": ...}"); connecting
//                                               calls the handler's OnConnectionReady
//   POST /bridge/{service}/command/{commandId}  calls OnCommand(commandId, body); answers when it is done
//   POST /bridge/{service}/message              calls OnMessageReceived with the posted {"event", "data"}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using WebAppBridge.Data;
using WebAppBridge.Messaging;

namespace WebAppBridge
{
    public partial class AppBridge
    {
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
        {
            { ".html", "text/html" }, { ".js", "text/javascript" }, { ".css", "text/css" }, { ".json", "application/json" },
            { ".png", "image/png" }, { ".jpg", "image/jpeg" }, { ".svg", "image/svg+xml" }, { ".mp4", "video/mp4" },
        };

        private readonly string webAppDirectory;
        private readonly string docStorePath;
        private readonly int port;
        private readonly Dictionary<string, WebService> services = new Dictionary<string, WebService>();
        private HttpListener listener;

        public AppBridge(string webAppDirectory, string docStorePath, int port)
        {
            this.webAppDirectory = webAppDirectory;
            this.docStorePath = docStorePath;
            this.port = port;
        }

        public string GetAppUrl(string appId) => $"http://127.0.0.1:{port}/{appId}/";

        public string GetAppUrl(string appId, string endpoint) => GetAppUrl(appId) + endpoint;

        public bool IsRunning() => listener != null && listener.IsListening;

        public IMessageDispatcher RegisterWebService(string name, IMessageHandler handler)
        {
            var service = new WebService(handler);
            lock (services)
                services[name] = service;
            return service;
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            listener.BeginGetContext(OnRequest, listener);
        }

        private void OnRequest(IAsyncResult result)
        {
            var context = ((HttpListener)result.AsyncState).EndGetContext(result);
            listener.BeginGetContext(OnRequest, listener);
            try
            {
                Serve(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"[bridge] {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: {e}");
                Respond(context.Response, 500, e.Message);
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var segments = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            WebService service;
            lock (services)
                services.TryGetValue(segments.Length > 1 ? segments[1] : "", out service);
            if (segments[0] == "bridge" && service != null && segments.Length > 2)
            {
                var get = request.HttpMethod == "GET";
                if (get && segments[2] == "events" && segments.Length == 3)
                {
                    service.Connect(context.Response);
                    return;
                }
                if (!get && segments[2] == "command" && segments.Length == 4)
                {
                    service.Command(segments[3], ReadBody(request));
                    Respond(context.Response, 204, null);
                    return;
                }
                if (!get && segments[2] == "message" && segments.Length == 3)
                {
                    var posted = Json.Deserialize<Dictionary<string, object>>(ReadBody(request));
                    posted.TryGetValue("event", out var name);
                    posted.TryGetValue("data", out var data);
                    service.Receive(new Message(name?.ToString(), data));
                    Respond(context.Response, 204, null);
                    return;
                }
            }
            ServeFile(context.Response, segments);
        }

        private void ServeFile(HttpListenerResponse response, string[] segments)
        {
            bool isApp;
            lock (services)
                isApp = services.ContainsKey(segments[0]);
            var relative = Path.Combine(segments.Skip(isApp ? 1 : 0).ToArray());
            var candidates = isApp
                ? new[] { Path.Combine(webAppDirectory, relative), Path.Combine(webAppDirectory, relative, "index.html"), Path.Combine(webAppDirectory, "index.html") }
                : new[] { Path.Combine(docStorePath, relative), Path.Combine(webAppDirectory, relative), Path.Combine(webAppDirectory, relative, "index.html") };
            var file = candidates.FirstOrDefault(File.Exists);
            if (file == null)
            {
                Respond(response, 404, "Not found");
                return;
            }
            response.ContentType = ContentTypes.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out var type) ? type : "application/octet-stream";
            var bytes = File.ReadAllBytes(file);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static string ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static void Respond(HttpListenerResponse response, int status, string text)
        {
            try
            {
                response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(text ?? "");
                response.ContentType = "text/plain; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the page has gone
            }
        }

        /// <summary>
        /// A registered web service: its handler and its connected pages. Calls into the handler
        /// and sends to the pages are taken one at a time.
        /// </summary>
        private sealed class WebService : IMessageDispatcher
        {
            private readonly object gate = new object();
            private readonly IMessageHandler handler;
            private readonly List<HttpListenerResponse> pages = new List<HttpListenerResponse>();
            private readonly Queue<string> undelivered = new Queue<string>();

            public WebService(IMessageHandler handler) => this.handler = handler;

            public void Send(IMessage message)
            {
                var text = "data: " + new Message(message.Event, message.Data) + "\n\n";
                lock (gate)
                {
                    if (!Deliver(text))
                        undelivered.Enqueue(text);
                }
            }

            public void Connect(HttpListenerResponse page)
            {
                page.ContentType = "text/event-stream; charset=utf-8";
                page.SendChunked = true;
                lock (gate)
                {
                    pages.Add(page);
                    Deliver(": connected\n\n");
                    while (undelivered.Count > 0)
                        Deliver(undelivered.Dequeue());
                    handler.OnConnectionReady();
                }
            }

            public void Command(string commandId, string args)
            {
                lock (gate)
                    handler.OnCommand(commandId, args);
            }

            public void Receive(IMessage message)
            {
                lock (gate)
                    handler.OnMessageReceived(message);
            }

            /// <summary>Writes to every connected page; a page that has gone is dropped.</summary>
            private bool Deliver(string text)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                foreach (var page in pages.ToList())
                {
                    try
                    {
                        page.OutputStream.Write(bytes, 0, bytes.Length);
                        page.OutputStream.Flush();
                    }
                    catch (Exception)
                    {
                        pages.Remove(page);
                    }
                }
                return pages.Count > 0;
            }
        }
    }
}
