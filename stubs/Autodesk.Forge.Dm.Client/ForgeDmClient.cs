// Stand-in for the vendor's data-management client (Autodesk.Forge.Dm.Client): hubs, projects,
// storage, items, versions and folder permissions as the cloud access of part 006 calls them, kept
// by the data services' local folder (Autodesk.Http's LocalDataService). The signed-in user may
// write to every folder of a project.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Forge.Dm.Client.Entities;
using Autodesk.Forge.Dm.Client.Entities.Generic;
using Autodesk.Forge.Dm.Client.Entities.Requests;
using Autodesk.Forge.Dm.Client.Entities.Responses;
using Autodesk.Http.Local;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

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

    public class ForgeDmThreeLeggedOptions : ThreeLeggedOptions
    {
    }

    public static class ForgeDmServiceCollectionExtensions
    {
        /// <summary>Registers the client, built from the configured ForgeDmThreeLeggedOptions.</summary>
        public static IServiceCollection AddForgeDmClientThreeLegged(this IServiceCollection services)
        {
            // In this stub only the client itself is registered, and it answers from the local
            // data folder through LocalDataService instead of sending requests to the
            // data-management web service; the options are read only for the desktop token and the
            // pipeline modifiers.
            services.TryAddSingleton<IForgeDmClient, ForgeDmClient>();
            return services;
        }
    }

    /// <summary>The client: each call is one request to the data services; a refusal is an HttpResponseException.</summary>
    public sealed class ForgeDmClient : IForgeDmClient
    {
        private readonly LocalDataService service;

        public ForgeDmClient(IOptions<ForgeDmThreeLeggedOptions> options, IServiceProvider services) =>
            service = new LocalDataService(options.Value, services);

        private async Task<T> Call<T>(CancellationToken ct, Func<DataStore, T> call)
        {
            try
            {
                return await service.Send(ct, call).ConfigureAwait(false);
            }
            catch (DataServiceException e)
            {
                throw e.ToHttpResponseException();
            }
        }

        /// <summary>The folder must be one of the project's.</summary>
        private static void CheckProject(DataStore store, string project, string folderUrn)
        {
            if (store.ProjectOf(folderUrn)?.Id != project)
                throw new DataServiceException(HttpStatusCode.Forbidden, "FORBIDDEN", $"{folderUrn} is not a folder of project {project}.");
        }

        /// <summary>
        /// The request is ignored here and every hub in data.json is returned, each typed WipDm,
        /// whereas the web service lists the hubs the signed-in user belongs to.
        /// </summary>
        public Task<GetHubsResponse> GetHubs(GetHubsRequest request, CancellationToken ct) =>
            Call(ct, store => new GetHubsResponse
            {
                Hubs = store.Hubs.Select(h => new Hub { Type = HubType.WipDm, Id = h.Id, Name = h.Name, Region = h.Region }).ToList(),
            });

        public Task<GetHubProjectsResponse> GetHubProjects(GetHubProjectsRequest request, CancellationToken ct) =>
            Call(ct, store => new GetHubProjectsResponse
            {
                Projects = (store.Hubs.FirstOrDefault(h => h.Id == request.HubId)
                        ?? throw new DataServiceException(HttpStatusCode.NotFound, "HUB_NOT_FOUND", $"Hub {request.HubId} does not exist."))
                    .Projects.Select(p => new Project { Type = ProjectType.WipDm, Id = p.Id, Name = p.Name, RootFolderUrn = ForgeDmUrn.FromString(p.RootFolderUrn) })
                    .ToList(),
            });

        /// <summary>Reserves a new object in the folder's project for the file's bytes.</summary>
        public Task<CreateStorageResponse> CreateStorage(CreateStorageRequest request, CancellationToken ct) =>
            Call(ct, store =>
            {
                // The web service creates a storage location on this call, but this stub only
                // checks that the folder is in the project and makes a new object URN. Nothing is
                // stored until bytes are written at that object's path.
                CheckProject(store, request.Project, request.FolderUrn.ToString());
                return new CreateStorageResponse { Id = DataStore.NewStorageUrn(request.FileName) };
            });

        /// <summary>A new file in the folder, whose first version is the uploaded object.</summary>
        public Task<CreateItemResponse> CreateItem(CreateItemRequest request) =>
            Call(CancellationToken.None, store =>
            {
                // ItemExtension and VersionExtension are ignored in this stub, though the web
                // service records them as the item's and version's types. The version is committed
                // at once, so no bytes at StorageUrn gives 400 OBJECT_NOT_FOUND.
                CheckProject(store, request.Project, request.ParentFolderUrn.ToString());
                var lineage = store.AddLineage(request.ParentFolderUrn.ToString(), request.VersionName);
                var version = store.AddVersion(lineage.Urn, request.VersionName, request.StorageUrn);
                store.Commit(version.Urn);
                return new CreateItemResponse
                {
                    Item = new ItemEntity { Urn = ForgeDmUrn.FromString(lineage.Urn), TipVersion = new VersionEntity { Urn = ForgeDmUrn.FromString(version.Urn) } },
                };
            });

        /// <summary>A new version of the file: the uploaded object.</summary>
        public Task<CreateVersionResponse> CreateVersion(CreateVersionRequest request) =>
            Call(CancellationToken.None, store =>
            {
                // Extension is ignored here as well. An unknown ParentItemUrn gives 404
                // LIN_NOT_FOUND before any project check is made.
                var lineage = store.Lineage(request.ParentItemUrn.ToString());
                CheckProject(store, request.Project, lineage.ParentFolderUrn);
                var version = store.AddVersion(lineage.Urn, request.Name, request.StorageUrn);
                store.Commit(version.Urn);
                return new CreateVersionResponse { Version = new VersionEntity { Urn = ForgeDmUrn.FromString(version.Urn) } };
            });

        /// <summary>Each folder of the project gets the actions asked for; other ids get no entry.</summary>
        public Task<CheckPermissionsResponse> CheckPermissions(CheckPermissionsRequest request) =>
            Call(CancellationToken.None, store =>
            {
                var response = new CheckPermissionsResponse();
                // Every action asked for is granted on each folder of the project, whatever
                // ImpersonatedUserId or Type says, while the web service answers the user's actual
                // rights. Ids that are not folders of the project are left out of IdMap.
                foreach (var id in request.ResourceIds.Where(id => store.Folders.Any(f => f.Urn == id) && store.ProjectOf(id)?.Id == request.Project))
                    response.PermissionsMap.IdMap[id] = new PermissionsDetails { ActionMap = request.Permissions.ToDictionary(action => action, action => true) };
                return response;
            });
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

    /// <summary>A URN "urn:NamespaceId:ResourceName"; two URNs of the same text are equal.</summary>
    public class ForgeDmUrn
    {
        public string NamespaceId { get; set; }
        public string ResourceName { get; set; }

        public static ForgeDmUrn FromString(string urn)
        {
            var parts = urn?.Split(new[] { ':' }, 3);
            if (parts == null || parts.Length != 3 || parts[0] != "urn" || parts[1].Length == 0)
                throw new FormatException($"'{urn}' is not a URN.");
            return new ForgeDmUrn { NamespaceId = parts[1], ResourceName = parts[2] };
        }

        public override string ToString() => $"urn:{NamespaceId}:{ResourceName}";

        public override bool Equals(object obj) => obj is ForgeDmUrn other && other.ToString() == ToString();

        public override int GetHashCode() => ToString().GetHashCode();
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
