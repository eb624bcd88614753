/*
 * Opens the node's Fusion design in a web browser. After the base command loads the data model, it
 * asks the cloud service for the derived Fusion file. It builds an open link from the hub and the
 * file's lineage and launches the browser with it. A waypoint is recorded only when the link could
 * be built.
 */
using System.Windows.Forms;
using Inventor;
using MFGInterop.Properties;
using MFGInterop.Utilities;

namespace MFGInterop
{
    public sealed class OpenInWebBrowserCmd : FusionTeamCommand
    {
        public OpenInWebBrowserCmd() : base()
        {
            // command definition
            CreateButton(Resources.OpenInWebBrowser, "Autodesk:MFGInterop:OpenInWebBrowserCmd", CommandTypesEnum.kNonShapeEditCmdType);
            ProgressiveToolTip tooltip = ButtonDefinition.ProgressiveToolTip;
            ButtonDefinition.IntroducedInVersion = "2023";
            tooltip.Title = Resources.OpenInWebBrowserTitle;
            tooltip.Description = Resources.OpenInWebBrowserDescription;
            tooltip.ExpandedDescription = Resources.OpenInWebBroswerExtendedDescr;
            tooltip.Image = PictureDispConverter.ToIPictureDisp(Resources.RibbonTooltip_DesignModeling);
            ButtonDefinition.Enabled = true;
        }

        public override void ExecuteCommand()
        {
            // initiate base command functionality and return if we didn't get a valid request data model back
            base.ExecuteCommand();

            if (PersistData == null)
            {
                return;
            }
            
            WIPFileMetaData fileMeta = new WIPFileMetaData() { 
                LineageUrn = PersistData.LineageUrn, 
                DerivedF3dGuid = PersistData.DerivedF3dGuid
            };
            // The query runs on a thread-pool task while this thread blocks on its result, so the
            // command waits for the cloud response before going on.
            VersionedFileItem fileItem = System.Threading.Tasks.Task.Run(() => CloudService.Instance().QueryF3DFile(fileMeta, null)).GetAwaiter().GetResult();
            // Falls back to the lineage stored in the node when the query returns no file item.
            string fileUrn = fileItem?.LineageUrn ?? PersistData.LineageUrn;

            // Nothing happens when no link can be constructed.
            if (IPC.Fusion.ConstructOpenLink(PersistData.HubId, fileUrn, out string requestUrl))
            {
                // collect the steps for the waypoint
                ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGIOpenInWebCmd, (FusionWorkspace)PersistData.TargetWorkspace);
                IPC.Fusion.OpenBrowser(requestUrl);
            }
        }

        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
        }
    }
}
