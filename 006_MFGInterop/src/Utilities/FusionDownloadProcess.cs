/*
 * Downloads the streamer executable into a newly created random temporary directory and reports
 * progress through events. StartDownloadProcess raises status changes, creates the directory, sets
 * StreamerFullPath, then starts an asynchronous WebClient download and returns before it finishes.
 * The final status (Cancelled, CantDownloadStreamer or Complete) arrives later from
 * DownloadFileCompleted, so callers should read StreamerFullPath only after Complete. Cancelling
 * the token after the download starts calls CancelAsync, which ends in a Cancelled status.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace MFGInterop.Utilities
{
    public sealed class FusionDownloadProcess
    {
        public void StartDownloadProcess(CancellationToken cancellationToken)
        {
            OnStatusChange(Status.CheckingInstallation);
            streamerDir = GetTemporaryDirectory();
            // GetTemporaryDirectory reports failure by returning an empty string rather than
            // throwing, so the empty check is the only failure test here.
            if (streamerDir == string.Empty)
            {
                OnStatusChange(Status.CantDownloadStreamer);
                return;
            }

            // The token is checked here only once; after the download starts, cancellation goes
            // through the CancelAsync registration instead.
            if (cancellationToken.IsCancellationRequested)
                return;

            OnStatusChange(Status.DownloadingStreamer);
            WebClient downloader = new();
            try
            {
                downloader.DownloadProgressChanged += DownloadProgressCallback;
                downloader.DownloadFileCompleted += DownloadFileCompleted;
                // Cancelling the token makes WebClient finish with e.Cancelled set, which
                // DownloadFileCompleted maps to Status.Cancelled.
                cancellationToken.Register(downloader.CancelAsync);
                StreamerFullPath = Path.Combine(streamerDir, FusionInstallUtility.StreamerFileName);
                Uri uri = new(ConfigUtils.FusionStreamerLink());
                // Returns at once; success or failure of the transfer itself is reported only
                // through DownloadFileCompleted, not this try block.
                downloader.DownloadFileAsync(uri, StreamerFullPath);
            }
            catch
            {
                // Only failures raised while setting up the download (for example an invalid link)
                // land here.
                OnStatusChange(Status.CantDownloadStreamer);
            }
        }

        public event Action<DownloadProgressChangedEventArgs> DownloadProgressChange;
        private void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressChange?.Invoke(e);
        }

        public enum Status
        {
            CheckingInstallation,
            DownloadingStreamer,
            CantDownloadStreamer,
            Cancelled,
            Complete
        }

        public event Action<Status> StatusChange;

        private void OnStatusChange(Status status)
        {
            StatusChange?.Invoke(status);
        }

        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A download that failed without being cancelled is reported as CantDownloadStreamer.
            OnStatusChange(e.Cancelled ? Status.Cancelled
                : e.Error != null ? Status.CantDownloadStreamer : Status.Complete);
        }

        private static string GetTemporaryDirectory()
        {
            try
            {
                // Using a random file name as the folder name gives a distinct directory on each
                // call.
                var tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(tempDirectory);
                return tempDirectory;
            }
            catch
            {
                return string.Empty;
            }
        }

        private string streamerDir = string.Empty;
        public string StreamerFullPath = string.Empty;
    }
}
