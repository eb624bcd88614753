// Stand-in for the vendor's work-in-progress data client (Autodesk.WipDm.Client): folders, lineages
// (files), versioned files and their relationships as the cloud access of part 006 calls them, kept
// by the data services' local folder (Autodesk.Http's LocalDataService). A folder's contents are
// its folders (entityType FOLDER) and its files with a committed version (entityType LINEAGE, shown
// by their tip version), with the system properties title and mimeType beside; a file's other
// properties are its lineage's.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http.Local;
using Autodesk.WipDm.Client.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Autodesk.WipDm.Client
{
    /// <summary>
    /// Answers each client call from the shared in-process data store: every method hands a lambda
    /// to LocalDataService.Send through Call, which wraps the result as a response Body and
    /// rethrows a DataServiceException as a WipDmException carrying its code and message. Folder
    /// contents are filtered, sorted case-insensitively and paged, with 50 entries when no positive
    /// limit is given. New versions stay uncommitted until AggregateEntities commits them.
    /// Relationship queries follow DependsOn links one step at a time, without repeating a version
    /// already reached.
    /// </summary>
    public interface IWipDmClient
    {
        Task<WipDmResponse<GetLineageResponseBody>> GetLineage(GetLineageRequest request, CancellationToken ct = default);
        Task<WipDmResponse<QueryFolderContentsResponseBody>> QueryFolderContents(QueryFolderContentsRequest request, CancellationToken ct = default);
        Task<WipDmResponse<List<Folder>>> GetFolderParents(GetFolderParentsRequest request, CancellationToken ct = default);
        Task<WipDmResponse<CreateVersionedFilesResponseBody>> CreateVersionedFiles(CreateVersionedFilesRequest request, CancellationToken ct = default);
        Task AggregateEntities(AggregateEntitiesRequest request, CancellationToken ct = default);
        Task<WipDmResponse<GetVersionedFileInfo>> GetVersionedFile(GetVersionedFileRequest request, CancellationToken ct = default);
        Task UpdateVersionedFiles(UpdateVersionedFilesRequest request, CancellationToken ct = default);
        Task<WipDmResponse<GetLineageVersionsResponseBody>> GetLineageVersions(GetLineageVersionsRequest request, CancellationToken ct = default);
        Task<WipDmResponse<QueryRelationshipsResponseBody>> QueryRelationships(QueryRelationshipsRequest request, CancellationToken ct = default);
        Task DeleteVersionedFiles(DeleteVersionedFilesRequest request, CancellationToken ct = default);
        Task<WipDmResponse<List<Folder>>> CreateFolders(CreateFoldersRequest request, CancellationToken ct = default);
    }

    public class WipDmThreeLeggedOptions : ThreeLeggedOptions
    {
    }

    public static class WipDmServiceCollectionExtensions
    {
        /// <summary>Registers the client, built from the configured WipDmThreeLeggedOptions.</summary>
        public static IServiceCollection AddWipDmClientThreeLegged(this IServiceCollection services)
        {
            services.TryAddSingleton<IWipDmClient, WipDmClient>();
            return services;
        }
    }

    /// <summary>The client: each call is one request to the data services; a refusal is a WipDmException.</summary>
    public sealed class WipDmClient : IWipDmClient
    {
        private readonly LocalDataService service;

        public WipDmClient(IOptions<WipDmThreeLeggedOptions> options, IServiceProvider services) =>
            service = new LocalDataService(options.Value, services);

        private async Task<WipDmResponse<T>> Call<T>(CancellationToken ct, Func<DataStore, T> call)
        {
            try
            {
                return new WipDmResponse<T> { Body = await service.Send(ct, call).ConfigureAwait(false) };
            }
            catch (DataServiceException e)
            {
                throw new WipDmException(new WipDmError { ErrorCode = e.ErrorCode, Message = e.Message });
            }
        }

        private static Folder ToFolder(FolderRecord f) =>
            new Folder { Urn = f.Urn, Name = f.Name, Title = f.Title, ParentFolderUrn = f.ParentFolderUrn, Hidden = f.Hidden };

        private static Lineage ToLineage(DataStore store, string urn)
        {
            var l = store.Lineage(urn);
            return new Lineage { Urn = l.Urn, Title = l.Title, ParentFolderUrn = l.ParentFolderUrn, TipVersionUrn = l.TipVersionUrn, Properties = new Dictionary<string, string>(l.Properties) };
        }

        private static VersionAndLineage ToVersionAndLineage(DataStore store, VersionRecord v) => new VersionAndLineage
        {
            VersionedFile = new VersionedFile
            {
                Urn = v.Urn, Title = v.Title, Name = v.Name, FileType = v.FileType, MimeType = v.MimeType, StorageType = StorageType.Oss,
                LineageUrn = v.LineageUrn, StorageUrn = v.StorageUrn, FileSize = v.FileSize,
            },
            Lineage = ToLineage(store, v.LineageUrn),
        };

        /// <summary>A property of a folder or of a file (its tip version); null when it has none.</summary>
        private static string PropertyOf(DataStore store, object entry, PropertyDescriptor property)
        {
            if (entry is FolderRecord folder)
                return property.Name == "entityType" ? "FOLDER" : property.Name == "title" ? folder.Title : null;
            var version = (VersionRecord)entry;
            if (!property.IsSystem)
                return store.Lineage(version.LineageUrn).Properties.TryGetValue(property.Name, out var value) ? value : null;
            return property.Name switch { "entityType" => "LINEAGE", "title" => version.Title, "mimeType" => version.MimeType, _ => null };
        }

        /// <summary>
        /// One page of the folder's contents that meet the filters (all of them, or any), sorted by
        /// the sort criteria; the next page's address is given while there is one.
        /// </summary>
        public Task<WipDmResponse<QueryFolderContentsResponseBody>> QueryFolderContents(QueryFolderContentsRequest request, CancellationToken ct = default) =>
            Call(ct, store =>
            {
                store.Folder(request.Urn);
                var entries = store.Folders.Where(f => f.ParentFolderUrn == request.Urn).Cast<object>()
                    .Concat(store.Lineages.Where(l => l.ParentFolderUrn == request.Urn && l.TipVersionUrn != null).Select(l => store.Version(l.TipVersionUrn)));
                var filters = request.FilterCriteria ?? new QueryFolderContentsFilterCriteria[0];
                bool Meets(QueryFolderContentsFilterCriteria filter, object entry) => PropertyOf(store, entry, filter.Property) == filter.Value;
                if (filters.Length > 0)
                    entries = entries.Where(entry => request.QueryConjunction == QueryConjunction.And
                        ? filters.All(filter => Meets(filter, entry))
                        : filters.Any(filter => Meets(filter, entry)));
                IOrderedEnumerable<object> sorted = entries.OrderBy(entry => 0);
                foreach (var sort in request.SortCriteria ?? new QueryFolderContentsSortCriteria[0])
                    sorted = sort.SortDirection == SortDirection.Asc
                        ? sorted.ThenBy(entry => PropertyOf(store, entry, sort.Property), StringComparer.OrdinalIgnoreCase)
                        : sorted.ThenByDescending(entry => PropertyOf(store, entry, sort.Property), StringComparer.OrdinalIgnoreCase);
                var all = sorted.ToList();
                var limit = request.Limit > 0 ? request.Limit : 50;
                var page = all.Skip(request.Offset).Take(limit).ToList();
                return new QueryFolderContentsResponseBody
                {
                    Folders = page.OfType<FolderRecord>().Select(ToFolder).ToList(),
                    VersionedFiles = page.OfType<VersionRecord>().Select(v => ToVersionAndLineage(store, v)).ToList(),
                    SortedUrns = page.Select(entry => (entry as FolderRecord)?.Urn ?? ((VersionRecord)entry).Urn).ToList(),
                    Page = new Page
                    {
                        Offset = request.Offset,
                        Limit = limit,
                        NextUrl = request.Offset + limit < all.Count ? $"{request.Urn}/contents?offset={request.Offset + limit}&limit={limit}" : null,
                    },
                };
            });

        public Task<WipDmResponse<GetLineageResponseBody>> GetLineage(GetLineageRequest request, CancellationToken ct = default) =>
            Call(ct, store => new GetLineageResponseBody { Lineage = ToLineage(store, request.Urn) });

        /// <summary>The folder and the folders above it, up to its project's root folder.</summary>
        public Task<WipDmResponse<List<Folder>>> GetFolderParents(GetFolderParentsRequest request, CancellationToken ct = default) =>
            Call(ct, store => store.FolderChain(request.Urn).Select(ToFolder).ToList());

        /// <summary>
        /// New versions, not yet committed, each of a new file in a folder or of an existing file,
        /// each with a new object to upload its bytes to.
        /// </summary>
        public Task<WipDmResponse<CreateVersionedFilesResponseBody>> CreateVersionedFiles(CreateVersionedFilesRequest request, CancellationToken ct = default) =>
            Call(ct, store => new CreateVersionedFilesResponseBody
            {
                LineageAndVersions = request.VersionsAndLineages.Select(vl =>
                {
                    var lineageUrn = vl.Lineage != null ? store.AddLineage(vl.Lineage.ParentFolderUrn, vl.Lineage.Title).Urn : store.Lineage(vl.VersionedFile.LineageUrn).Urn;
                    var version = store.AddVersion(lineageUrn, vl.VersionedFile.Name);
                    version.Title = vl.VersionedFile.Title ?? version.Title;
                    version.MimeType = vl.VersionedFile.MimeType;
                    return ToVersionAndLineage(store, version);
                }).ToList(),
            });

        public Task AggregateEntities(AggregateEntitiesRequest request, CancellationToken ct = default) =>
            Call(ct, store =>
            {
                foreach (var entity in request.Entities)
                    foreach (var operation in entity.Operations.Where(o => o.Action == Entities.Action.Commit))
                        store.Commit(entity.EntityUrn);
                return true;
            });

        public Task<WipDmResponse<GetVersionedFileInfo>> GetVersionedFile(GetVersionedFileRequest request, CancellationToken ct = default) =>
            Call(ct, store =>
            {
                var vl = ToVersionAndLineage(store, store.Version(request.Urn));
                return new GetVersionedFileInfo { VersionedFile = vl.VersionedFile, Lineage = vl.Lineage };
            });

        /// <summary>Takes the versions' title, name, type and size as given.</summary>
        public Task UpdateVersionedFiles(UpdateVersionedFilesRequest request, CancellationToken ct = default) =>
            Call(ct, store =>
            {
                foreach (var file in request.VersionedFileDetail.LineageAndVersions.Select(vl => vl.VersionedFile))
                {
                    var version = store.Version(file.Urn);
                    version.Title = file.Title;
                    version.Name = file.Name;
                    version.FileType = file.FileType;
                    version.MimeType = file.MimeType;
                    version.FileSize = file.FileSize;
                }
                return true;
            });

        /// <summary>The committed versions of the file, the oldest first.</summary>
        public Task<WipDmResponse<GetLineageVersionsResponseBody>> GetLineageVersions(GetLineageVersionsRequest request, CancellationToken ct = default) =>
            Call(ct, store => new GetLineageVersionsResponseBody
            {
                Versions = store.CommittedVersions(request.Urn).Select(v => ToVersionAndLineage(store, v).VersionedFile).ToList(),
            });

        /// <summary>
        /// The versions reached from the start versions through their relationships, as many steps
        /// as the recursion: backwards, those that depend on them; forwards, those they depend on.
        /// </summary>
        public Task<WipDmResponse<QueryRelationshipsResponseBody>> QueryRelationships(QueryRelationshipsRequest request, CancellationToken ct = default) =>
            Call(ct, store =>
            {
                var query = request.Query;
                var reached = new List<VersionRecord>();
                var from = new HashSet<string>(query.StartNodeUrns);
                for (var step = 0; step < Math.Max(query.Recursion, 1) && from.Count > 0; step++)
                {
                    var next = query.Direction == RelationshipQueryDirection.Backwards
                        ? store.Versions.Where(v => v.DependsOn.Any(from.Contains)).ToList()
                        : store.Versions.Where(v => from.Any(urn => store.Version(urn).DependsOn.Contains(v.Urn))).ToList();
                    next.RemoveAll(reached.Contains);
                    reached.AddRange(next);
                    from = new HashSet<string>(next.Select(v => v.Urn));
                }
                return new QueryRelationshipsResponseBody { VersionedFiles = reached.Select(v => ToVersionAndLineage(store, v)).ToList() };
            });

        public Task DeleteVersionedFiles(DeleteVersionedFilesRequest request, CancellationToken ct = default) =>
            Call(ct, store =>
            {
                foreach (var urn in request.VersionedFileUrns)
                    store.DeleteVersion(urn);
                return true;
            });

        /// <summary>New folders, each in its parent folder, whose folders have different names.</summary>
        public Task<WipDmResponse<List<Folder>>> CreateFolders(CreateFoldersRequest request, CancellationToken ct = default) =>
            Call(ct, store => request.Folders.Select(f => ToFolder(store.AddFolder(f.ParentFolderUrn, f.Name, f.Title))).ToList());
    }

    public class WipDmError
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }

    public class WipDmException : Exception
    {
        public WipDmException(WipDmError error) : base(error.Message) => WipDmError = error;

        public WipDmError WipDmError { get; }
    }
}

