using System.Linq;

using Inventor;
using MFGInterop.Properties;
using System.Windows;
using MFGInterop.Utilities;
using System.Xml.XPath;

namespace MFGInterop
{
    /// <summary>
    /// Same as the update command, but the upload request also opens the result in the desktop app.
    /// </summary>
    internal sealed class UpdateOpenInFusionCmd : FusionTeamCommand
    {
        public UpdateOpenInFusionCmd() : base()
        {
            // command definition
            CreateButton(Resources.UpdateOpenInFusion, "Autodesk:MFGInterop:UpdateOpenInFusionCmd", CommandTypesEnum.kNonShapeEditCmdType, 
                            Resources.UpdateOpenInFusionTitle, Resources.UpdateOpenInFusionDescription);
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

            // A part is uploaded directly, so it must be saved first; declining stops the command.
            if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                if (!CommandUtil.AskForSaveActiveDocument())
                {
                    return;
                }
            }

            // collect steps
            ADPUtil.CreateCmdWaypoint(ADPUtil.ADPWaypointName.WMFGIUpdateOpenInFusionCmd, (FusionWorkspace)PersistData.TargetWorkspace);
            //This is a query for update 
            CommandSupportMgr.Execute(new UpdateRequestData(doc, true, PersistData, false) { OpenInFusionAfterUpload = true});
        }

        public override void UpdateIcon(ApplicationFrameColorTypeEnum theme)
        {
        }
   }
}
