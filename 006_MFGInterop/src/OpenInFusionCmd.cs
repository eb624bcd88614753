/*
 * Opens the Fusion design behind the selected node in Fusion. It first checks that Fusion is
 * installed and lets the base command load the node's data model. When the document is out of sync
 * it offers to update Fusion first. It then asks for the destination status, deriving and
 * uploading again when only the derived part is missing. When a file item was found, or only the
 * Fusion design file is missing, it records a waypoint and hands an open request to the request
 * manager; otherwise an error box is shown.
 */
using Inventor;
using MFGInterop.Properties;
using MFGInterop.Utilities;
using System.Windows;

namespace MFGInterop
{
    public sealed class OpenInFusionCmd : FusionTeamCommand
    {
        public OpenInFusionCmd() : base()
        {
            // command definition
            CreateButton(Resources.OpenInFusion, "Autodesk:MFGInterop:OpenInFusionCmd", Inventor.CommandTypesEnum.kNonShapeEditCmdType);
            ProgressiveToolTip tooltip = ButtonDefinition.ProgressiveToolTip;
            tooltip.Title = Resources.OpenInFusionTitle;
            tooltip.Description = Resources.OpenInFusionDescription;
            tooltip.ExpandedDescription = Resources.OpenInFusionExtendedDescr;
            tooltip.Image = PictureDispConverter.ToIPictureDisp(Resources.RibbonTooltip_DesignModeling);
            ButtonDefinition.IntroducedInVersion = "2022";
            ButtonDefinition.Enabled = true;
        }

        public override void ExecuteCommand()
        {
            if (!FusionInstallUtility.IsFusionInstalled())
            {
                // Without Fusion installed, only the install dialog is shown and nothing else
                // runs.
                new FusionInstallDialog().ShowDialog();
                return;
            }
            
            // initiate base command functionality and return if we didn't get a valid request data model back
            base.ExecuteCommand();

            if (PersistData == null)
            {
                return;
            }
            
            // Check if the current document we are publishing from is out of sync with what exists in Fusion
            Document doc = Application.ActiveEditDocument;
            if (DocumentUtils.IsDocumentOutOfSyncWithFusionTeam(doc, PersistData))
            {
                MessageBoxResult result = CommandUtil.ShowIFIMessageBox(
                    Resources.DocumentOutOfSyncWithFT_Dialog_Message,
                    Application.Caption,
                    MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.None);

                // Declining the update does not cancel the open; the command continues with the
                // status query below.
                if (result == MessageBoxResult.Yes)
                    CommandSupportMgr.Execute(new UpdateRequestData(doc, true, PersistData, false));
            }

            FusionTeam.Status status = FusionTeam.DestinationStatus(PersistData.LineageUrn, PersistData.DerivedF3dGuid, out VersionedFileItem fileItem);
            // On success, status and fileItem are queried again. On failure, status becomes
            // Failure while fileItem keeps the value from the first query.
            if (status == FusionTeam.Status.DerivedPartMissing)
                status = FusionTeam.DeriveAndUpload(doc, PersistData) ? FusionTeam.DestinationStatus(PersistData.LineageUrn, PersistData.DerivedF3dGuid, out fileItem) : FusionTeam.Status.Failure;

            // F3dMissing proceeds even without a file item; any other status proceeds only when a
            // file item came back.
            if (fileItem != null || status == FusionTeam.Status.F3dMissing)
            {
                // collect the steps for the waypoint
                ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGIOpenInFusionCmd, (FusionWorkspace)PersistData.TargetWorkspace);
                // do full publish and open
                Document current = Application.ActiveEditDocument;
                OpenInFusionData data = new OpenInFusionData(current, PersistData, fileItem);

                // The request is sent under a fixed name, with data built from the current edit
                // document, the data model and the file item, which may be null.
                MFGInteropAddInServer.Instance.RequestManager.Execute("IFI_OpenInFusionRequest", data);
            }
            else
                CommandUtil.ShowIFIErrorMessageBox(Resources.OpenInFusion_UnspecifiedError);
        }
    }
}
