/*
 * Finds the hub id and lineage identifier that the desktop connector knows for the file of the
 * document in Doc, and leaves them in Result. StartAction downloads the cloud hub list and runs a
 * connector lookup at the same time, then waits for both. It then matches the hub name taken from
 * the file's relative path against each hub's display text. Every outcome, including failure and
 * cancel, becomes a ResultStatus, and the progress dialog is closed on each way out. Doc must be
 * set before StartAction runs.
 */
using Autodesk.DesktopConnector.API;
using Inventor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MFGInterop
{
    internal sealed class CheckDesktopContentProcess : ProcessBase
    {
        public enum ResultStatus
        {
            eOk,
            eCancelled,
            eDCNotReady,
            eHubsNotReady
        }

        public readonly struct DCResult
        {
            public readonly ResultStatus Status;
            public readonly string HubName;
            public readonly string LineageUrn;

            public DCResult(ResultStatus status)
            {
                Status = status;
                HubName = LineageUrn = string.Empty;
            }
            /// <summary>
            /// Status is eOk only when both values are non-empty; e.g. ("HubA", "") gives
            /// eDCNotReady.
            /// </summary>
            public DCResult(string hubName, string lineageUrn)
            {
                HubName = hubName;
                LineageUrn = lineageUrn;
                Status = (hubName != string.Empty && lineageUrn != string.Empty) ? ResultStatus.eOk : ResultStatus.eDCNotReady;
            }
        }

        /// <summary>
        /// Shared by Cancel, which only raises the flag, and StartAction, which reads it.
        /// </summary>
        private readonly CancellationTokenSource _cts = new ();

        public DCResult Result { get; private set; }

        public Document Doc { get; set; }

        public override void Cancel()
        {
            _cts.Cancel();
        }

        static async Task<List<HubItem>> DownloadHubs()
        {
            return await CloudService.Instance().GetHubs();
        }

        private DCResult GetDCData()
        {
            using DesktopConnectorService service = new((IntPtr)MFGInteropAddInServer.Instance.InventorApplication.MainFrameHWND);
            string[] workspacePaths = { Doc.FullFileName };
            WorkspacePathToItemResult workspacePathToItemResult = service.GetItemsByWorkspacePaths(workspacePaths).First();
            if (workspacePathToItemResult.Result == Autodesk.DesktopConnector.API.Result.eSuccess && workspacePathToItemResult.Item != null)
            {
                ItemId itemId = workspacePathToItemResult.Item.Id;
                var itemIds = new[] { itemId };
                if (service.GetPermanentIds(itemIds).First().Result != Autodesk.DesktopConnector.API.Result.eSuccess)
                {
                    return new DCResult(ResultStatus.eDCNotReady);
                }
                // The first path segment is taken as the hub's display name; e.g.
                // "HubA/Project/part.ipt" gives "HubA".
                string[] splitSlash = workspacePathToItemResult.Item.RelativePath.Split(new char[] { '/', '\\' });
                string hubName = splitSlash[0];
                string[] attributesName = new string[] { "SourceObjectId" };
                // The value of the item's SourceObjectId property is used as the lineage
                // identifier.
                string lineageUrn = service.GetProperties(itemIds, attributesName).Values.First().Value.ToString();
                return new DCResult(hubName, lineageUrn);
            }
            return new DCResult(ResultStatus.eDCNotReady);
        }

        public override void StartAction()
        {
            OnProgressChange(MFGInterop.Properties.Resources.CheckingDesktopConnector);
            Dlg.EnableCancel(true);
            Task<List<HubItem>> taskDownloadHubs = DownloadHubs();
            // The token only keeps the lookup from starting once cancelled. A lookup already
            // running, and the hub download, go on, so the flag is checked again after the wait.
            Task<DCResult> taskGetDCData = Task.Run(GetDCData, _cts.Token);
            try
            {
                Task.WaitAll(new Task[] {taskGetDCData, taskDownloadHubs});
                DCResult taskResult = taskGetDCData.Result;
                if (taskResult.Status != ResultStatus.eOk)
                {
                    Result = new DCResult(taskResult.Status);
                    Dlg.SafeClose();
                    return;
                }

                // Maps the hub display name to its id. If no hub matches, the hubs are not ready.
                Result = new DCResult(ResultStatus.eHubsNotReady);
                foreach (var item in taskDownloadHubs.Result)
                {
                    if (item.Text == taskResult.HubName)
                    {
                        // From here HubName holds the matched hub's Id rather than its display
                        // text.
                        Result = new DCResult(item.Id, taskResult.LineageUrn);
                        break;
                    }
                }

                // If the task was about to complete but cancel was hit
                if (_cts.IsCancellationRequested)
                {
                    Result = new DCResult(ResultStatus.eCancelled);
                }
            }
            catch (Exception ex)
            {
                // Task.WaitAll wraps failures in one exception. Those that IsCanceled counts as
                // cancellation give eCancelled, and any other error gives eDCNotReady.
                Result = ex.IsCanceled() ? new DCResult(ResultStatus.eCancelled) : new DCResult(ResultStatus.eDCNotReady);
            }
            Dlg.SafeClose();
        }
    }
}
