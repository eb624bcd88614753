/*
 * Progress window for downloading and launching the installer. After the first render it starts
 * the download process on a background task. The process reports status and percentage through
 * events, and the window turns them into label text and Cancel button state. On completion it
 * starts the installer and shows the matching side panel before closing. A single cancellation
 * token is cancelled by the Cancel button and by closing the window.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using MFGInterop.Properties;
using MFGInterop.Utilities;

namespace MFGInterop
{
    /// <summary>
    /// This is the progress dialog uses a progressbar to show the copied percentage of files.
    /// And it can be cancelled by user.
    /// </summary>
    public sealed partial class FusionInstallWindow : IProgressCallbacks
    {
        private readonly FusionDownloadProcess _process;
        private readonly CancellationTokenSource _cts = new();
        private bool _shown;

        public bool Ready { get; private set; }
        public FusionInstallWindow()
        {
            _process = new FusionDownloadProcess();
            _process.StatusChange += StatusChanged;
            _process.DownloadProgressChange += DownloadProgressChanged;

            SidePanel.Instance.CreateSidePanel();
            Ready = false;

            InitializeComponent();

            // register the callbacks.
            FusionInstallProgressBar.CallBacks = this;
            Closing += OnWindowClosing;
        }

        /// <summary>
        /// Every close runs this handler, including the closes that DoStatusChange requests after
        /// completion or failure, so the token is cancelled in those cases too.
        /// </summary>
        private void OnWindowClosing(object? sender, CancelEventArgs e)
        {
            ShowInfo(Properties.Resources.Cancelling);
            EnableCancel(false);
            _cts.Cancel();
        }
        
        public void StatusChanged(FusionDownloadProcess.Status status)
        {
            DoStatusChange(status);
        }

        private void DownloadProgressChanged(int percentage)
        {
            ShowInfo(string.Format(Properties.Resources.DownloadingStreamer, percentage));
        }

        public void DownloadProgressChanged(DownloadProgressChangedEventArgs e)
        {
          DownloadProgressChanged(e.ProgressPercentage);
        }
        
        /// <summary>
        /// Status events come from the background download task. BeginInvoke queues work onto the
        /// UI thread in order, while calls already on the UI thread run at once.
        /// </summary>
        private static void DispatcherAccess(Dispatcher disp, Action action)
        {
            if (!disp.CheckAccess())
                disp.BeginInvoke(action);
            else
                action.Invoke();
        }

        private void DoStatusChange(FusionDownloadProcess.Status status)
        {
            switch (status)
            {
                case FusionDownloadProcess.Status.CheckingInstallation:
                {
                    ShowInfo(Properties.Resources.CheckingInstallation);
                    EnableCancel(true);
                }
                    break;
                    case FusionDownloadProcess.Status.DownloadingStreamer:
                {
                    DownloadProgressChanged(0);
                }
                    break;
                // The installer launch and the close are queued in that order, so the side panel
                // is chosen from InstallFusion's result before the window closes.
                case FusionDownloadProcess.Status.Complete:
                {
                    ShowInfo(Properties.Resources.Done);
                    Ready = true;
                    DispatcherAccess(Dispatcher,()=>
                    {
                        SidePanel.Instance.ShowSidePanel(FusionInstallUtility.InstallFusion(_process.StreamerFullPath, false)
                            ? SidePanel.Instance.FusionInstallStartedMsgPane
                            : SidePanel.Instance.FusionInstallErrorMsgPane);
                    });
                    DispatcherAccess(Dispatcher,Close);
                }
                    break;
                case FusionDownloadProcess.Status.Cancelled:
                    DispatcherAccess(Dispatcher,Close);
                    break;
                case FusionDownloadProcess.Status.CantDownloadStreamer:
                {
                    SidePanel.Instance.ShowSidePanel(new MessagePane(Properties.Resources.FusionInstallErrorTitle,
                        Properties.Resources.FusionInstallErrorMsg));
                    DispatcherAccess(Dispatcher, Close);
                }
                    break;
            }
        }

        public void ShowInfo(string sMessage)
        {
            // make it thread safe.
             DispatcherAccess(Dispatcher, () =>
             {
                FusionInstallProgressBar.lblInfo.Text = sMessage;
             });
        }

        public void EnableCancel(bool enable)
        {
            // make it thread safe.
            DispatcherAccess(Dispatcher,()=>
            {
                FusionInstallProgressBar.cmdCancel.IsEnabled = enable;
            });
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Content can render more than once, so the flag starts the download only the first
            // time. The continuation then runs it off the UI thread.
            if (_shown) return;
            _shown = true;
            //// download progress status.
            Task.Delay(1).ContinueWith((_) => _process.StartDownloadProcess(_cts.Token));
        }

        /// <summary>
        /// Callback for cancel.
        /// </summary>
        void IProgressCallbacks.OnEventCancel()
        {
            ShowInfo(Properties.Resources.Cancelling);
            EnableCancel(false);
            _cts.Cancel();
        }
    }
}
