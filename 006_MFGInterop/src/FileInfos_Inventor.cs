/*
 * Holds plain data passed between upload and download steps, and lets FileToUploadInfo travel to
 * and from JavaScript as a flat JSON object of string values. ToString and InitFromString must use
 * the same keys. Destination and metadata fields are flattened in only when their objects are
 * non-null, and on reading they are rebuilt only when _hubId or VersionUrn is present. Booleans
 * travel as "True" or "False" text, and StorageUrn is not sent.
 */
using Inventor;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace MFGInterop
{
    public sealed class WIPFileMetaData
    {
        public string LineageUrn;     // ucf
        public string VersionUrn;     // ucfv
        public string StorageUrn;     // FSN/0
        /// <summary>
        /// Each new instance gets a fresh GUID; InitFromString replaces it with the value it reads.
        /// </summary>
        public string DerivedF3dGuid = Guid.NewGuid().ToString();
    }

    public sealed class UploadDestinationInfo
    {
        public string _hubId;
        public string _projectId;
        public string _folderUrn;
    }

    public sealed class FileToUploadInfo
    {
        public string _fullFileName;
        public string _filename;
        public bool _update;
        public string _lineage;
        public bool _deleteInputFileAfterwards;
        public UploadDestinationInfo _destination;
        public WIPFileMetaData _invFileMetaData;

        /// <summary>
        /// Serialize a FileToUploadInfo object to string, for sending to JavaScript.
        /// </summary>
        public override string ToString()
        {
            Dictionary<string, string> fileInfo = new()
            {
                { "_fullFileName", _fullFileName },
                { "_filename", _filename },
                { "_update", Convert.ToString(_update) },
                { "_lineage", _lineage },
                { "_deleteInputFileAfterwards", Convert.ToString(_deleteInputFileAfterwards) }
            };
            if (_destination != null)
            {
                fileInfo.Add("_hubId", _destination._hubId);
                fileInfo.Add("_projectId", _destination._projectId);
                fileInfo.Add("_folderUrn", _destination._folderUrn);
            }
            if (_invFileMetaData != null)
            {
                fileInfo.Add("VersionUrn", _invFileMetaData.VersionUrn);
                fileInfo.Add("LineageUrn", _invFileMetaData.LineageUrn);
                fileInfo.Add("DerivedF3dGuid", _invFileMetaData.DerivedF3dGuid);
            }

            // Null fields are written as JSON null.
            return JsonSerializer.Serialize(fileInfo);
        }

        /// <summary>
        /// Deserialize a json formatted string into a FileToUploadInfo object.
        /// Overwrites the values of existing member fields.
        /// </summary>
        public void InitFromString(string values)
        {
            Dictionary<string, string> fileinfo = JsonSerializer.Deserialize<Dictionary<string, string>>(values);
            // A JSON literal null leaves every field as it was.
            if (fileinfo == null) return;
            // TryGetValue sets the field to null when the key is missing, so absent strings clear
            // earlier values, while absent booleans keep theirs.
            fileinfo.TryGetValue("_fullFileName", out _fullFileName);
            fileinfo.TryGetValue("_filename", out _filename);
            if (fileinfo.TryGetValue("_update", out string update))
            {
                // Convert.ToBoolean accepts "True" or "False" in any case and gives false for
                // null, but other text throws FormatException.
                _update = Convert.ToBoolean(update);
            }
            fileinfo.TryGetValue("_lineage", out _lineage);
            if (fileinfo.TryGetValue("_deleteInputFileAfterwards", out string deleteInputFileAfterwards))
            {
                _deleteInputFileAfterwards = Convert.ToBoolean(deleteInputFileAfterwards);
            }

            // Project and folder keys are ignored when _hubId is absent.
            if (fileinfo.TryGetValue("_hubId", out string hubId))
            {
                // An existing destination is reused, so its fields are overwritten rather than
                // replaced by a new object.
                if (_destination == null) _destination = new();
                _destination._hubId = hubId;
                fileinfo.TryGetValue("_projectId", out _destination._projectId);
                fileinfo.TryGetValue("_folderUrn", out _destination._folderUrn);
            }
            if (fileinfo.TryGetValue("VersionUrn", out string versionUrn))
            {
                if (_invFileMetaData == null) _invFileMetaData = new();
                _invFileMetaData.VersionUrn = versionUrn;
                fileinfo.TryGetValue("LineageUrn", out _invFileMetaData.LineageUrn);
                // If DerivedF3dGuid is missing here, the generated GUID is replaced by null.
                fileinfo.TryGetValue("DerivedF3dGuid", out _invFileMetaData.DerivedF3dGuid);
            }
        }
    }

    public sealed class UploadedFileInfo
    {
        public bool NewLineage;
        public WIPFileMetaData UploadedFileMetaData;
    }

    public sealed class FileToDownloadInfo
    {
        public string IfiNodeId;
        /// <summary>
        /// Defaults to true, unlike the other booleans here, which default to false.
        /// </summary>
        public bool IsDownloadTipVersion = true;
        public string LineageUrn;
        public string VersionUrn;
        public string FullFilePath;
        public bool IsUseCache;
    }

    public sealed class DownloadedFileInfo
    {
        public bool IsCached;
        public string FullFilePath;
        public bool IsWipFileMissing;
        public VersionedFileItem FileItem;
    }
}
