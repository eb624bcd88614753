using System;
using System.Threading.Tasks;

namespace MFGInterop
{
    /// <summary>
    /// Uploads a file to the cloud while the progress form shows how far it is. The add-in is
    /// marked as uploading meanwhile, so the document cannot be switched. A failure is handed to
    /// the error action on the form's thread; Result stays null then.
    /// </summary>
    internal abstract class UploadProcessBase : ProcessBase
    {
        private readonly Action<string, Exception> _action;

        public FileToUploadInfo FileToUploadInfo { get; }

        public UploadedFileInfo Result { get; private set; }

        protected UploadProcessBase(FileToUploadInfo fileInfo, Action<string, Exception> action)
        {
            FileToUploadInfo = fileInfo;
            _action = action;
        }

        protected abstract Task<UploadedFileInfo> Upload(ProgCallback progressCallback, Action<string, Exception> errorReport);

        public override void StartAction()
        {
            StartUpload();
            Dlg.EnableCancel(true);
        }

        public override void Cancel()
        {
            CloudService.Instance().Cancel();
        }

        private async void StartUpload()
        {
            MFGInteropAddInServer.Instance.OnUploadStared();
            try
            {
                Result = await Upload((Category cat, double val) =>
                {
                    try
                    {
                        int ncomplete = 0;
                        string msg = string.Empty;

                        // Preparing takes the first 10%, the transfer 10% to 90%, the data
                        // manipulation the rest.
                        switch (cat)
                        {
                            case Category.PreparingSpace:
                                msg = Properties.Resources.PrgPrepareSpace;
                                ncomplete = 5;
                                break;
                            case Category.SavingBrowserNode:
                                msg = Properties.Resources.PrgSavingDoc;
                                ncomplete = 10;
                                break;
                            case Category.UploadingToSpace:
                                msg = Properties.Resources.PrgUploadData;
                                ncomplete = 10 + (int)(val * 80);
                                break;
                            case Category.WipdmManipulation:
                                msg = Properties.Resources.PrgFinishUpload;
                                ncomplete = val < 1 ? 90 : 100;
                                break;
                        }

                        LogFile.Log($"progress:{val}");
                        OnProgressChange(msg, ncomplete);
                    }
                    catch
                    {
                        // Ignore the exception caused by invoking callback in a cancelled process.
                    }
                }, (string str, Exception ex) =>
                {
                    Dlg.Invoke(_action, str, ex);
                });
            }
            finally
            {
                MFGInteropAddInServer.Instance.OnUploadEnded();
            }

            Dlg.SafeClose();
        }
    }

    /// <summary>
    /// Upload to a workspace: the cloud objects were made before, the file is stored under them.
    /// </summary>
    internal sealed class UploadToFusionWPProcess : UploadProcessBase
    {
        public UploadToFusionWPProcess(FileToUploadInfo fileInfo, Action<string, Exception> action) : base(fileInfo, action)
        {
        }

        protected override Task<UploadedFileInfo> Upload(ProgCallback progressCallback, Action<string, Exception> errorReport) =>
            CloudService.Instance().UploadFileWithMeta(FileToUploadInfo, progressCallback, errorReport);
    }

    /// <summary>
    /// Plain upload: the file becomes a new item in the destination folder.
    /// </summary>
    internal sealed class UploadProcess : UploadProcessBase
    {
        public UploadProcess(FileToUploadInfo fileInfo, Action<string, Exception> action) : base(fileInfo, action)
        {
        }

        protected override Task<UploadedFileInfo> Upload(ProgCallback progressCallback, Action<string, Exception> errorReport) =>
            CloudService.Instance().UploadFile(FileToUploadInfo, progressCallback, errorReport);
    }
}
