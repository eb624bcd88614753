/*
 * Helpers around Inventor documents. FindAttributeSet finds or creates the attribute set tagged
 * with a node id. CreateRefKeys and GetObjectsFromRefKeys turn objects into a JSON list of
 * reference keys and back again. The model state, design view and positional representation
 * getters resolve stored keys and return null when the resolved object no longer works. The
 * file-time helpers and IsDocumentOutOfSyncWithFusionTeam compare a local document with the
 * version recorded in its persisted node data by downloading that version and comparing last write
 * times.
 */
using Autodesk.Forge.DesignAutomation.Inventor.Utils;
using Autodesk.InventorAddins.Common;
using Inventor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace MFGInterop
{
    public static class DocumentUtils
    {
        /// <summary>
        /// Scans the attribute sets of the document's component definition for one whose
        /// "ifi_node_id" attribute equals nodeId. The comparison is case-sensitive. An empty nodeId
        /// skips the scan. Returns null when the document has no component definition, or when
        /// nothing matches and creation is not requested.
        /// </summary>
        public static AttributeSet? FindAttributeSet(Document doc, string nodeId, bool bCreateIfNotFound = false)
        {
            AttributeSets? attrSets = FwDocumentUtils.getComponentDefinition(doc)?.AttributeSets;

            if (attrSets == null)
                return null;

            if (!string.IsNullOrEmpty(nodeId))
            {
                foreach (Inventor.AttributeSet attrSet in attrSets)
                {
                    if (attrSet?.get_NameIsUsed("ifi_node_id") == true)
                    {
                        Inventor.Attribute? ifiNodeAttr = attrSet.get_Item("ifi_node_id");

                        if (ifiNodeAttr != null && nodeId.Equals(ifiNodeAttr.Value as string))
                        {
                            return attrSet;
                        }
                    }
                }
            }

            // A new set gets a name made unique by a fresh GUID and stores nodeId under
            // "ifi_node_id", so a later call with the same id finds it.
            if (bCreateIfNotFound == true)
            {
                string attrSetName = $"IFI_{Guid.NewGuid()}";
                Inventor.AttributeSet? attrSetCreated = attrSets.Add(attrSetName, false);
                attrSetCreated?.Add("ifi_node_id", ValueTypeEnum.kStringType, nodeId);

                return attrSetCreated;
            }

            return null;
        }

        /// <summary>
        /// Produces a JSON array of the reference keys of the non-null objects, in enumeration
        /// order. For example, two objects give an array of two key strings. If there are no
        /// non-null objects, the result is an empty string, which GetObjectsFromRefKeys treats as
        /// nothing to resolve.
        /// </summary>
        internal static string CreateRefKeys(Document doc, System.Collections.IEnumerable objCollection)
        {
            if (doc == null || objCollection == null)
                return string.Empty;

            string keysInString = string.Empty;

            List<string> keyList = new ();

            RefKeyMgr refMgr = new(doc);

            foreach (object obj in objCollection)
            {
                if (obj != null)
                    keyList.Add(refMgr.GetObjectRefKey(obj));
            }

            if (keyList.Count > 0)
                keysInString = JsonSerializer.Serialize(keyList);

            return keysInString;
        }

        /// <summary>
        /// Inverse of CreateRefKeys. Empty keys and keys that resolve to null are skipped. Null is
        /// returned instead of an empty collection when nothing resolves.
        /// </summary>
        internal static ObjectsEnumerator? GetObjectsFromRefKeys(Document doc, string keyString)
        {
            if (doc == null ||string.IsNullOrEmpty(keyString))
                return null;

            List<string>? keyList = JsonSerializer.Deserialize<List<string>>(keyString);

            ObjectCollection objColl = FwTransientDataUtils.CreateObjectCollection();

            RefKeyMgr refMgr = new RefKeyMgr(doc);

            foreach (string refKey in keyList)
            {
                if (string.IsNullOrEmpty(refKey))
                    continue;

                object obj = refMgr.GetObjectFromRefKey(refKey);

                if (obj != null)
                    objColl.Add(obj);
            }

            if (objColl.Count > 0)
                return objColl as ObjectsEnumerator;

            return null;
        }

        /// <summary>
        /// Expects an assembly or a part. Any other document type is cast to PartDocument and
        /// throws. The result is true unless the document is an iAssembly or iPart factory or
        /// member.
        /// </summary>
        internal static bool IsModelStateDocument(Document doc)
        {
            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                AssemblyComponentDefinition compDef = ((AssemblyDocument)doc).ComponentDefinition;
                return !compDef.IsiAssemblyFactory && !compDef.IsiAssemblyMember;
            }
            else
            {
                PartComponentDefinition compDef = ((PartDocument)doc).ComponentDefinition;
                return !compDef.IsiPartFactory && !compDef.IsiPartMember;
            }
        }

        /// <summary>
        /// Reading Name is a probe: if the resolved object is no longer usable the read throws, and
        /// null is returned. GetDesignView and GetPositionalRepresentation use the same check.
        /// </summary>
        internal static ModelState? GetModelState(string modelStateKey, RefKeyMgr refMgr)
        {
            if (string.IsNullOrEmpty(modelStateKey) == false)
            {
                ModelState? modelState = (ModelState)refMgr.GetObjectFromRefKey(modelStateKey);

                try
                {
                    _ = modelState?.Name;
                    return modelState;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// The stored key is tried first. If it resolves to nothing, the design views of the
        /// assembly or part are searched for an exact, case-sensitive name match.
        /// </summary>
        internal static DesignViewRepresentation? GetDesignView(string designViewKey, string designViewName, Document doc, RefKeyMgr refMgr)
        {
            DesignViewRepresentation? designView = null;
            if (string.IsNullOrEmpty(designViewKey) == false)
                designView = (DesignViewRepresentation)refMgr.GetObjectFromRefKey(designViewKey);

            if (designView == null && string.IsNullOrEmpty(designViewName) == false)
            {
                DesignViewRepresentations designViews = (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject) ?
                    ((AssemblyDocument)doc).ComponentDefinition.RepresentationsManager.DesignViewRepresentations : ((PartDocument)doc).ComponentDefinition.RepresentationsManager.DesignViewRepresentations;

                // Inventor collections are indexed from 1, so the loop runs from 1 through Count
                // inclusive.
                for (int i = 1; i <= designViews.Count; i++)
                {
                    if (designViewName.Equals(designViews[i].Name))
                    {
                        designView = designViews[i];
                        break;
                    }
                }
            }

            try
            {
                _ = designView?.Name;
                return designView;
            }
            catch
            {
                return null;
            }
        }

        internal static PositionalRepresentation? GetPositionalRepresentation(string positionalRepKey, RefKeyMgr refMgr)
        {
            if (string.IsNullOrEmpty(positionalRepKey) == false)
            {
                PositionalRepresentation? positionalRep = (PositionalRepresentation)refMgr.GetObjectFromRefKey(positionalRepKey);

                try
                {
                    _ = positionalRep?.Name;
                    return positionalRep;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// True only when there is an active environment, that environment is not the excluded one,
        /// and the active command has the one accepted internal name.
        /// </summary>
        internal static bool AllowShowIFIMenu()
        {
            Inventor.Environment? environment = MFGInteropAddInServer.Instance.InventorApplication.ActiveEnvironment;

            if (environment == null || environment.InternalName == "PMxPartFlatPatternEditEnvironment")
                return false;

            Inventor.CommandManager? commandManager = MFGInteropAddInServer.Instance.InventorApplication.CommandManager;

            return (commandManager != null && commandManager.ActiveCommand == "AppSelectNorthwestArrowCmd");
        }

        /// <summary>
        /// The file's last write time, converted from local time to UTC so it can be compared with
        /// the stored times.
        /// </summary>
        internal static DateTime GetLastModifiedOfFile(Document doc)
        {
            return File.GetLastWriteTime(doc.FullFileName).ToUniversalTime();
        }

        /// <summary>
        /// DateTime.MinValue means no time is recorded, so the file is left untouched. Either
        /// branch passes a UTC value.
        /// </summary>
        internal static void SetLastModifiedOfFile(Document doc, DateTime time)
        {
            if (time != DateTime.MinValue)
            {
                string filePath = doc.FullFileName;

                if (time.Kind == DateTimeKind.Utc)
                    File.SetLastWriteTime(filePath, time);
                else
                    File.SetLastWriteTime(filePath, time.ToUniversalTime());
            }
        }

        /// <summary>
        /// A dirty document is out of sync without any download. Otherwise the recorded version,
        /// not the tip, is downloaded to a new temporary file with the cache allowed. A failed
        /// download or a different version URN counts as out of sync.
        /// </summary>
        internal static bool IsDocumentOutOfSyncWithFusionTeam(Document doc, IFINodePersistData persistData)
        {
            if (doc == null || persistData == null)
                return false;

            if (doc.Dirty)
                return true;

            string newPath = CommandUtil.CreateTempIptFileName();

            DownloadCommandSupport helper = new(
                new FileToDownloadInfo()
                {
                    IfiNodeId = persistData.IFINodeInternalName,
                    LineageUrn = persistData.LineageUrn,
                    VersionUrn = persistData.VersionUrn,
                    IsDownloadTipVersion = false,
                    FullFilePath = newPath,
                    IsUseCache = true
                },
                false
            );

            helper.Execute();

            DownloadedFileInfo? result = helper.DownloadedFileResult;

            if (result == null)
                return true;

            if (result.FileItem.VersionUrn != persistData.VersionUrn)
                return true;

            DateTime lastModifyTime = GetLastModifiedOfFile(doc);

            // A missing stored time counts as out of sync. The time difference is truncated to
            // whole seconds, so a gap of 0.8 s casts to 0 and counts as in sync, while a gap of
            // 1.2 s casts to 1 and counts as out of sync.
            return (persistData.LastModifiedTime == DateTime.MinValue)
                || (((long)(lastModifyTime - persistData.LastModifiedTime).TotalSeconds) != 0);
        }
    }
}
