/*
 * Runs a file download as a request that opens no transaction. DownloadRequestData carries the
 * FileToDownloadInfo in and receives the DownloadedFileInfo that OnExecute gets from
 * DownloadCommandSupport.DownloadedDocument. A failure, whether thrown or reported through the
 * error string, is rethrown with ThrowRequestExecutionException. An aborted request deletes the
 * file at FullFilePath. Script replay rebuilds the info from a JSON dictionary but downloads to a
 * newly created temporary file.
 */
using Inventor;
using Autodesk.InventorAddins.Common;
using MFGInterop.Properties;
using System.Text.Json;
using System.Collections.Generic;
using System;

namespace MFGInterop
{
    public sealed class DownloadRequestData : RequestData
    {
        public readonly FileToDownloadInfo FileToDownload;

        public DownloadedFileInfo DownloadedFileResult { get; set; }

        public DownloadRequestData(Document editingDocument, FileToDownloadInfo fileToDownload)
            : base(editingDocument)
        {
            FileToDownload = fileToDownload;
        }
    }

    [FwRequestId("IFI_DownloadNoTxnRequest")]
    public class DownloadNoTxnRequest : FwRequest
    {
        // ReSharper disable once InconsistentNaming
        public const string DOWNLOAD_NO_TXN_REQUEST_ID = "IFI_DownloadNoTxnRequest";

        /// <summary>
        /// Returns null when CmdArgs holds any other data type.
        /// </summary>
        private DownloadRequestData DownloadData
        {
            get => CmdArgs as DownloadRequestData;
            set => CmdArgs = value;
        }

        public DownloadNoTxnRequest()
        {
            ChangeType = CommandTypesEnum.kFilePropertyEditCmdType;
            Transact = false;
        }

        public override string DisplayName => Resources.DownloadNoTxnRequestName;


        public override void OnExecute(_Document doc, NameValueMap context)
        {
            if (CmdArgs is not DownloadRequestData downloadData)
                return;

            string errMessage = null;
            try
            {
                // DownloadedDocument can both throw and set errMessage. Either case ends the
                // request with an error; a thrown exception is first turned into a message string.
                downloadData.DownloadedFileResult = DownloadCommandSupport.DownloadedDocument(downloadData.FileToDownload, ref errMessage);
            }
            catch (System.Exception e)
            {
                ThrowRequestExecutionException(SelectLocation.GetErrorStrFromException(e));
            }
            if (errMessage is not null)
            {
                ThrowRequestExecutionException(errMessage);
            }
        }

        public override void OnPostExecute()
        {

        }

        public override void OnAbortExecute()
        {
            // Removes the temporary target file so an aborted download leaves no file behind.
            CommandUtil.DeleteFile(DownloadData.FileToDownload.FullFilePath);
        }

        public override void OnReadFromScript(_Document doc, string inputs, NameValueMap context)
        {
            if (JsonSerializer.Deserialize<Dictionary<string, string>>(inputs) is { } dict)
            {
                FileToDownloadInfo fileToDownload = new FileToDownloadInfo();
                // A missing key sets the field to null, because TryGetValue assigns the default
                // value to its out argument.
                dict.TryGetValue("IfiNodeId", out fileToDownload.IfiNodeId);
                dict.TryGetValue("LineageUrn", out fileToDownload.LineageUrn);
                dict.TryGetValue("VersionUrn", out fileToDownload.VersionUrn);
                if (dict.TryGetValue("IsDownloadTipVersion", out var isDownloadTipVersion))
                {
                    // Reads the "True" or "False" text that Convert.ToString produces in
                    // OnWriteToScript.
                    fileToDownload.IsDownloadTipVersion = Convert.ToBoolean(isDownloadTipVersion);
                }

                if (dict.TryGetValue("IsUseCache", out var isUseCache))
                {
                    fileToDownload.IsUseCache = Convert.ToBoolean(isUseCache);
                }

                // The recorded "FullFilePath" is not read back. Each replay creates a new
                // temporary file path, and that path is also stored in
                // DownloadCommandSupport.DownloadedFilePath.
                fileToDownload.FullFilePath = CommandUtil.CreateTempIptFileName();
                DownloadCommandSupport.DownloadedFilePath = fileToDownload.FullFilePath;

                DownloadData = new DownloadRequestData(doc, fileToDownload);
            }
        }

        public override void OnWriteToScript(_Document doc, NameValueMap context, out string resultInputs)
        {
            var inputs = new Dictionary<string, string>();
            if (DownloadData.FileToDownload is not null)
            {
                inputs.Add("IfiNodeId", DownloadData.FileToDownload.IfiNodeId);
                inputs.Add("LineageUrn", DownloadData.FileToDownload.LineageUrn);
                inputs.Add("VersionUrn", DownloadData.FileToDownload.VersionUrn);
                inputs.Add("FullFilePath", DownloadData.FileToDownload.FullFilePath);
                inputs.Add("IsDownloadTipVersion", Convert.ToString(DownloadData.FileToDownload.IsDownloadTipVersion));
                inputs.Add("IsUseCache", Convert.ToString(DownloadData.FileToDownload.IsUseCache));
            }
            resultInputs = JsonSerializer.Serialize(inputs);
        }
    }
}
