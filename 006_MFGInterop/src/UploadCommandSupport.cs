/*
 * Runs the upload command for the active document. Before the base class creates its cloud
 * objects, the document is saved; the upload request then goes through the request manager. Errors
 * appear in the side panel. When the upload is cancelled or fails, the browser node created for it
 * is removed again through a delete-node request.
 */
using System;
using System.Windows;
using JalbeMex.Common.ClientWindow;
using Inventor;

namespace MFGInterop
{
    internal sealed class UploadCommandSupport : UploadCommandSupportBase
    {
        /// <summary>
        /// Null if the request data is not an UploadRequestData; the members below dereference it
        /// without a check.
        /// </summary>
        public UploadRequestData UploadRequestData => RequestData as UploadRequestData;

        public UploadCommandSupport(UploadRequestDataBase uploadRequestData) : base(uploadRequestData)
        {
        }

        protected override bool ShowSidePanel()
        {
            // The success side panel is shown only when the result will not be opened right after
            // the upload.
            return !OpenInFusionAfterUpload();
        }

        protected override bool IsSendToWorkspace()
        {
            // Any target workspace other than eUndefined takes the pre/execute/post path in the
            // base class; eUndefined goes straight to the upload process.
            return (FusionWorkspace)UploadRequestData.TargetFusionWorkspace != FusionWorkspace.eUndefined;
        }

        protected override  bool OnExecute()
        {
            var requestResult = MFGInteropAddInServer.Instance.RequestManager.Execute("IFI_UploadRequest", UploadRequestData, false);

            // The derived document is recorded before the request result is checked, so it is
            // recorded even when the request fails.
            if (UploadRequestData._deriveInfo != null)
            {
                MFGInteropAddInServer.Instance.DerivedPartCaches.AddDerivedDocument(
                    UploadRequestData.EditingDocument, UploadRequestData.IFINodeInternalName, UploadRequestData._deriveInfo.DerivedDoc);
            }
            // A null result counts as a failure, and the message then falls back to
            // UnexpectedRequestError.
            if (requestResult?.IsOK() == true)
            {
                return true;
            }
            SidePanel.Instance.ShowSidePanel(new MessagePane(string.Format(MFGInterop.Properties.Resources.ErrorTitleForRequest, MFGInterop.Properties.Resources.SendToFusionRequest),
                        string.Format(MFGInterop.Properties.Resources.AbortRequest, MFGInterop.Properties.Resources.SendToFusionRequest) + MFGInterop.Properties.Resources.ErrorDescrHeader + (requestResult?.ErrorResult ?? MFGInterop.Properties.Resources.UnexpectedRequestError)));
            return false;
        }

        protected override bool OnPreExecute()
        {
            // The && short-circuits: the base step, which creates the cloud objects, runs only
            // after the save succeeds.
            return PreSaveFile() && base.OnPreExecute();
        }

        private static bool PreSaveFile()
        {
            return CommandUtil.SaveDocument(MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument);
        }

        protected override void UploadProcessCanceled()
        {
            // Both cleanup paths look up the node in the active document, not in EditingDocument.
            var folder = DocModelBrowser.FindIFINode(
                MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument, UploadRequestData.IFINodeInternalName);
            if (folder != null)
            {
                MFGInteropAddInServer.Instance.RequestManager.Execute("IFI_DeleteNodeRequest",
                                    new DeleteIFINodeData(MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument, new object[] { folder }), false);
            }
        }

        protected override void UploadFailed(string str, Exception ex)
        {
            // A given message wins; otherwise a generic message is shown with text taken from the
            // exception.
            SidePanel.Instance.ShowSidePanel(new MessagePane(MFGInterop.Properties.Resources.ErrorTitle,
                                            str ?? (MFGInterop.Properties.Resources.ErrorMsgCantUploadData + SelectLocation.GetErrorStrFromException(ex))));
            var folder = DocModelBrowser.FindIFINode(
                MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument, UploadRequestData.IFINodeInternalName);
            if (folder != null)
            {
                MFGInteropAddInServer.Instance.RequestManager.Execute("IFI_DeleteNodeRequest",
                                    new DeleteIFINodeData(MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument, new object[] { folder }), false);
            }
        }
    }
}
