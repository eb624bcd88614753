/*
 * Runs one cloud file download inside a progress dialog. StartAction starts the asynchronous
 * download and enables cancelling. Progress reports are mapped to a message and a percentage. The
 * final status and exception go to the supplied action through the dialog, and the dialog closes
 * once the download task ends. Cancel stops the cloud operation and deletes the partial target
 * file.
 */
using Autodesk.InventorAddins.Common;
using Autodesk.WipDm.Connector.AsmWipDm;
using Autodesk.WipDm.Connector.CommonWipDm;
using System;

namespace MFGInterop
{
    class DownloadProcess : ProcessBase
    {
        private readonly FileToDownloadInfo _fileInfo;
        private readonly Action<string, Exception> _action;

        public DownloadedFileInfo Result { get; private set; }

        public DownloadProcess(FileToDownloadInfo fileInfo, Action<string, Exception> action)
        {
            _fileInfo = fileInfo;
            _action = action;
        }

        public override void StartAction()
        {
            StartDownload();
            Dlg.EnableCancel(true);
        }

        public override void Cancel()
        {
            CloudService.Instance().Cancel();
            CommandUtil.DeleteFile(_fileInfo.FullFilePath);
        }

        /// <summary>
        /// Because this is async void, StartAction resumes at the first await and enables
        /// cancelling while the download runs. Result is only set once the awaited download
        /// completes.
        /// </summary>
        private async void StartDownload()
        {
            Result = await CloudService.Instance().DownloadFile(_fileInfo, (Category cat, double val) =>
            {
                try
                {
                    int ncomplete = 0;
                    string msg = string.Empty;

                    switch (cat)
                    {
                        case Category.WipdmManipulation:
                            msg = Properties.Resources.PrgDownloadPrepare;
                            // Preparation shows 5% until it passes the halfway point, then 15%.
                            ncomplete = val > 0.5 ? 15 : 5;
                            break;
                        case Category.DownloadingToSpace:
                            if (val < 1)
                            {
                                msg = Properties.Resources.PrgDownloadData;
                                // Transfer progress is mapped into 25..100. For example, 0.4 gives
                                // 25 + 30 = 55. A value of 1 or more shows the finish message at
                                // 100.
                                ncomplete = 25 + (int)(val * 75);
                            }
                            else
                            {
                                msg = Properties.Resources.PrgFinishDownload;
                                ncomplete = 100;
                            }
                            break;
                        default:
                            break;
                    }

                    LogFile.Log($"progress:{val}");
                    OnProgressChange(msg, ncomplete);
                }
                catch
                {
                    // Ignore the exception caused by invoking callback in a cancelled process.
                }
            }, (CloudServiceResult str, Exception ex) =>
            {
                Dlg.Invoke(_action, Convert.ToString(str), ex);
            });

            // Runs after the awaited download, whatever its outcome, so the dialog always closes
            // at the end.
            Dlg.Invoke(new Action(() =>
            {
                Dlg.Close();
            }));
        }
    }
}
