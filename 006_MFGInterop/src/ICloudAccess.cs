/*
 * Declares the cloud storage operations a caller works through: listing hubs and projects,
 * browsing folder contents, parents and permissions, querying file versions, uploading,
 * downloading, creating folders and deleting items. Most operations are asynchronous tasks.
 * Uploads and downloads report progress through ProgCallback, and several members report failures
 * through an error-report delegate as well as through the returned task. SetActiveHub takes a
 * HubItem, the same type that DownloadTeamHubs returns.
 */
using Autodesk.DesktopConnector.Storage;
using Autodesk.Forge.Dm.Client.Entities.Generic;
using Autodesk.Forge.Dm.Client.Entities.Grt;
using Autodesk.Forge.Dm.Client.Entities.Mfg;
using Autodesk.Forge.Dm.Client.Versions;
using Autodesk.WipDm.Client.Entities;
using Autodesk.WipDm.Client.Entities.Storage;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Forge.Dm.Client;
using Autodesk.Forge.Dm.Client.Files;
using Autodesk.WipDm.Client.Data;
using DownloadFileResult = Autodesk.Forge.Dm.Client.Files.DownloadFileResult;

namespace MFGInterop
{
    public interface ICloudAccess
    {
        /// <summary>
        /// Hubs arrive both as the task result and through the callback delegate.
        /// </summary>
        Task<List<HubItem>> DownloadTeamHubs(Action<List<HubItem>> callback, CancellationToken token);
        Task<List<ProjectItem>> DownloadProjects(string hubId, Action<List<ProjectItem>> callback, CancellationToken token);
        Task<UploadedFileInfo> UploadFile(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport);
        Task<UploadedFileInfo> UpdateExistingFile(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport);
        /// <summary>
        /// Takes a paging offset, and the result pairs the item list with an integer.
        /// </summary>
        Task<Tuple<List<CloudItem>, int>> GetFolderContent(string folderUrn,int offset, CancellationToken token);
        Task<PermissionsDetails> GetFolderPermissions(string userId, string projectId, string folderUrn, List<PermissionAction> permissionActions);  
        /// <summary>
        /// The result tuple holds folders and versioned files as two separate lists.
        /// </summary>
        Task<Tuple<List<FolderItem>, List<VersionedFileItem>>> QueryFolderContent(string folderUrn, string displayName);
        Task<List<FolderItem>> GetFolderParents(string folderUrn, CancellationToken token);
        Task<WIPFileMetaData> CreateWIPObjects(FileToUploadInfo fileToUploadInfo);
        Task<UploadedFileInfo> UploadFileWithMeta(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport);
        /// <summary>
        /// Takes the WIPFileMetaData type that CreateWIPObjects returns.
        /// </summary>
        Task<VersionedFileItem> QueryF3DFile(WIPFileMetaData invFileMetaData, Action<CloudServiceResult, Exception> errorReport);
        Task<VersionedFileItem> QueryFileVersion(string fileVersionUrn, Action<CloudServiceResult, Exception> errorReport);
        Task<GetVersionedFileInfo> GetVersionedFileInfo(string versionFileUrn);
        Task<string> GetVersionedFileParentFolderUrn(string versionFileUrn);
        Task<VersionedFileItem> QueryFileTipVersion(string fileLineageUrn, Action<CloudServiceResult, Exception> errorReport);
        Task<DownloadedFileInfo> DownloadFile(FileToDownloadInfo fileInfo, ProgCallback progressCallback,Action<CloudServiceResult, Exception> errorReport);
        Task<string> CreateFolder(string folderName, string parentFolderUrn, Action<Exception> errorReport);
        /// <summary>
        /// The delete calls return void, so callers cannot await them or see their failures through
        /// a task.
        /// </summary>
        void DeleteStorageItem(string storageUrn);
        void DeleteCloudVersionItem(string versionUrn);
        void SetActiveHub(HubItem connectedHub);
    }
}
