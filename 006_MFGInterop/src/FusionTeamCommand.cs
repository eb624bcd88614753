using Inventor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MFGInterop
{
	public class FusionTeamCommand : Command
	{
		protected IFINodePersistData PersistData { get; set; }	// The model's Data Management data

		/// <summary>
		/// The original active document that runs the command.
		/// </summary>
		public _Document OriginalActiveDocument { get; set; }

		protected FusionTeamCommand() {}

		/// <summary>
		/// The base restart is replaced: a running command is stopped, otherwise any active host
		/// command is ended first. The edit document is captured before ExecuteCommand reads its
		/// selection.
		/// </summary>
		protected override void ButtonDefinition_OnExecute(NameValueMap context)
		{
			// Check whether it is called for the first time or not.
			if (CommandIsRunning)
			{
				StopCommand();
			}
			else
			{
				Application.CommandManager.StopActiveCommand();
			}

			OriginalActiveDocument = MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument;
			ExecuteCommand();
		}

		public override void ExecuteCommand()
		{
			// Cleared first so that any early return leaves no data from an earlier run.
			PersistData = null;

			// Selection set
			SelectSet selectSet = OriginalActiveDocument?.SelectSet;
			if (selectSet == null || selectSet.Count <= 0)
			{
				return;
			}

			// ASSUME there is only one item selected
			object entity = selectSet[1];
			if (entity == null)
			{
				return;
			}

			IFINodePersistData persistData = CommandUtil.ReadDataModel(OriginalActiveDocument, entity);
			if (persistData == null)
			{
				return;
			}

			// Validate Hub Access
			if (!CanAccessFTHub(persistData.HubId, persistData.VersionUrn))
			{
				return;
			}

			// Valid Fusion Team file selected
			PersistData = persistData;
		}

		/// <summary>
		/// Checks in this order, stopping at the first failure: a hub id is present, a login exists
		/// or succeeds, the hub is listed for the user, and the file is not inside a hidden folder.
		/// The network checks block the calling thread.
		/// </summary>
		protected static bool CanAccessFTHub(string hubId, string fileVersionUrn)
		{
			if (string.IsNullOrEmpty(hubId))
			{
				return false;
			}

			// We will need to access the network so ensure that the cloud service is logged in and ready to go
			if (!CloudService.Instance().IsLoggedIn() && !MFGInteropAddInServer.Instance.LoginData.Login())
			{
				return false;
			}

			// Making sure that the hub doesn't just exist, but that it is accessible.
			bool hubAccess = Task.Run(async () => await ValidateFTHubAccess(hubId)).GetAwaiter().GetResult();
			if (!hubAccess)
			{
				return false;
			}

			// We'll also need to fail if this file is listed in a hidden folder.
			bool versionedFileAccess = Task.Run(async () => await ValidateFTVersionedFileAccess(fileVersionUrn)).GetAwaiter().GetResult();
			if (!versionedFileAccess)
			{
				return false;
			}

			return true;
		}

		private static async Task<bool> ValidateFTHubAccess(string hubId)
		{
			List<HubItem> hubs = await CloudService.Instance().GetHubs();
			// GetHubs returns null when logged out, so this needs the login check done earlier.
			if (hubs.Find(h => h.Id == hubId) == null)
			{
				CommandUtil.ShowIFIErrorMessageBox(Properties.Resources.FusionTeamHubNotAccessible);
				return false;
			}

			return true;
		}

		public override void UpdateIcon(ApplicationFrameColorTypeEnum theme) {}

		private static async Task<bool> ValidateFTVersionedFileAccess(string fileVersionUrn)
		{
			try
			{
				string parentFolderUrn = await CloudService.Instance().GetVersionedFileParentFolderUrn(fileVersionUrn).ConfigureAwait(false);
				List<FolderItem> parentFolderDetail = await CloudService.Instance().GetFolderParents(parentFolderUrn, CancellationToken.None);
				// Any hidden folder in the parent chain blocks access to the file.
				if (parentFolderDetail.Any(f => f.Hidden))
				{
					CommandUtil.ShowIFIErrorMessageBox(Properties.Resources.FusionTeamFileNotAccessible);
					return false;
				}
			}
			catch (Autodesk.WipDm.Client.WipDmException wde)
			{
				if (string.Equals(wde.WipDmError.ErrorCode, "SEC_READ_ACCESS_DENIED", StringComparison.OrdinalIgnoreCase))
				{
					CommandUtil.ShowIFIErrorMessageBox(Properties.Resources.FusionTeamFileNotAccessible);
					return false;
				}
			}

			return true;
		}
	}
}