namespace Autodesk.WipDm.Client.Entities
{
    public class WipDmResponse<T>
    {
        public T Body { get; set; }
    }

    public enum StorageType { Oss }

    public enum Action { Commit }

    public class VersionedFile
    {
        public string TempUrn { get; set; }
        public string Urn { get; set; }
        public string Title { get; set; }
        public string Name { get; set; }
        public string FileType { get; set; }
        public string MimeType { get; set; }
        public StorageType StorageType { get; set; }
        public string LineageUrn { get; set; }
        public string StorageUrn { get; set; }
        public long? FileSize { get; set; }
    }

    public struct LineageProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class Lineage
    {
        public string TempUrn { get; set; }
        public string Urn { get; set; }
        public string Title { get; set; }
        public string ParentFolderUrn { get; set; }
        public string TipVersionUrn { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();

        public LineageProperty? GetProperty(string name) =>
            Properties.TryGetValue(name, out var value) ? new LineageProperty { Name = name, Value = value } : (LineageProperty?)null;
    }

    public class VersionAndLineage
    {
        public VersionedFile VersionedFile { get; set; }
        public Lineage Lineage { get; set; }
    }

    public class Folder
    {
        public string TempUrn { get; set; }
        public string Urn { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string ParentFolderUrn { get; set; }
        public bool? Hidden { get; set; }
    }

