/*
 * Carries out an update upload of a node's derived part. Before the base pre-execution steps,
 * InitFileToUploadInfo decides which local file to upload and whether it updates an existing
 * Fusion lineage or creates a new file. OnExecute then sends the update request and caches the
 * derived document. After a successful base post-execution, the edited document is saved and its
 * last-modified time is set back to the stored one. Cancellation is ignored, failures show an
 * error box, and the side panel is shown only for edit requests.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using Autodesk.InventorAddins.Common;
using Inventor;
using MFGInterop.Properties;

namespace MFGInterop
{
	internal sealed class UpdateCommandSupport : UploadCommandSupportBase
	{
		public UpdateRequestData UpdateRequestData
		{
			get { return RequestData as UpdateRequestData; }
		}

		public UpdateCommandSupport(UploadRequestDataBase updateRequestData) : base(updateRequestData)
		{
		}

		protected override bool OnPreExecute()
		{
			// Short-circuits: when no file info can be prepared, the base pre-execution never
			// runs.
			return InitFileToUploadInfo() && base.OnPreExecute();
		}

		private bool InitFileToUploadInfo()
		{
			Document docToUpload = UpdateRequestData.EditingDocument;
			string downloadedPath = DownloadCommandSupport.DownloadedFilePath;
			// The path left by an earlier download is taken once and cleared, so a later update
			// cannot pick it up again.
			DownloadCommandSupport.DownloadedFilePath = null;
			if (UpdateRequestData.FileInfo != null)
			{
				// When file info is already supplied, an assembly switches its upload source to
				// the downloaded file if that file exists on disk; otherwise the supplied info is
				// used as is.
				if ((docToUpload.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject) &&
					!string.IsNullOrEmpty(downloadedPath) && System.IO.File.Exists(downloadedPath))
				{
					UpdateRequestData.FileInfo._fullFileName = downloadedPath;
				}
				return true;
			}

			IFINodePersistData data = UpdateRequestData.PersistData;
			bool fileMissing;
			VersionedFileItem file = null;
			// A request that is not an update treats the Fusion file as missing and uploads it as
			// new: an assembly gets a fresh temporary part path, and a part uploads its own file.
			bool downloadedFromWip = !UpdateRequestData.IsUpdate;
			if (downloadedFromWip)
			{
				fileMissing = true;
				downloadedPath = docToUpload.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
					? CommandUtil.CreateTempIptFileName()
					: docToUpload.FullFileName;
			}
			else if (docToUpload.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
			{
				// We need to go thru the WIP to download the file, since derived document's
				// tip may not be the same as the one recorded in IFI node.
				downloadedPath = CommandUtil.CreateTempIptFileName();
				var command = new DownloadCommandSupport(new FileToDownloadInfo
				{
					IfiNodeId = data.IFINodeInternalName,
					LineageUrn = data.LineageUrn,
					VersionUrn = data.VersionUrn,
					IsDownloadTipVersion = false,
					FullFilePath = downloadedPath,
					IsUseCache = false
				}, true);
				command.Execute();
				DownloadedFileInfo result = command.DownloadedFileResult;
				// A null download result aborts the update.
				if (result == null)
				{
					return false;
				}
				file = result.FileItem;
				downloadedPath = result.FullFilePath;
				// An empty path from the download falls back to a new temporary part file name.
				if (string.IsNullOrEmpty(result.FullFilePath))
				{
					downloadedPath = CommandUtil.CreateTempIptFileName();
				}
                fileMissing = result.IsWipFileMissing;
			}
			else
			{
				(CloudServiceResult queryResult, VersionedFileItem queriedFile) = CommandUtil.QueryFileInfo(data.LineageUrn, data.VersionUrn, false);
				// A part uploads its own file, and only the query decides whether the Fusion file
				// is missing.
				fileMissing = queryResult == CloudServiceResult.IsWipObjectMissing;
				file = queriedFile;
				downloadedPath = docToUpload.FullFileName;
			}

			if (fileMissing)
			{
				// A new upload is named from the stored file name, or from the document's file
				// name when that is blank, with .ipt appended. For example, Bracket.iam with no
				// stored name gives Bracket.ipt.
				string filename = string.IsNullOrWhiteSpace(data.FileName)
					? System.IO.Path.GetFileNameWithoutExtension(docToUpload.FullFileName)
					: data.FileName;
				UpdateRequestData.FileInfo = new FileToUploadInfo
				{
					_lineage = null,
					_update = false,
					_fullFileName = downloadedPath,
					_filename = filename + ".ipt",
					_deleteInputFileAfterwards = false,
					_destination = new UploadDestinationInfo
					{
						_folderUrn = data.ParentFolderUrn,
						_hubId = data.HubId
					}
				};
				// A new upload also sets the add-in's active workspace to the node's target
				// workspace.
				MFGInteropAddInServer.Instance.ActiveFusionWorkspace = (FusionWorkspace)data.TargetWorkspace;
			}
			else
			{
				if (file != null)
				{
					UpdateRequestData.FileInfo = new FileToUploadInfo
					{
						_lineage = data.LineageUrn,
						_update = true,
						_fullFileName = downloadedPath,
						_filename = file.Text,
						_deleteInputFileAfterwards = false,
						_destination = new UploadDestinationInfo
						{
							_folderUrn = file.ParentUrn,
							_hubId = data.HubId
						}
					 };
				}
				else
				{
					// An existing Fusion file that could not be found ends the update.
					return false;
				}
			}

			this.FileInfo = UpdateRequestData.FileInfo;
			return true;
		}

		protected override bool OnExecute()
		{
			FwRequestResult result = MFGInteropAddInServer.Instance.RequestManager.Execute(
				"IFI_UpdateRequest", UpdateRequestData);
			// The derived document is cached whether or not the request succeeded.
			MFGInteropAddInServer.Instance.DerivedPartCaches.AddDerivedDocument(
				UpdateRequestData.EditingDocument, UpdateRequestData.IFINodeInternalName, UpdateRequestData.DerivedPartDoc);
			if (result.IsOK())
			{
				return true;
			}

			CommandUtil.ShowIFIErrorMessageBox(string.Format(Resources.AbortRequest, Resources.UpdateIFINodeTitle)
				+ Resources.ErrorDescrHeader + result.ErrorResult, MFGInteropAddInServer.Instance.InventorApplication.Caption, MessageBoxButton.OK);
			return false;
		}

		protected override bool OnPostExecute()
		{
			if (base.OnPostExecute())
			{
				// save the edited document
				UpdateRequestData.EditingDocument.Save2(true, Type.Missing);
				// After saving, the file's last-modified time is set to the time recorded in the
				// data model.
				DocumentUtils.SetLastModifiedOfFile(UpdateRequestData.EditingDocument, UpdateRequestData.PersistData.LastModifiedTime);
				return true;
			}

			return false;
		}

		protected override void UploadProcessCanceled()
		{
			// do nothing
		}

		protected override void UploadFailed(string str, Exception ex)
		{
			CommandUtil.ShowIFIErrorMessageBox(Resources.ErrorMsgCantUploadData
				+ SelectLocation.GetErrorStrFromException(ex), MFGInteropAddInServer.Instance.InventorApplication.Caption, MessageBoxButton.OK);
		}

		protected override bool ShowSidePanel()
		{
			// Only requests flagged as edits show the side panel.
			return this.UpdateRequestData.Edit;
		}
	}
}
