/*
 * Defines the always-enabled browser command that deletes IFI nodes. Its button carries a
 * progressive tooltip, and running it hands the current selection to the request manager as a
 * delete-node request.
 */
using Inventor;
using stdole;
using MFGInterop.Properties;

namespace MFGInterop
{
    /// <summary>
    /// Command to go with the right-click action in the tree
    /// </summary>
    sealed class DeleteIFINodeCmd : Command
    {
        public DeleteIFINodeCmd()
        {
            CreateButton(Resources.DeleteIFINode, "Autodesk:MFGInterop:DeleteIFIBrowserNode",
                CommandTypesEnum.kReferencesChangeCmdType);

            // setup tooltips
            var tooltip = ButtonDefinition.ProgressiveToolTip;

            ButtonDefinition.IntroducedInVersion = "2023";

            tooltip.Title = Resources.OpenInFusionCAMTitle;
            tooltip.Description = Resources.OpenInFusionCAMDescription;
            tooltip.ExpandedDescription = Resources.OpenInFusionCAMExtendedDescr;

            tooltip.Image = PictureDispConverter.ToIPictureDisp(Resources.RibbonTooltip_DesignModeling);

            // Command is always available.
            ButtonDefinition.Enabled = true;
        }

        protected override void ButtonDefinition_OnExecute(NameValueMap context)
        {
            ExecuteCommand();
        }

        public override void ExecuteCommand()
        {
            var activeDoc = Application.ActiveDocument;

            // Without an active document holding at least one selected object, nothing happens: no
            // waypoint is recorded and no request is sent.
            if (activeDoc?.SelectSet == null || activeDoc.SelectSet.Count <= 0) return;

            ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGIDeleteIFINodeCmd, FusionWorkspace.eUndefined);

            var activeEditDoc = Application.ActiveEditDocument;
            // The request pairs the active edit document with the selection set of the top-level
            // active document; the two documents can differ while an in-place edit is open.
            MFGInteropAddInServer.Instance.RequestManager.Execute("IFI_DeleteNodeRequest",
                new DeleteIFINodeData(activeEditDoc, activeDoc.SelectSet), false);
        }


        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
        }
    }
}
