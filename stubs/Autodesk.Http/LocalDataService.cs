// Stand-in for the vendor's data services (hubs and projects, the work-in-progress data of folders,
// files and their versions, and the object storage) as its REST clients reach them: there is no
// server, one local folder holds what the services keep. Its data.json holds the hubs with their
// projects, the folders, the files (lineages) and their versions; objects/<bucket>/<key> holds the
// stored objects, the uploaded bytes. The folder is the setting CLOUD_DATA_FOLDER (an environment
// variable), by default CloudData in the user's local application data. A folder without data.json
// starts with one hub ("Team") holding one project ("Default Project") with its empty root folder;
// more hubs and projects are added to data.json by hand. Every request passes the pipeline that
// the client's options build (its handlers see the request first) and is refused (401) without
// the signed-in user's token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Pipeline;
using Newtonsoft.Json;

namespace Autodesk.Http.Local
{
    /// <summary>A request the services refuse: its HTTP status, the services' error code and message.</summary>
    public sealed class DataServiceException : Exception
    {
        public DataServiceException(HttpStatusCode status, string errorCode, string message) : base(message)
        {
            Status = status;
            ErrorCode = errorCode;
        }

        public HttpStatusCode Status { get; }
        public string ErrorCode { get; }

        public HttpResponseException ToHttpResponseException() =>
            new HttpResponseException(new HttpResponse { StatusCode = Status, ReasonPhrase = Message });
    }

