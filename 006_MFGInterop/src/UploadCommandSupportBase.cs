/*
 * Drives an upload in a fixed order. In send-to-workspace mode, Execute runs OnPreExecute, which
 * creates the cloud objects synchronously, then OnExecute, then OnPostExecute, which starts the
 * upload. A false from any step stops the chain and calls Cancel, which deletes a flagged
 * temporary file and clears the cloud metadata. In the other mode the upload starts straight away.
 * The upload shows a modal progress form. After it closes, a successful result fills the shared
 * workflow properties and may open the result or show a success panel. Failures go to the
 * UploadFailed and UploadProcessCanceled hooks that subclasses provide.
 */
using System;
using System.Threading.Tasks;

namespace MFGInterop
{
    internal abstract class UploadCommandSupportBase
    {
        public FileToUploadInfo FileInfo { get; set; }
        public RequestData RequestData { get; internal set; }

        protected UploadCommandSupportBase(UploadRequestDataBase requestData)
        {
            // A null request throws at once, so later members can rely on RequestData and FileInfo
            // being set.
            RequestData = requestData ?? throw new ArgumentNullException();
            FileInfo = requestData.FileInfo;
        }

        /// <summary>
        /// The upload itself starts only in OnPostExecute, so a failure in OnPreExecute or
        /// OnExecute means nothing has been uploaded when Cancel runs.
        /// </summary>
        public void Execute()
        {
            if (IsSendToWorkspace())
            {
                if (!OnPreExecute())
                {
                    Cancel();
                    return;
                }
                if (!OnExecute())
                {
                    Cancel();
                    return;
                }
                if (!OnPostExecute())
                {
                    Cancel();
                    return;
                }
            }
            else
            {
                StartUploadProcess();
            }
        }

        public void Cancel()
        {
            // delete the temporary input file if requested
            if (FileInfo._deleteInputFileAfterwards)
            {
                // The input file is removed only when it was marked as temporary.
                CommandUtil.DeleteFile(FileInfo._fullFileName);
            }

            //delete Wip Object if was created
            CloudService.ClearWIPFileMetaData(FileInfo._invFileMetaData);
        }

        protected virtual bool ShowSidePanel()
        {
            return false;
        }

        protected virtual bool IsSendToWorkspace()
        {
            return true;
        }

        protected virtual bool OpenInFusionAfterUpload()
        {
            // False for request data of any other type.
            return (RequestData is UploadRequestDataBase requestDataBase) && requestDataBase.OpenInFusionAfterUpload;
        }

        protected abstract bool OnExecute();

        protected virtual bool OnPreExecute()
        {
            return PrepareUploadProcess();
        }

        protected virtual bool OnPostExecute()
        {
            StartUploadProcess();
            return true;
        }