    public class GetVersionedFileInfo
    {
        public VersionedFile VersionedFile { get; set; }
        public Lineage Lineage { get; set; }
    }

    public enum PropertyDataType { String }

    public class PropertyDescriptor
    {
        public PropertyDescriptor(string name, PropertyDataType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public PropertyDataType Type { get; }
        public bool IsSystem { get; set; }
    }

    public enum QueryFolderContentsOperator { Equals }

    public enum QueryConjunction { And, Or }

    public enum SortDirection { Asc, Desc }

    public class QueryFolderContentsFilterCriteria
    {
        public QueryFolderContentsOperator Operator { get; set; }
        public PropertyDescriptor Property { get; set; }
        public string Value { get; set; }
    }

    public class QueryFolderContentsSortCriteria
    {
        public PropertyDescriptor Property { get; set; }
        public SortDirection SortDirection { get; set; }
    }

    public class QueryFolderContentsRequest
    {
        public string Urn { get; set; }
        public QueryFolderContentsFilterCriteria[] FilterCriteria { get; set; }
        public QueryConjunction QueryConjunction { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
        public QueryFolderContentsSortCriteria[] SortCriteria { get; set; }
    }

    public class Page
    {
        public string NextUrl { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; }
    }

    public class QueryFolderContentsResponseBody
    {
        public List<Folder> Folders { get; set; } = new List<Folder>();
        public List<VersionAndLineage> VersionedFiles { get; set; } = new List<VersionAndLineage>();
        public List<string> SortedUrns { get; set; } = new List<string>();
        public Page Page { get; set; } = new Page();
    }