    public sealed class HubRecord
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
        public List<ProjectRecord> Projects { get; set; } = new List<ProjectRecord>();
    }

    public sealed class ProjectRecord
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string RootFolderUrn { get; set; }
    }

    public sealed class FolderRecord
    {
        public string Urn { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string ParentFolderUrn { get; set; }
        public bool? Hidden { get; set; }
    }

    /// <summary>A file: its versions share it; the tip is its latest committed version.</summary>
    public sealed class LineageRecord
    {
        public string Urn { get; set; }
        public string Title { get; set; }
        public string ParentFolderUrn { get; set; }
        public string TipVersionUrn { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>A version of a file: its stored object, and the versions it depends on.</summary>
    public sealed class VersionRecord
    {
        public string Urn { get; set; }
        public string LineageUrn { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string FileType { get; set; }
        public string MimeType { get; set; }
        public string StorageUrn { get; set; }
        public long? FileSize { get; set; }
        public bool Committed { get; set; }
        public List<string> DependsOn { get; set; } = new List<string>();
    }

    /// <summary>What the services keep (data.json), and the rules by which they change it.</summary>
    public sealed class DataStore
    {
        private const string StoragePrefix = "urn:adsk.objects:os.object:";

        public List<HubRecord> Hubs { get; set; } = new List<HubRecord>();
        public List<FolderRecord> Folders { get; set; } = new List<FolderRecord>();
        public List<LineageRecord> Lineages { get; set; } = new List<LineageRecord>();
        public List<VersionRecord> Versions { get; set; } = new List<VersionRecord>();

        private static DataServiceException NotFound(string code, string urn) =>
            new DataServiceException(HttpStatusCode.NotFound, code, $"{urn} does not exist.");

        private static string NewId() => Guid.NewGuid().ToString("N");

        /// <summary>A new folder's data: one hub holding one project with its root folder.</summary>
        internal static DataStore Start()
        {
            var store = new DataStore();
            var root = new FolderRecord { Urn = "urn:adsk.wipprod:fs.folder:co." + NewId(), Name = "Default Project", Title = "Default Project" };
            store.Folders.Add(root);
            store.Hubs.Add(new HubRecord
            {
                // a hub id holds its team's name in base 64, which the team's web address is made of
                Id = "a." + Convert.ToBase64String(Encoding.UTF8.GetBytes("business:team")).TrimEnd('='),
                Name = "Team",
                Region = "US",
                Projects = { new ProjectRecord { Id = "b." + NewId(), Name = root.Name, RootFolderUrn = root.Urn } },
            });
            return store;
        }

        public FolderRecord Folder(string urn) => Folders.FirstOrDefault(f => f.Urn == urn) ?? throw NotFound("FOLDER_NOT_FOUND", urn);

        public LineageRecord Lineage(string urn) => Lineages.FirstOrDefault(l => l.Urn == urn) ?? throw NotFound("LIN_NOT_FOUND", urn);

        public VersionRecord Version(string urn) => Versions.FirstOrDefault(v => v.Urn == urn) ?? throw NotFound("VER_DOES_NOT_EXIST", urn);

        /// <summary>The folder and the folders above it, up to its project's root folder.</summary>
        public List<FolderRecord> FolderChain(string urn)
        {
            var chain = new List<FolderRecord>();
            for (var folder = Folder(urn); folder != null; folder = folder.ParentFolderUrn == null ? null : Folder(folder.ParentFolderUrn))
                chain.Add(folder);
            return chain;
        }

        /// <summary>The project whose root folder holds the folder; null when it is of none.</summary>
        public ProjectRecord ProjectOf(string folderUrn)
        {
            var root = FolderChain(folderUrn).Last().Urn;
            return Hubs.SelectMany(h => h.Projects).FirstOrDefault(p => p.RootFolderUrn == root);
        }

        /// <summary>A new folder in the parent folder; the parent's folders have different names.</summary>
        public FolderRecord AddFolder(string parentUrn, string name, string title)
        {
            Folder(parentUrn);
            if (Folders.Any(f => f.ParentFolderUrn == parentUrn && string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new DataServiceException(HttpStatusCode.Conflict, "CONTAINER_CHILD_NAME_EXISTS", $"The folder already holds a folder named {name}.");
            var folder = new FolderRecord { Urn = "urn:adsk.wipprod:fs.folder:co." + NewId(), Name = name, Title = title ?? name, ParentFolderUrn = parentUrn };
            Folders.Add(folder);
            return folder;
        }

        /// <summary>A new file in the folder; it is listed once a version of it is committed.</summary>
        public LineageRecord AddLineage(string folderUrn, string title)
        {
            Folder(folderUrn);
            var lineage = new LineageRecord { Urn = "urn:adsk.wipprod:dm.lineage:" + NewId(), Title = title, ParentFolderUrn = folderUrn };
            Lineages.Add(lineage);
            return lineage;
        }

        /// <summary>
        /// A new, not yet committed version of the file, with the object it is stored in: the one
        /// given, or a new one that the bytes are then uploaded to.
        /// </summary>
        public VersionRecord AddVersion(string lineageUrn, string name, string storageUrn = null)
        {
            var lineage = Lineage(lineageUrn);
            var number = Versions.Where(v => v.LineageUrn == lineageUrn).Select(v => v.Number).DefaultIfEmpty().Max() + 1;
            var version = new VersionRecord
            {
                Urn = "urn:adsk.wipprod:fs.file:vf." + lineageUrn.Substring(lineageUrn.LastIndexOf(':') + 1) + "?version=" + number,
                LineageUrn = lineageUrn,
                Number = number,
                Name = name,
                Title = name ?? lineage.Title,
                FileType = Path.GetExtension(name ?? "").TrimStart('.'),
                StorageUrn = storageUrn ?? NewStorageUrn(name),
            };
            Versions.Add(version);
            return version;
        }

        /// <summary>Commits a version whose bytes are stored: it becomes its file's tip, and has their size.</summary>
        public void Commit(string versionUrn)
        {
            var version = Version(versionUrn);
            var path = ObjectPath(version.StorageUrn);
            if (!File.Exists(path))
                throw new DataServiceException(HttpStatusCode.BadRequest, "OBJECT_NOT_FOUND", $"Nothing is stored for {versionUrn}.");
            version.Committed = true;
            version.FileSize ??= new FileInfo(path).Length;
            Lineage(version.LineageUrn).TipVersionUrn = version.Urn;
        }

        /// <summary>The committed versions of the file, the oldest first.</summary>
        public List<VersionRecord> CommittedVersions(string lineageUrn)
        {
            Lineage(lineageUrn);
            return Versions.Where(v => v.LineageUrn == lineageUrn && v.Committed).OrderBy(v => v.Number).ToList();
        }

        /// <summary>Deletes a version; the latest committed one left is the tip, and a file with none left goes.</summary>
        public void DeleteVersion(string versionUrn)
        {
            var version = Version(versionUrn);
            Versions.Remove(version);
            var lineage = Lineage(version.LineageUrn);
            lineage.TipVersionUrn = CommittedVersions(lineage.Urn).LastOrDefault()?.Urn;
            if (!Versions.Any(v => v.LineageUrn == lineage.Urn))
                Lineages.Remove(lineage);
        }

        /// <summary>A new object in the services' bucket, named after the file's extension.</summary>
        public static string NewStorageUrn(string fileName) =>
            StoragePrefix + "wip.dm.prod/" + NewId() + Path.GetExtension(fileName ?? "");

        /// <summary>Where the object that a storage URN names is kept.</summary>
        public static string ObjectPath(string storageUrn)
        {
            var parts = storageUrn.StartsWith(StoragePrefix) ? storageUrn.Substring(StoragePrefix.Length).Split(new[] { '/' }, 2) : new string[0];
            if (parts.Length != 2)
                throw new DataServiceException(HttpStatusCode.BadRequest, "BAD_INPUT", $"{storageUrn} names no stored object.");
            return LocalDataService.ObjectPath(WebUtility.UrlDecode(parts[0]), WebUtility.UrlDecode(parts[1]));
        }
    }

    /// <summary>What a client of the services is built from: its REST options and the desktop token.</summary>
    public class ThreeLeggedOptions
    {
        public RestClientOptions RestClientOptions { get; set; }
        public Func<CancellationToken, Task<string>> DesktopTokenProvider { get; set; }
        public Action DesktopTokenInvalidate { get; set; }
    }

    /// <summary>
    /// The services as one client reaches them: a request passes the client's pipeline and the
    /// token check, then runs on the folder's data, which is saved when it returns.
    /// </summary>
    public sealed class LocalDataService
    {
        private static readonly object Gate = new object();
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
        };

        private readonly Func<CancellationToken, Task<string>> tokenProvider;
        private readonly Action tokenInvalidate;
        private readonly LocalPipeline pipeline = new LocalPipeline();

        public LocalDataService(ThreeLeggedOptions options, IServiceProvider services)
        {
            tokenProvider = options.DesktopTokenProvider;
            tokenInvalidate = options.DesktopTokenInvalidate;
            foreach (var modifier in options.RestClientOptions?.PipelineModifiers ?? new List<Action<IRestClientPipeline, IServiceProvider>>())
                modifier(pipeline, services);
        }

        /// <summary>The folder of the services' data (setting CLOUD_DATA_FOLDER).</summary>
        public static string Folder
        {
            get
            {
                var folder = System.Environment.GetEnvironmentVariable("CLOUD_DATA_FOLDER");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "CloudData")
                    : folder;
            }
        }

        public static string ObjectPath(string bucket, string key) => Path.Combine(Folder, "objects", bucket, key);

        /// <summary>Sends one request to the services; the call runs on their data.</summary>
        public async Task<T> Send<T>(CancellationToken ct, Func<DataStore, T> call)
        {
            ct.ThrowIfCancellationRequested();
            var request = new RestRequest();
            foreach (var handler in pipeline.Handlers)
                handler.BeforeInvoke?.Invoke(new HandlerContext { RequestContext = new RequestContext { Request = request } });

            var token = tokenProvider == null ? null : await tokenProvider(ct).ConfigureAwait(false);
            if (string.IsNullOrEmpty(token))
            {
                tokenInvalidate?.Invoke();
                throw new HttpResponseException(new HttpResponse { StatusCode = HttpStatusCode.Unauthorized, ReasonPhrase = "Unauthorized" });
            }
            request.Headers["Authorization"] = "Bearer " + token;

            lock (Gate)
            {
                var store = Load();
                var result = call(store);
                Directory.CreateDirectory(Folder);
                File.WriteAllText(Path.Combine(Folder, "data.json"), JsonConvert.SerializeObject(store, JsonSettings));
                return result;
            }
        }

        /// <summary>Reads the services' data as it stands, outside any request (as the desktop sync sees it).</summary>
        public static T Read<T>(Func<DataStore, T> query)
        {
            lock (Gate)
                return query(Load());
        }

        private static DataStore Load()
        {
            var path = Path.Combine(Folder, "data.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<DataStore>(File.ReadAllText(path), JsonSettings) : DataStore.Start();
        }

        /// <summary>The handlers a client's pipeline modifiers put in, run in order before each request.</summary>
        private sealed class LocalPipeline : IRestClientPipeline
        {
            public List<CallbackHandler> Handlers { get; } = new List<CallbackHandler>();

            public void AddHandlerFirst(CallbackHandler handler) => Handlers.Insert(0, handler);
        }
    }
}