        private bool PrepareUploadProcess()
        {
            try
            {
                // The work runs on a thread-pool thread while the caller blocks until it finishes.
                // An exception it throws is rethrown here by GetResult and reported through
                // UploadFailed.
                FileInfo._invFileMetaData = Task.Run(() => CloudService.Instance().CreateWIPObjects(FileInfo)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                UploadFailed(null, ex);
                return false;
            }
            // A null result returns false without calling UploadFailed, so Execute just cancels
            // without a message.
            return FileInfo._invFileMetaData != null;
        }

        private void StartUploadProcess()
        {
            // shared upload completion code
            Action<string, Exception> onSendFailedError = (str, ex) =>
            {
                // The upload counts as cancelled only when there is no message and the exception
                // reports cancellation; every other case goes to UploadFailed.
                if (str == null && ex.IsCanceled())
                {
                    UploadProcessCanceled();
                    return;
                }
                UploadFailed(str, ex);
            };
            Action<UploadProcessBase> onLocationSelected = (process) =>
            {
                // Runs after the modal progress form closes. A null fileInfo skips every step
                // below except restoring the last command.
                void handleSuccessfulUpload(UploadedFileInfo fileInfo)
                {
                    if (MFGInteropAddInServer.Instance.LastActiveCommand != null)
                    {
                        // The previous command's state is restored and cleared whether or not the
                        // upload produced a result.
                        MFGInteropAddInServer.Instance.LastActiveCommand.RestoreMSDV();
                        MFGInteropAddInServer.Instance.LastActiveCommand = null;
                    }

                    if (fileInfo != null)
                    {
                        WorkflowState.Properties.hub = process.FileToUploadInfo._destination._hubId;
                        WorkflowState.Properties.inventorLineage = fileInfo.UploadedFileMetaData.LineageUrn;
                        WorkflowState.Properties.f3ddisplayname = System.IO.Path.GetFileNameWithoutExtension(process.FileToUploadInfo._filename);
                        WorkflowState.Properties.f3dfolder = process.FileToUploadInfo._destination._folderUrn;
                        // For update requests the guid comes from the persisted data, not from the
                        // new upload.
                        WorkflowState.Properties.f3dguid =
                            RequestData is UpdateRequestData updateRequest
                            ? updateRequest.PersistData.DerivedF3dGuid
                            : fileInfo.UploadedFileMetaData.DerivedF3dGuid;
                        // A new lineage records a new-file waypoint; otherwise a new-version
                        // waypoint is recorded.
                        ADPUtil.CreateUploadWaypoint(fileInfo.NewLineage
                            ? ADPUtil.ADPUploadType.VNewFile
                            : ADPUtil.ADPUploadType.VNewVersion);

                        if (OpenInFusionAfterUpload())
                        {
                            if (!Utilities.FusionInstallUtility.IsFusionInstalled())
                            {
                                new FusionInstallDialog().ShowDialog();
                                // When the install check fails, the dialog is shown and the method
                                // returns, so the side panel step below is skipped as well.
                                return;
                            }

                            // Updates reuse the workspace stored with the node; new uploads use
                            // the currently active workspace.
                            FusionWorkspace targetFusionWorkspace = RequestData is UpdateRequestData updateRequestData
                                ? (FusionWorkspace)updateRequestData.PersistData.TargetWorkspace
                                : MFGInteropAddInServer.Instance.ActiveFusionWorkspace;

                            WorkflowState.Properties.SetFusionWorkspace(targetFusionWorkspace);
                            WorkflowState.OpenResult(WorkflowState.Properties);
                            if (MFGInteropAddInServer.Instance.ActiveCommand != null)
                            {
                                MFGInteropAddInServer.Instance.ActiveCommand.StopCommand();
                            }
                        }

                        // The base returns false; UploadCommandSupport shows the panel only when
                        // the result is not opened after the upload.
                        if (ShowSidePanel())
                        {
                            (MFGInteropAddInServer.Instance.ActiveCommand as EditFusionNodeCmd)?.StopInteraction();
                            SidePanel.Instance.ShowSidePanel(WorkflowState.SuccessPanel());
                        }
                    }
                }

                using (ProgressForm form = new ProgressForm(process, MFGInterop.Properties.Resources.UploadInProgress))
                {
                    // ShowDialog blocks until the progress form closes, so process.Result is read
                    // only after the upload has ended.
                    form.ShowDialog(new ParentWindowWrapper());
                    handleSuccessfulUpload(process.Result);
                }
            };

            // type-specific upload
            if (IsSendToWorkspace())
            {
                using UploadToFusionWPProcess uploadToFusionProcess = new UploadToFusionWPProcess(FileInfo, onSendFailedError);
                // The using declaration disposes the process when this block ends, which is after
                // the dialog and the result handling are done.
                onLocationSelected(uploadToFusionProcess);
            }
            else
            {
                using UploadProcess uploadProcess = new UploadProcess(FileInfo, onSendFailedError);
                onLocationSelected(uploadProcess);
            }
        }

        /// <summary>
        /// Called when the upload reports cancellation with no message.
        /// </summary>
        protected abstract void UploadProcessCanceled();

        /// <summary>
        /// Called with a message, or with null and the exception that caused the failure.
        /// </summary>
        protected abstract void UploadFailed(string str, Exception ex);
    }
}
