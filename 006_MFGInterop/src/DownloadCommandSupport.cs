/*
 * Downloads a cloud file that backs a node, either through the request manager (Execute) or
 * directly through the cloud service (DownloadedDocument). With caching on, the direct path reuses
 * an already-open derived document or an existing local file. Otherwise it picks a fresh temporary
 * path, downloads, and falls back once to the tip version when the requested version is missing.
 * Execute keeps its result on the instance and also writes the path to a static property shared by
 * all instances.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autodesk.InventorAddins.Common;
using MFGInterop.Properties;

namespace MFGInterop;

internal sealed class DownloadCommandSupport
{
    private readonly FileToDownloadInfo _fileToDownload;
    public DownloadedFileInfo DownloadedFileResult { get; set; }
    /// <summary>
    /// Static, so it reflects whichever instance last succeeded or called OnError.
    /// </summary>
    public static string DownloadedFilePath { get; set; }

    bool _bShowDownloadError = true;

    public DownloadCommandSupport(FileToDownloadInfo downloadFileInfo, bool bShowDownloadError = true)
    {
        _fileToDownload = downloadFileInfo;
        _bShowDownloadError = bShowDownloadError; 
    }

    public void Execute()
    {
        var request = new DownloadRequestData(MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument, 
            _fileToDownload);

        // On failure the results are cleared and the target file deleted only when errors are
        // shown. With bShowDownloadError false, earlier results stay as they were.
        var res = MFGInteropAddInServer.Instance.RequestManager.Execute("IFI_DownloadNoTxnRequest", request, false);
        if (res.IsOK())
        {
            DownloadedFileResult = request.DownloadedFileResult;
            DownloadedFilePath = DownloadedFileResult.FullFilePath;
        }
        else
        {
            if (_bShowDownloadError)
            {
                OnError();
                CommandUtil.ShowIFIErrorMessageBox(string.Format(Resources.AbortRequest, Resources.ErrorMsgCantDownloadData) +
                                                   Resources.ErrorDescrHeader + res.ErrorResult,
                    MFGInteropAddInServer.Instance.InventorApplication.Caption);
            }
        }
    }

    public void OnError()
    {
        DownloadedFileResult = null;
        DownloadedFilePath = null;
        // DeleteFile returns quietly if the planned target was never written.
        CommandUtil.DeleteFile(_fileToDownload.FullFilePath);
    }

    public static DownloadedFileInfo DownloadedDocument(FileToDownloadInfo fileInfo,
        ref string resultMessage)
    {
        // An empty target path returns null and leaves resultMessage untouched.
        if (string.IsNullOrEmpty(fileInfo.FullFilePath))
            return null;

        if (fileInfo.IsUseCache)
        {
            // If the derived document is already open, keep using it.
            var doc = MFGInteropAddInServer.Instance.DerivedPartCaches
                .GetDerivedDocument(MFGInteropAddInServer.Instance.InventorApplication.ActiveEditDocument, fileInfo.IfiNodeId);
            // Reading Open on an unusable COM object throws; the empty catch then keeps the path
            // given in fileInfo.
            if (doc != null)
            {
                try
                {
                    // This throws an exception if the COM object is in an unusable state.
                    if (doc.Open)
                    {
                        // keep using the open document
                        fileInfo.FullFilePath = doc.FullDocumentName;
                    }
                }
                catch
                {
                }
            }
        }

        if (File.Exists(fileInfo.FullFilePath))
        {
            // With caching, an existing file is used as is and only its cloud info is queried, so
            // a missing version is reported through IsWipFileMissing instead of by downloading
            // again.
            if (fileInfo.IsUseCache)
            {
                // We want to query info to find out whether we had a failed query before and try to redownload (version missing)
                var (result, file) = CommandUtil.QueryFileInfo(fileInfo.LineageUrn, fileInfo.VersionUrn,
                    fileInfo.IsDownloadTipVersion);
                return new DownloadedFileInfo
                {
                    IsCached = true, FullFilePath = fileInfo.FullFilePath,
                    IsWipFileMissing = result == CloudServiceResult.IsWipObjectMissing, FileItem = file
                };
            }

            // Download to a new temporary file with the same extension.
            var ext = Path.GetExtension(fileInfo.FullFilePath);
            // Without caching, the existing file is left alone and the download goes to a new
            // temporary name with the original extension, e.g. part.ipt gives tmpAB12.ipt.
            fileInfo.FullFilePath = Path.GetTempFileName();
            fileInfo.FullFilePath = Path.ChangeExtension(fileInfo.FullFilePath, ext); // add extension
        }

        return StartDownloadFile(fileInfo, ref resultMessage);
    }

    private static DownloadedFileInfo StartDownloadFile(FileToDownloadInfo fileInfo, ref string resultMessage)
    {
        var wipMissing = false;
        string errorMessage = null;

        // The callback records either a missing WIP object or an error message for the checks
        // after the blocking wait.
        Action<CloudServiceResult, Exception> afterDownload = (error, ex) =>
        {
            if (error == CloudServiceResult.IsWipObjectMissing)
            {
                wipMissing = true;
            }
            else
            {
                errorMessage = SelectLocation.GetErrorStrFromException(ex);
            }
        };

        var fileResult = Task.Run(() => CloudService.Instance().DownloadFile(fileInfo,
            new ProgCallback(IgnoreProgress), afterDownload)).GetAwaiter().GetResult();
        
        // if we fail the first time around, try tip (for now, always)
        if (wipMissing)
        {
            // The retry sets IsDownloadTipVersion on the caller's fileInfo, so the change stays
            // visible afterwards and the second pass cannot recurse again. A missing tip returns a
            // result with a null path.
            if (!fileInfo.IsDownloadTipVersion)
            {
                fileInfo.IsDownloadTipVersion = true;
                return StartDownloadFile(fileInfo, ref resultMessage);
            }

            // Inform the server that version is not present
            return new DownloadedFileInfo
                {
                FullFilePath = null,
                IsWipFileMissing = true,
                FileItem = null
                };
        }

        // resultMessage is always overwritten, and it becomes null when the callback never
        // recorded a message.
        resultMessage = errorMessage;
        return fileResult;
    }
    /// <summary>
    /// Progress reports from the download are discarded.
    /// </summary>
    internal static void IgnoreProgress(Category cat, double val)
    {
    }
}
