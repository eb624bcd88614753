// Stand-in for the data exchange service that part 006 (MFGInterop) asks, on opening an assembly,
// for the current version of each exchange it imported (FdxApiClient.GetExchangeByFilters). It runs
// on 127.0.0.1 and serves the exchanges of a local folder: a GET of a path with a "filters" query
// answers the file <folder>/<path>.json, the exchange's data in the change-set form the client
// reads, e.g.
//   { "results": [ { "components": { "data": { "insert": {
//       "host1": { "host": { "String": { "versionUrn": "urn:version:2" } } } } } } } ] }
// A new version of an exchange is new content in its file. A request without filters is refused
// (400), an exchange the folder lacks is not found (404). Sign-in is not checked: the host's
// sign-in is not rebuilt here.
//
//   ExchangeService.exe FOLDER [PORT]      (port 8791 when none is given; runs until it is stopped)
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace ExchangeService
{
    public sealed class ExchangeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public ExchangeServer(string folder, int port)
        {
            Folder = Path.GetFullPath(folder);
            Address = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Address);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        public string Folder { get; }
        public string Address { get; }

        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ExchangeService.exe FOLDER [PORT]");
                return 2;
            }
            using (var service = new ExchangeServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8791))
            {
                Console.Error.WriteLine($"[exchange service] {service.Address} serves {service.Folder}");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // stopped
            }
            _listener.BeginGetContext(OnRequest, null);
            using (var response = context.Response)
                Answer(context.Request, response);
        }

        private void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var file = Path.Combine(Folder, Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/') + ".json");
            if (request.HttpMethod != "GET")
                response.StatusCode = 405;
            else if (string.IsNullOrEmpty(request.QueryString["filters"]))
                response.StatusCode = 400;
            else if (!File.Exists(file))
                response.StatusCode = 404;
            else
            {
                var body = File.ReadAllBytes(file);
                response.ContentType = "application/vnd.changeset+json";
                response.OutputStream.Write(body, 0, body.Length);
            }
            Console.Error.WriteLine($"[exchange service] {request.HttpMethod} {request.Url.PathAndQuery} -> {response.StatusCode}");
        }

        public void Dispose() => _listener.Close();
    }
}
