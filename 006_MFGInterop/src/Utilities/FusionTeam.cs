/*
 * Wraps cloud service calls used to check whether an Inventor document's derived Fusion file
 * exists, to regenerate and upload it, and to test folder write permission. The synchronous
 * wrappers block on async work through Task.Run(...).GetAwaiter().GetResult(), which runs the call
 * on the thread pool so the waiting caller's context is not needed for it to complete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autodesk.Forge.Dm.Client.Entities.Generic;
using Inventor;
using static MFGInterop.IPC;
using Document = Inventor.Document;
using File = System.IO.File;


namespace MFGInterop.Utilities
{
    public static class FusionTeam
    {
        public enum Status
        {
            Ok,
            Unspecified,
            DerivedPartMissing,
            F3dMissing,
            Failure
        };
        /// <summary>
        /// Status stays Ok unless the error callback runs: it first sets Unspecified, then
        /// F3dMissing when the WIP object is missing without an exception, or DerivedPartMissing
        /// when one came with it; fileItem is whatever QueryF3DFile returns.
        /// </summary>
        public static Status DestinationStatus(string lineageUrn, string f3dGuid, out VersionedFileItem fileItem)
        {
            var status = Status.Ok;
            var invFileMetaData = new WIPFileMetaData { LineageUrn = lineageUrn, DerivedF3dGuid = f3dGuid};
            fileItem = Task.Run(() => CloudService.Instance().QueryF3DFile(invFileMetaData, (csr, ex) =>
            {
                status = Status.Unspecified;
                if (csr == CloudServiceResult.IsWipObjectMissing)
                    status = ex == null ? Status.F3dMissing : Status.DerivedPartMissing;
            })).GetAwaiter().GetResult();
            return status;
        }

        public static bool DeriveAndUpload(Inventor.Document document, IFINodePersistData persistData)
        {
            // False when the data model check or update fails; true only means the update request
            // was passed to CommandSupportMgr.Execute.
            if (!CommandUtil.CheckAndUpdateDataModel(document, persistData))
                return false;
            CommandSupportMgr.Execute(new UpdateRequestData(document, false, persistData));
            return true;
        }

        public static bool CanWriteToFolder(string projectId, string folderUrn)
        {
            return Task.Run(() => HasWritePermissionToFolder(projectId, folderUrn)).GetAwaiter().GetResult();
        }
        
        public static async Task<bool> HasWritePermissionToFolder(string projectId, string folderUrn)
        {
            // Empty identifiers return false without any cloud call.
            if (string.IsNullOrEmpty(projectId) || string.IsNullOrEmpty(folderUrn))
            {
                return false;
            }
            var actions = new List<PermissionAction>
            {
                PermissionAction.Write
            };
            
            var perms = await CloudService.Instance().GetFolderPermission(projectId, folderUrn, actions);
            if (perms == null)
            {
                return false;
            }
            
            // Write must be present in the map and set to true; an absent key counts as no
            // permission.
            return perms.ActionMap.ContainsKey(PermissionAction.Write) && perms.ActionMap[PermissionAction.Write];
        }
    }
}