    public class GetLineageRequest
    {
        public string Urn { get; set; }
    }

    public class GetLineageResponseBody
    {
        public Lineage Lineage { get; set; }
    }

    public class GetFolderParentsRequest
    {
        public string Urn { get; set; }
    }

    public class CreateVersionedFilesRequest
    {
        public List<VersionAndLineage> VersionsAndLineages { get; set; }
    }

    public class CreateVersionedFilesResponseBody
    {
        public List<VersionAndLineage> LineageAndVersions { get; set; } = new List<VersionAndLineage>();
    }

    public class Operation
    {
        public Action Action { get; set; }
    }

    public class AggregateEntity
    {
        public string EntityUrn { get; set; }
        public List<Operation> Operations { get; set; }
    }

    public class AggregateEntitiesRequest
    {
        public List<AggregateEntity> Entities { get; set; }
    }

    public class GetVersionedFileRequest
    {
        public string Urn { get; set; }
    }

    public class VersionedFileDetail
    {
        public List<VersionAndLineage> LineageAndVersions { get; set; }
    }

    public class UpdateVersionedFilesRequest
    {
        public VersionedFileDetail VersionedFileDetail { get; set; }
    }

    public class GetLineageVersionsRequest
    {
        public string Urn { get; set; }
    }

    public class GetLineageVersionsResponseBody
    {
        public List<VersionedFile> Versions { get; set; } = new List<VersionedFile>();
    }

    public enum RelationshipQueryAlgorithm { BreadthFirst }

    public enum RelationshipQueryDirection { Forwards, Backwards }

    public enum RelationshipType { DependsOn }

    public enum EntityType { V }

    public class RelationshipQuery
    {
        public RelationshipQueryAlgorithm Algorithm { get; set; }
        public RelationshipQueryDirection Direction { get; set; }
        public int Recursion { get; set; }
        public List<RelationshipType> RelationshipTypes { get; set; }
        public HashSet<string> StartNodeUrns { get; set; }
        public List<EntityType> EntityTypes { get; set; }
    }

    public class QueryRelationshipsRequest
    {
        public RelationshipQuery Query { get; set; }
    }

    public class QueryRelationshipsResponseBody
    {
        public List<VersionAndLineage> VersionedFiles { get; set; } = new List<VersionAndLineage>();
    }

    public class DeleteVersionedFilesRequest
    {
        public HashSet<string> VersionedFileUrns { get; set; }
    }

    public class CreateFoldersRequest
    {
        public Folder[] Folders { get; set; }
    }
}
