// Stand-in for the vendor's data-management client (Autodesk.Forge.Dm.Client), declarations only:
// hubs, projects, storage, items, versions and folder permissions as the cloud access of part 006
// calls them. The client itself is filled in with the cloud jobs; until then none is registered.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Forge.Dm.Client.Entities.Requests;
using Autodesk.Forge.Dm.Client.Entities.Responses;
using Autodesk.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.Forge.Dm.Client
{
    public interface IForgeDmClient
    {
        Task<GetHubsResponse> GetHubs(GetHubsRequest request, CancellationToken ct);
        Task<GetHubProjectsResponse> GetHubProjects(GetHubProjectsRequest request, CancellationToken ct);
        Task<CreateStorageResponse> CreateStorage(CreateStorageRequest request, CancellationToken ct);
        Task<CreateItemResponse> CreateItem(CreateItemRequest request);
        Task<CreateVersionResponse> CreateVersion(CreateVersionRequest request);
        Task<CheckPermissionsResponse> CheckPermissions(CheckPermissionsRequest request);
    }

    public class ForgeDmThreeLeggedOptions
    {
        public RestClientOptions RestClientOptions { get; set; }
        public Func<CancellationToken, Task<string>> DesktopTokenProvider { get; set; }
        public Action DesktopTokenInvalidate { get; set; }
    }

    public static class ForgeDmServiceCollectionExtensions
    {
        public static IServiceCollection AddForgeDmClientThreeLegged(this IServiceCollection services) => services;
    }
}

namespace Autodesk.Forge.Dm.Client.Files
{
    public class DownloadFileResult
    {
    }
}

namespace Autodesk.Forge.Dm.Client.Entities
{
    public enum HubType { WipDm }

    public enum ProjectType { WipDm }

    public enum PermissionEntityType { Folder }
}

namespace Autodesk.Forge.Dm.Client.Entities.Generic
{
    using Autodesk.Forge.Dm.Client.Entities;

    /// <summary>A URN "urn:NamespaceId:ResourceName".</summary>
    public class ForgeDmUrn
    {
        public string NamespaceId { get; set; }
        public string ResourceName { get; set; }

        public static ForgeDmUrn FromString(string urn) => throw new NotImplementedException();
    }

    public class Hub
    {
        public HubType Type { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Region { get; set; }
    }

    public class Project
    {
        public ProjectType Type { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public ForgeDmUrn RootFolderUrn { get; set; }
    }

    public enum PermissionAction { Read, Write }

    public class PermissionsDetails
    {
        public Dictionary<PermissionAction, bool> ActionMap { get; set; } = new Dictionary<PermissionAction, bool>();
    }

    public class RequestExtension
    {
        public RequestExtension(string type, string version)
        {
            Type = type;
            Version = version;
        }

        public string Type { get; }
        public string Version { get; }
    }
}

namespace Autodesk.Forge.Dm.Client.Entities.Requests
{
    using Autodesk.Forge.Dm.Client.Entities;
    using Autodesk.Forge.Dm.Client.Entities.Generic;

    public class GetHubsRequest { }

    public class GetHubProjectsRequest
    {
        public string HubId { get; set; }
    }

    public class CreateStorageRequest
    {
        public string Project { get; set; }
        public string FileName { get; set; }
        public ForgeDmUrn FolderUrn { get; set; }
    }

    public class CreateItemRequest
    {
        public string Project { get; set; }
        public ForgeDmUrn ParentFolderUrn { get; set; }
        public string VersionName { get; set; }
        public string StorageUrn { get; set; }
        public RequestExtension ItemExtension { get; set; }
        public RequestExtension VersionExtension { get; set; }
    }

    public class CreateVersionRequest
    {
        public string Project { get; set; }
        public ForgeDmUrn ParentItemUrn { get; set; }
        public string Name { get; set; }
        public string StorageUrn { get; set; }
        public RequestExtension Extension { get; set; }
    }

    public class CheckPermissionsRequest
    {
        public string ImpersonatedUserId { get; set; }
        public string Project { get; set; }
        public List<PermissionAction> Permissions { get; set; }
        public PermissionEntityType Type { get; set; }
        public List<string> ResourceIds { get; set; }
    }
}

namespace Autodesk.Forge.Dm.Client.Entities.Responses
{
    using Autodesk.Forge.Dm.Client.Entities.Generic;

    public class GetHubsResponse
    {
        public List<Hub> Hubs { get; set; } = new List<Hub>();
    }

    public class GetHubProjectsResponse
    {
        public List<Project> Projects { get; set; } = new List<Project>();
    }

    public class CreateStorageResponse
    {
        public string Id { get; set; }
    }

    public class VersionEntity
    {
        public ForgeDmUrn Urn { get; set; }
    }

    public class ItemEntity
    {
        public ForgeDmUrn Urn { get; set; }
        public VersionEntity TipVersion { get; set; }
    }

    public class CreateItemResponse
    {
        public ItemEntity Item { get; set; }
    }

    public class CreateVersionResponse
    {
        public VersionEntity Version { get; set; }
    }

    public class PermissionsMap
    {
        public Dictionary<string, PermissionsDetails> IdMap { get; set; } = new Dictionary<string, PermissionsDetails>();
    }

    public class CheckPermissionsResponse
    {
        public PermissionsMap PermissionsMap { get; set; } = new PermissionsMap();
    }
}
