using System.Linq;

using Inventor;
using MFGInterop.Properties;
using System.Windows;
using MFGInterop.Utilities;
using System.Xml.XPath;

namespace MFGInterop
{
    /// <summary>
    /// Uploads the current state of the selected published entry as a new version.
    /// </summary>
    internal sealed class UpdateIFINodeCmd : FusionTeamCommand
    {
        public UpdateIFINodeCmd() : base()
        {
            // command definition
            CreateButton(Resources.UpdateIFINode, "Autodesk:MFGInterop:UpdateIFIBrowserNode", CommandTypesEnum.kNonShapeEditCmdType, 
                            Resources.UpdateIFINodeTitle, Resources.UpdateIFINodeDescription);
            ButtonDefinition.Enabled = true;
        }
        public override void ExecuteCommand()
        {
            // Read before base.ExecuteCommand, which may change the active edit document.
            Document doc = Application.ActiveEditDocument;
            
            // initiate base command functionality and return if we didn't get a valid request data model back
            base.ExecuteCommand();

            //data model can be null in the model context only.
            if (PersistData == null) { return; }

            // Check if the current document we are publishing from is out of sync with what exists in Fusion
            if (!CommandUtil.CheckAndUpdateDataModel(doc, PersistData))
            {
                return;
            }

            // A part is the uploaded file itself, so it must be saved first; declining stops the
            // update.
            if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                if (!CommandUtil.AskForSaveActiveDocument())
                {
                    return;
                }
            }

            // collect steps
            ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGIUpdateIFINodeCmd, (FusionWorkspace)PersistData.TargetWorkspace);
            //This is a query for update 
            CommandSupportMgr.Execute(new UpdateRequestData(doc, true, PersistData, false));
        }

        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
        }
   }
}
