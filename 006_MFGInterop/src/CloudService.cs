/*
 * Exposes cloud data-management operations through one lazily created instance that delegates to a
 * ForgeCloudAccess backend. Most data operations check the login state first and return null when
 * not logged in, so callers must treat null as "not available" rather than as an empty result. Hub
 * and project downloads share one cancellation source that is created on demand and discarded by
 * Cancel, so the next request after a cancel gets a fresh token. Static helpers remove partially
 * created cloud objects and parse OSS object URNs.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Forge.Dm.Client;
using Autodesk.Forge.Dm.Client.Entities.Generic;
using Autodesk.Storage.Client;

namespace MFGInterop
{
	public sealed class CloudService
	{
		private static CloudService _instance;
		private readonly UserData _loginData;
		private CancellationTokenSource _cancellationTokenSource;

		/// <summary>
		/// Builds the instance on first call from the add-in server's login data; that login object
		/// is kept for the instance's lifetime, so later login state changes are read through it.
		/// </summary>
		public static CloudService Instance()
		{
			if (_instance == null)
				lock (SynObject)
					_instance = new CloudService(MFGInteropAddInServer.Instance.LoginData);

			return _instance;
		}
		private readonly ICloudAccess _cloudAccess = new ForgeCloudAccess();

		private CloudService(UserData loginData)
		{
			_loginData = loginData;
		}

		/// <summary>
		/// Cancels, disposes and clears the shared source; tokens already handed out stay
		/// cancelled, and the next read of CancellationTokenSource creates a new one.
		/// </summary>
		public void Cancel()
		{ 
			// Cancelling Token
			_cancellationTokenSource?.Cancel();
			_cancellationTokenSource?.Dispose();
			_cancellationTokenSource = null;
		}
		public bool IsLoggedIn()
		{
			return _loginData.IsLoggedIn;
		}
		public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource ??= new CancellationTokenSource();

		/// <summary>
		/// Reads the token on a thread-pool task; if ct is already cancelled, the task is cancelled
		/// instead.
		/// </summary>
		public async Task<string> GetOAuth2Token(CancellationToken ct)
		{
			return await Task.Run(() =>
			{
				return _loginData.OAuth2Token;
			}, ct);
		}

		/// <summary>
		/// A null URN is a no-op rather than a backend call.
		/// </summary>
		public void DeleteStorageItem(string storageUrn)
		{
			if (storageUrn == null)
				return;

			_cloudAccess.DeleteStorageItem(storageUrn);
		}

		public void DeleteCloudVersionItem(string versionUrn)
		{
			if (versionUrn == null)
				return;

			_cloudAccess.DeleteCloudVersionItem(versionUrn);
		}

		/// <summary>
		/// Deletes storage before the version; any exception is swallowed, so a failing storage
		/// delete also skips the version delete.
		/// </summary>
		public static void ClearWIPFileMetaData(WIPFileMetaData data)
		{
			if (data == null)
				return;
			try
			{
				Instance().DeleteStorageItem(data.StorageUrn);
				Instance().DeleteCloudVersionItem(data.VersionUrn);
			}
			catch
			{
				// ignore errors
			}
		}

		public async Task<List<ProjectItem>> GetProjects(string hubId)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.DownloadProjects(hubId, null, CancellationTokenSource.Token).ConfigureAwait(true);
			else { return null; }
		}

		public async Task<List<HubItem>> GetHubs()
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.DownloadTeamHubs(null, CancellationTokenSource.Token).ConfigureAwait(true);
			else { return null; }
		}

		public void SetActiveHub(HubItem connectedHub)
		{
			if (_loginData.IsLoggedIn)
				_cloudAccess.SetActiveHub(connectedHub);
		}

		public async Task<UploadedFileInfo> UploadFile(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport)
		{
			if (_loginData.IsLoggedIn)
				if (fileInfo._update)
					return await _cloudAccess.UpdateExistingFile(fileInfo, progressCallback, errorReport).ConfigureAwait(true);
				else
					return await _cloudAccess.UploadFile(fileInfo, progressCallback, errorReport).ConfigureAwait(true);
			else { return null; }
		}

		/// <summary>
		/// Returns Folder content in a tuple (List of CloudItem, page offset)
		/// </summary>
		public async Task<Tuple<List<CloudItem>, int>> GetFolderContent(string folderUrn, int offset, CancellationToken token)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.GetFolderContent(folderUrn, offset, token);
			else { return null; }
		}

		public async Task<PermissionsDetails> GetFolderPermission(string projectId, string folderUrn, List<PermissionAction> permissionActions)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.GetFolderPermissions(_loginData.Id, projectId, folderUrn, permissionActions);
			else { return null; }
		}

		public async Task<Tuple<List<FolderItem>, List<VersionedFileItem>>> QueryFolderContent(string folderUrn, string displayName)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.QueryFolderContent(folderUrn, displayName);
			else { return null; }
		}

		public async Task<List<FolderItem>> GetFolderParents(string folderUrn, CancellationToken token)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.GetFolderParents(folderUrn, token);
			else { return null; }
		}

		public async Task<string> GetVersionedFileParentFolderUrn(string versionFileUrn)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.GetVersionedFileParentFolderUrn(versionFileUrn);
			else { return null; }
		}

		/// <summary>
		/// Parses an OSS URN into bucket and key. Example: ResourceName
		/// "os.object:my%3Ab/dir/f.ipt" splits at the first colon into "os.object" and
		/// "my%3Ab/dir/f.ipt". It then splits at the first slash into "my%3Ab" and "dir/f.ipt",
		/// giving Bucket "my:b" and Key "dir/f.ipt".
		/// </summary>
		public static OssObject GetOssObject(ForgeDmUrn ossUrn)
		{
			Check.IsNotNull(ossUrn, nameof(ossUrn));

			// The namespace must match exactly, using case-sensitive ordinal comparison.
			if (!ossUrn.NamespaceId.Equals("adsk.objects"))
			{
				throw new FormatException(
					$"URN has the wrong namespace. Got {ossUrn.NamespaceId} but expected {"adsk.objects"})");
			}

			// ResourceName is expected to Be "os.object:bucket/key"
			var parts = ossUrn.ResourceName.Split(new[] { ':' }, 2);
			// Only a resource name without any colon ends up here.
			if (parts.Length != 2)
			{
				throw new FormatException("URN has wrong number of parts: " + ossUrn.ResourceName);
			}

			if (!"os.object".Equals(parts[0]))
			{
				throw new FormatException($"URN is not a bucket URN: {ossUrn}");
			}

			// Bucket is url-encoded as may contain colon
			var bucketParts = parts[1].Split(new[] { '/' }, 2);
			// Splitting with a limit of two keeps any further slashes inside the key; only a
			// missing slash fails.
			if (bucketParts.Length != 2)
			{
				throw new FormatException("Expected at least two parts to OSS object URN: " + parts[1]);
			}

			// Decoding happens after the split, so encoded colons or slashes in the bucket never
			// shift the split points.
			return new OssObject { Bucket = WebUtility.UrlDecode(bucketParts[0]), Key = WebUtility.UrlDecode(bucketParts[1]) };
		}

		public async Task<WIPFileMetaData> CreateWIPObjects(FileToUploadInfo fileToUploadInfo)
		{
			if (!_loginData.IsLoggedIn)
			{
				return null;
			}

			return await _cloudAccess.CreateWIPObjects(fileToUploadInfo);
		}

		public async Task<UploadedFileInfo> UploadFileWithMeta(FileToUploadInfo fileInfo, ProgCallback progressCallback, Action<string, Exception> errorReport)
		{
			if (!_loginData.IsLoggedIn)
				return null;

			return await _cloudAccess.UploadFileWithMeta(fileInfo, progressCallback, errorReport);
		}

		public async Task<VersionedFileItem> QueryF3DFile(WIPFileMetaData invFileMetaData, Action<CloudServiceResult, Exception> errorReport)
		{
			if (!_loginData.IsLoggedIn)
				return null;

			return await _cloudAccess.QueryF3DFile(invFileMetaData, errorReport);
		}
		
		public async Task<VersionedFileItem> QueryFileVersion(string fileVersionUrn, Action<CloudServiceResult, Exception> errorReport)
		{
			if (!_loginData.IsLoggedIn)
				return null;

			return await _cloudAccess.QueryFileVersion(fileVersionUrn, errorReport);
		}

		public async Task<VersionedFileItem> QueryFileTipVersion(string fileLineageUrn, Action<CloudServiceResult, Exception> errorReport)
		{
			if (!_loginData.IsLoggedIn)
				return null;

			return await _cloudAccess.QueryFileTipVersion(fileLineageUrn, errorReport);
		}

		public async Task<DownloadedFileInfo> DownloadFile(FileToDownloadInfo fileInfo, ProgCallback progressCallback, Action<CloudServiceResult, Exception> errorReport)
		{
			if (_loginData.IsLoggedIn)
				return await _cloudAccess.DownloadFile(fileInfo, progressCallback, errorReport);
			else { return null; }
		}

		public async Task<string> CreateFolder(string folderName, string parentFolderUrn, Action<Exception> errorReport)
		{
			if (!_loginData.IsLoggedIn)
				return null;

			return await _cloudAccess.CreateFolder(folderName, parentFolderUrn, errorReport);
		}

		// This object is used to synchronize access to the Singleton
		private static readonly object SynObject = new object();
	}
}
