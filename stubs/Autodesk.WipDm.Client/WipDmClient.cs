// Stand-in for the vendor's work-in-progress data client (Autodesk.WipDm.Client), declarations
// only: folders, lineages, versioned files and their relationships as the cloud access of part 006
// calls them. The client itself is filled in with the cloud jobs; until then none is registered.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Http;
using Autodesk.WipDm.Client.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.WipDm.Client
{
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

    public class WipDmThreeLeggedOptions
    {
        public RestClientOptions RestClientOptions { get; set; }
        public Func<CancellationToken, Task<string>> DesktopTokenProvider { get; set; }
        public System.Action DesktopTokenInvalidate { get; set; }
    }

    public static class WipDmServiceCollectionExtensions
    {
        public static IServiceCollection AddWipDmClientThreeLegged(this IServiceCollection services) => services;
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
