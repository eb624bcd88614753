// Stand-in for the tutorial service that the tutorials add-in (part 011) lists, downloads,
// publishes and shares tutorials with. It answers the routes that the add-in's backend clients
// call, on 127.0.0.1 over HTTP, and keeps what is published in a folder: tutorials.json (each
// tutorial's listing metadata and who it is shared with) and <cloud id>.zip (its package).
//   under /SecureApi/v2/GT/
//   GET  ShortMetadata/List/{size}/{offset}/{sort}  published tutorials: {"TotalCount", "GTShortMetadataList"};
//        query: upi_ProductLine_Release (line:release,...), UserName (author), Privacy, SkillLevel,
//        Language (codes), Keyword (words, all in the title or description); sort "Title" or "Most Recent"
//   GET  Pending/List/{size}/{offset}/{sort}        uploads being processed: {"TotalCount", "GT_Pending"}
//   GET  DownloadPackage/{id}                       the package; counts a download
//   GET  Delete/{id}
//   GET  Metadata/Edit/{id}/{privacy}               Public or Private
//   GET  Authorize/{id}/{emails}                    who it is shared with (comma-separated; none clears)
//   GET  Permissions/{id}                           those emails, comma-separated
//   under /GTUpload/v2
//   GET                                             a new upload: X-Upload-Url, X-Upload-Id
//   POST /GetGTId/v2/{upload id}                    a new tutorial (X-Upload-Title, X-Upload-Privacy): X-Upload-GT-Id
//   POST /UploadGT/{upload id}                      starts sending a tutorial's package (X-Upload-GT-Id,
//                                                   X-Upload-Size, X-Upload-Chunks, X-Upload-Chunk-Size): X-Upload-Token
//   PUT  /UploadGT/{upload id}                      a chunk (X-Upload-Token, X-Upload-Chunk-Index from 1, X-Upload-Chunk-Hash
//                                                   SHA-1, Content-Range "first-last/size"): 206 with Range until all the
//                                                   announced chunks are in, then 201
// The package of a complete upload must be the size announced and hold the tutorial's
// manifest.json, which gives the listing its title, author, language, product and release; the
// upload is then pending until the next listing, which publishes it. A request that carries no
// sign-in token (Authorization or X-Upload-Authorization) is refused (401). The sign-in service
// is not rebuilt: a token is not checked further and names no one, so private tutorials are
// listed to any signed-in caller that asks for them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GuidedTutorialsService
{
    public class TutorialService
    {
        private const string ApiPath = "/SecureApi/v2/GT/";
        private const string UploadPath = "/GTUpload/v2";
        private const string Processing = "Processing";
        private const string Published = "Published";

        private readonly string store;
        private readonly int port;
        private readonly object gate = new object();
        private readonly Dictionary<string, Upload> uploads = new Dictionary<string, Upload>();
        private List<Record> records;
        private HttpListener listener;

        public TutorialService(string store, int port)
        {
            this.store = store;
            this.port = port;
        }

        public string Address => $"http://127.0.0.1:{port}";

        private string RecordsFile => Path.Combine(store, "tutorials.json");

        public void Start()
        {
            Directory.CreateDirectory(store);
            records = File.Exists(RecordsFile) ? JsonSerializer.Deserialize<List<Record>>(File.ReadAllText(RecordsFile)) : new List<Record>();
            listener = new HttpListener();
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            listener.BeginGetContext(OnRequest, listener);
        }

        public void Stop() => listener.Close();

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
            }
            catch (Exception)
            {
                return; // stopped
            }
            listener.BeginGetContext(OnRequest, listener);
            try
            {
                lock (gate)
                    Serve(context.Request, context.Response);
            }
            catch (Exception e)
            {
                var error = e as ServiceError;
                Console.Error.WriteLine($"[tutorial service] {context.Request.HttpMethod} {context.Request.Url.AbsolutePath}: {(error == null ? e.ToString() : error.Message)}");
                try
                {
                    Respond(context.Response, error?.Status ?? 500, e.Message, "text/plain; charset=utf-8");
                }
                catch (Exception)
                {
                    // the caller has gone
                }
            }
        }

        private void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (string.IsNullOrEmpty(request.Headers["Authorization"]) && string.IsNullOrEmpty(request.Headers["X-Upload-Authorization"]))
                throw new ServiceError(401, "Not signed in");
            var path = request.Url.AbsolutePath;
            var get = request.HttpMethod == "GET";
            if (path.StartsWith(ApiPath) && get)
            {
                var s = path.Substring(ApiPath.Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (s.Length == 5 && s[0] == "ShortMetadata" && s[1] == "List")
                {
                    foreach (var processed in records.Where(r => r.Metadata.Status == Processing))
                        processed.Metadata.Status = Published;
                    Save();
                    var listed = records.Select(r => r.Metadata).Where(t => t.Status == Published && Matches(request.QueryString, t));
                    Respond(response, 200, Page(listed, s[2], s[3], s[4], "GTShortMetadataList"));
                }
                else if (s.Length == 5 && s[0] == "Pending" && s[1] == "List")
                    Respond(response, 200, Page(records.Select(r => r.Metadata).Where(t => t.Status == Processing), s[2], s[3], s[4], "GT_Pending"));
                else if (s.Length == 2 && s[0] == "DownloadPackage")
                {
                    var record = Find(s[1]);
                    if (!File.Exists(PackagePath(record)))
                        throw new ServiceError(404, "No package");
                    record.Metadata.Downloads++;
                    Save();
                    Respond(response, 200, File.ReadAllBytes(PackagePath(record)), "application/zip");
                }
                else if (s.Length == 2 && s[0] == "Delete")
                {
                    var record = Find(s[1]);
                    records.Remove(record);
                    File.Delete(PackagePath(record));
                    Save();
                    Respond(response, 200, "");
                }
                else if (s.Length == 4 && s[0] == "Metadata" && s[1] == "Edit")
                {
                    Find(s[2]).Metadata.Privacy = Privacy(s[3]);
                    Save();
                    Respond(response, 200, "");
                }
                else if (s.Length == 3 && s[0] == "Authorize")
                {
                    var record = Find(s[1]);
                    record.Permissions = s[2].Split(',').Where(email => email != "").ToArray();
                    record.Metadata.SharedWith = record.Permissions.Length;
                    record.Metadata.SharedDate = record.Permissions.Length > 0 ? Now() : "";
                    Save();
                    Respond(response, 200, "");
                }
                else if (s.Length == 2 && s[0] == "Permissions")
                    Respond(response, 200, string.Join(",", Find(s[1]).Permissions), "text/plain; charset=utf-8");
                else
                    throw new ServiceError(404, "No such route");
            }
            else if (path == UploadPath && get)
            {
                var uploadId = NewId();
                uploads[uploadId] = new Upload();
                response.AddHeader("X-Upload-Url", $"{Address}{UploadPath}/UploadGT/{uploadId}");
                response.AddHeader("X-Upload-Id", uploadId);
                Respond(response, 200, "");
            }
            else if (path.StartsWith(UploadPath + "/GetGTId/v2/") && request.HttpMethod == "POST")
            {
                FindUpload(path.Substring(path.LastIndexOf('/') + 1));
                var now = Now();
                var metadata = new Metadata
                {
                    Id = NewId(),
                    Title = Uri.UnescapeDataString(request.Headers["X-Upload-Title"] ?? ""),
                    Privacy = Privacy(request.Headers["X-Upload-Privacy"]),
                    Status = "Not Published",
                    DateCreated = now,
                    LastModifiedDate = now,
                    SharedDate = "",
                };
                records.Add(new Record { Metadata = metadata, Permissions = new string[0] });
                Save();
                response.AddHeader("X-Upload-GT-Id", metadata.Id);
                Respond(response, 200, "");
            }
            else if (path.StartsWith(UploadPath + "/UploadGT/"))
            {
                var uploadId = path.Substring(path.LastIndexOf('/') + 1);
                var upload = FindUpload(uploadId);
                if (request.HttpMethod == "POST")
                    StartUpload(request, response, upload, uploadId);
                else if (request.HttpMethod == "PUT")
                    ReceiveChunk(request, response, upload, uploadId);
                else
                    throw new ServiceError(405, "POST or PUT");
            }
            else
                throw new ServiceError(404, "No such route");
        }

        private void StartUpload(HttpListenerRequest request, HttpListenerResponse response, Upload upload, string uploadId)
        {
            upload.CloudId = Find(request.Headers["X-Upload-GT-Id"]).Metadata.Id;
            if (!long.TryParse(request.Headers["X-Upload-Size"], out upload.Size) || upload.Size < 1
                || !int.TryParse(request.Headers["X-Upload-Chunks"], out upload.Chunks) || upload.Chunks < 1)
                throw new ServiceError(400, "Size and chunks are needed");
            upload.Token = NewId();
            upload.Received.Clear();
            upload.Bytes = 0;
            File.WriteAllBytes(PartPath(uploadId), new byte[0]);
            response.AddHeader("X-Upload-Token", upload.Token);
            Respond(response, 200, "");
        }

        private void ReceiveChunk(HttpListenerRequest request, HttpListenerResponse response, Upload upload, string uploadId)
        {
            if (upload.Token == null || request.Headers["X-Upload-Token"] != upload.Token)
                throw new ServiceError(403, "Not this upload's token");
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var data = body.ToArray();
            var range = (request.Headers["Content-Range"] ?? "").Split('-', '/');
            if (!int.TryParse(request.Headers["X-Upload-Chunk-Index"], out var index) || index < 1 || index > upload.Chunks
                || range.Length != 3 || !long.TryParse(range[0], out var first) || !long.TryParse(range[1], out var last)
                || range[2] != upload.Size.ToString(CultureInfo.InvariantCulture) || last - first + 1 != data.Length || last >= upload.Size)
                throw new ServiceError(400, "Bad chunk index or range");
            using (var sha1 = SHA1.Create())
            {
                if (!string.Equals(BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", ""), request.Headers["X-Upload-Chunk-Hash"], StringComparison.OrdinalIgnoreCase))
                    throw new ServiceError(400, "Chunk hash does not match");
            }
            using (var part = new FileStream(PartPath(uploadId), FileMode.Open, FileAccess.Write))
            {
                part.Seek(first, SeekOrigin.Begin);
                part.Write(data, 0, data.Length);
            }
            if (upload.Received.Add(index))
                upload.Bytes += data.Length;
            if (upload.Received.Count < upload.Chunks)
            {
                response.AddHeader("Range", $"0-{upload.Bytes - 1}");
                Respond(response, 206, "");
                return;
            }
            uploads.Remove(uploadId);
            Complete(upload, PartPath(uploadId));
            Respond(response, 201, "");
        }

        /// <summary>Takes the package of a complete upload: the listing is read from its manifest.</summary>
        private void Complete(Upload upload, string part)
        {
            var record = Find(upload.CloudId);
            Manifest manifest;
            try
            {
                if (new FileInfo(part).Length != upload.Size)
                    throw new InvalidDataException($"{new FileInfo(part).Length} bytes of {upload.Size} came");
                using (var package = new ZipArchive(File.OpenRead(part)))
                using (var reader = new StreamReader((package.GetEntry("manifest.json") ?? throw new InvalidDataException("No manifest.json")).Open()))
                    manifest = JsonSerializer.Deserialize<Manifest>(reader.ReadToEnd());
            }
            catch (Exception e)
            {
                File.Delete(part);
                throw new ServiceError(400, "Not a tutorial package: " + e.Message);
            }
            var metadata = record.Metadata;
            metadata.Title = manifest.Name;
            metadata.Description = manifest.Description;
            metadata.Author = manifest.CreatorName;
            metadata.ClientCreationDate = manifest.CreatedOn;
            metadata.ClientID = manifest.Id;
            metadata.Thumbnail = manifest.Thumbnail;
            metadata.Skill = manifest.SkillLevel;
            metadata.Language = manifest.Lang;
            metadata.Upi_line = manifest.Product;
            metadata.Upi_release = manifest.Release;
            metadata.ReadOnly = manifest.ReadOnly;
            metadata.Topics = manifest.Topics;
            metadata.Size = upload.Size / (1024.0 * 1024.0);
            metadata.LastModifiedDate = Now();
            metadata.Status = Processing;
            File.Delete(PackagePath(record));
            File.Move(part, PackagePath(record));
            Save();
        }

        /// <summary>Sorts the list and gives the page asked for, with the count of the whole list.</summary>
        private static string Page(IEnumerable<Metadata> list, string size, string offset, string sort, string listName)
        {
            if (!int.TryParse(size, out var count) || count < 1 || !int.TryParse(offset, out var skip) || skip < 0)
                throw new ServiceError(400, "Bad page size or offset");
            var sorted = (sort == "Title" ? list.OrderBy(t => t.Title, StringComparer.CurrentCultureIgnoreCase)
                : sort == "Most Recent" ? list.OrderByDescending(t => t.LastModifiedDate, StringComparer.Ordinal)
                : throw new ServiceError(400, "Unknown sort: " + sort)).ToList();
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "TotalCount", sorted.Count }, { listName, sorted.Skip(skip).Take(count).ToArray() } });
        }

        /// <summary>A tutorial matches each filter that the query names: one of its values, or, for keywords, all of them.</summary>
        private static bool Matches(NameValueCollection query, Metadata tutorial)
        {
            string[] Values(string name) => (query[name] ?? "").Split(',').Where(value => value != "").ToArray();
            bool Match(string name, string value) => Values(name).Length == 0 || Values(name).Contains(value ?? "", StringComparer.OrdinalIgnoreCase);
            bool Has(string text, string word) => (text ?? "").IndexOf(word, StringComparison.CurrentCultureIgnoreCase) >= 0;
            return Match("upi_ProductLine_Release", tutorial.Upi_line + ":" + tutorial.Upi_release) && Match("UserName", tutorial.Author)
                && Match("Privacy", tutorial.Privacy) && Match("SkillLevel", tutorial.Skill) && Match("Language", tutorial.Language)
                && Values("Keyword").All(word => Has(tutorial.Title, word) || Has(tutorial.Description, word));
        }

        private static string Privacy(string privacy) =>
            string.Equals(privacy, "Public", StringComparison.OrdinalIgnoreCase) ? "Public"
            : string.Equals(privacy, "Private", StringComparison.OrdinalIgnoreCase) ? "Private"
            : throw new ServiceError(400, "Privacy is Public or Private");

        private Record Find(string id) => records.FirstOrDefault(r => r.Metadata.Id == id) ?? throw new ServiceError(404, "No tutorial " + id);

        private Upload FindUpload(string id) => uploads.TryGetValue(id, out var upload) ? upload : throw new ServiceError(404, "No upload " + id);

        private string PackagePath(Record record) => Path.Combine(store, record.Metadata.Id + ".zip");

        private string PartPath(string uploadId) => Path.Combine(store, uploadId + ".part");

        private void Save() => File.WriteAllText(RecordsFile, JsonSerializer.Serialize(records));

        private static string NewId() => Guid.NewGuid().ToString("N");

        private static string Now() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture);

        private static void Respond(HttpListenerResponse response, int status, string text, string contentType = "application/json; charset=utf-8") =>
            Respond(response, status, Encoding.UTF8.GetBytes(text), contentType);

        private static void Respond(HttpListenerResponse response, int status, byte[] body, string contentType)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        private sealed class ServiceError : Exception
        {
            public ServiceError(int status, string message) : base(message) => Status = status;

            public int Status { get; }
        }

        private sealed class Upload
        {
            public string CloudId;
            public string Token;
            public long Size;
            public int Chunks;
            public long Bytes;
            public readonly HashSet<int> Received = new HashSet<int>();
        }
    }

    /// <summary>A published tutorial and who it is shared with.</summary>
    internal sealed class Record
    {
        public Metadata Metadata { get; set; }
        public string[] Permissions { get; set; }
    }

    /// <summary>A tutorial as the service lists it.</summary>
    internal sealed class Metadata
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Author { get; set; }
        public string DateCreated { get; set; }
        public string LastModifiedDate { get; set; }
        public string ClientCreationDate { get; set; }
        public string ClientID { get; set; }
        public string Privacy { get; set; }
        public string SharedDate { get; set; }
        public string Thumbnail { get; set; }
        public string Skill { get; set; }
        public string Language { get; set; }
        public int Downloads { get; set; }
        public string Status { get; set; }
        public string Upi_line { get; set; }
        public string Upi_release { get; set; }
        public bool ReadOnly { get; set; }
        public string[] Topics { get; set; }
        public double Size { get; set; }
        public int SharedWith { get; set; }
    }

    /// <summary>What the service reads from a package's manifest.json (the add-in's tutorial file).</summary>
    internal sealed class Manifest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string CreatorName { get; set; }
        public string CreatedOn { get; set; }
        public string Thumbnail { get; set; }
        public string SkillLevel { get; set; }
        public string Lang { get; set; }
        public string Product { get; set; }
        public string Release { get; set; }
        public bool ReadOnly { get; set; }
        public string[] Topics { get; set; }
    }
}
