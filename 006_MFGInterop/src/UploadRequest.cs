/*
 * Defines the argument types and the recorded request that derives a document into a separate part
 * file and attaches a browser node describing the upload. UploadRequestData holds the file info,
 * an optional DeriveInfo (the assembly to derive and the selected occurrences) and an
 * InvFileSnapshot of model state, design view and positional representation names. It also
 * converts all of these to and from a JSON string dictionary for scripts. On execution,
 * UploadRequest derives the part, creates the browser node and then saves persist data to that
 * node, in that order, and each stage's failure becomes a RequestExecutionException. Afterwards it
 * activates the primary positional representation, saves the editing document and aligns its
 * last-modified time with the node data. OnDeriveAssembly and EditDerivedAssemblyDefinition are
 * public statics that UpdateRequest reuses.
 */
using Inventor;
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Text.Json;
using Autodesk.InventorAddins.Common;
using MFGInterop.Extensions;
using MFGInterop.Properties;
using System.Diagnostics;

namespace MFGInterop
{
    public class UploadRequestDataBase : RequestData
    {
        public FileToUploadInfo FileInfo;
        /// <summary>
        /// This is filled through a ref argument when OnCreateBrowserNode makes the node, and it is
        /// read afterwards by CreatePersistData and OnSaveDataModel.
        /// </summary>
        public string IFINodeInternalName;
        public UploadRequestDataBase(Document editingDocument, FileToUploadInfo fileInfo)
            : base(editingDocument)
        {
            FileInfo = fileInfo;
        }

        public bool OpenInFusionAfterUpload { get; set; }
    }


    public sealed class UploadRequestData : UploadRequestDataBase
    {
        public sealed class DeriveInfo
        {
            public string FullDocumentName;
            public ObjectsEnumerator SelectedOccs;

            // derived server doc
            public PartDocument DerivedDoc = null;
        }

        public DeriveInfo _deriveInfo = null;
        public readonly InvFileSnapshot InvFileSnapshot;

        /// <summary>
        /// This is stored as an int so it can be written to scripts and persist data as a plain
        /// number.
        /// </summary>
        public int TargetFusionWorkspace { get; set; } = (int)FusionWorkspace.eDesignModeling;

        public UploadRequestData(Document editingDocument, //document in session
                                 FileToUploadInfo fileInfo,
                                 DeriveInfo deriveInfo,
                                 InvFileSnapshot invFileSnapshot)
            : base(editingDocument, fileInfo)
        {
            // fileInfo must be non-null, because InitFromScript and the requests read its members.
            // deriveInfo and invFileSnapshot may be null.
            if (fileInfo == null)
                throw new System.ArgumentNullException();

            _deriveInfo = deriveInfo;
            InvFileSnapshot = invFileSnapshot;
        }

        /// <summary>
        /// Convert to a JSON string.
        /// </summary>
        public string Script(_Document doc)
        {
            // All values are strings. Selected occurrences are written as reference keys from
            // DocumentUtils.CreateRefKeys so that InitFromScript can turn them back into objects
            // with GetObjectsFromRefKeys.
            var serializationDict = new Dictionary<string, string>();

            if (FileInfo != null)
            {
                serializationDict.Add("FileInfo", FileInfo.ToString());
            }

            serializationDict.Add("TargetFusionWorkspace", Convert.ToString(TargetFusionWorkspace));
            serializationDict.Add("OpenInFusionAfterUpload", Convert.ToString(OpenInFusionAfterUpload));

            if (_deriveInfo != null)
            {
                serializationDict.Add("FullDocumentName", _deriveInfo.FullDocumentName);
                serializationDict.Add("SelectedOccs", DocumentUtils.CreateRefKeys(doc, _deriveInfo.SelectedOccs));
            }

            if (InvFileSnapshot != null)
            {
                serializationDict.Add("ModelStateName", InvFileSnapshot.ModelStateName);
                serializationDict.Add("DesignViewName", InvFileSnapshot.DesignViewName);
                serializationDict.Add("PositionalRepName", InvFileSnapshot.PositionalRepName);
            }

            return System.Text.Json.JsonSerializer.Serialize(serializationDict);
        }

        /// <summary>
        /// Initialize based on a JSON string 
        /// </summary>
        public bool InitFromScript(_Document doc, string script)
        {
            // This is the inverse of Script. A malformed TargetFusionWorkspace or
            // OpenInFusionAfterUpload value makes Convert throw, and a null dictionary returns
            // false.
            var deserializedJson = JsonSerializer.Deserialize<Dictionary<string, string>>(script);
            if (deserializedJson == null)
                return false;

            if (deserializedJson.TryGetValue("FileInfo", out var fileInfoVal))
            {
                FileInfo.InitFromString(fileInfoVal);
            }


            if (deserializedJson.TryGetValue("TargetFusionWorkspace", out var targetWorkspaceVal))
            {
                TargetFusionWorkspace = Convert.ToInt32(targetWorkspaceVal);
            }
            if (deserializedJson.TryGetValue("OpenInFusionAfterUpload", out var openInFusionAfterUploadVal))
            {
                OpenInFusionAfterUpload = Convert.ToBoolean(openInFusionAfterUploadVal);
            }

            // DeriveInfo is recreated only for assemblies. For other documents _deriveInfo keeps
            // its value (null when built by OnReadFromScript), so OnDeriveAssembly derives
            // nothing.
            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                // Derive Info
                _deriveInfo = new DeriveInfo();
                // TryGetValue writes into the field through out, so an absent key sets
                // FullDocumentName to null.
                deserializedJson.TryGetValue("FullDocumentName", out _deriveInfo.FullDocumentName);

                if (deserializedJson.TryGetValue("SelectedOccs", out var selectedOccsKeys))
                {
                    _deriveInfo.SelectedOccs = DocumentUtils.GetObjectsFromRefKeys(doc, selectedOccsKeys);
                }
            }


            // The snapshot reference is readonly, but its fields are overwritten in place. An
            // absent key sets that name to null, which later code treats as "leave unchanged".
            if (InvFileSnapshot != null)
            {
                deserializedJson.TryGetValue("ModelStateName", out InvFileSnapshot.ModelStateName);
                deserializedJson.TryGetValue("DesignViewName", out InvFileSnapshot.DesignViewName);
                deserializedJson.TryGetValue("PositionalRepName", out InvFileSnapshot.PositionalRepName);
            }

            return true;
        }
    }




    [FwRequestIdAttribute(UPLOAD_REQUEST_ID)]
    public class UploadRequest : FwRequest
    {
        public const string UPLOAD_REQUEST_ID = "IFI_UploadRequest";

        /// <summary>
        /// This is static and so shared by all upload requests. It holds the internal name of the
        /// node that OnSaveDataModel last saved.
        /// </summary>
        public static string LastNodeKey = null;

        public UploadRequest() : base()
        {
            ChangeType = CommandTypesEnum.kFileOperationsCmdType;
        }

        private UploadRequestData UploadData
        {
            get { return CmdArgs as UploadRequestData; }
            set { CmdArgs = value; }
        }

        public override string DisplayName
        {
            get { return Resources.SendToFusionRequest; }
        }

        public override void OnExecute(_Document doc, NameValueMap context)
        {
            if (UploadData == null)
                return;

            if (ReplayingTranscript)
            {
                ReplayingTranscript = false;
                CommandSupportMgr.Execute(UploadData);
                return;
            }

            // The derive runs inside SuppressMRU, as UpdateRequest does when it re-derives.
            using (new SuppressMRU())
            {
                try
                {
                    // For a part there is no DeriveInfo, so OnDeriveAssembly returns true without
                    // work and execution goes straight to node creation.
                    if (!OnDeriveAssembly(doc, UploadData._deriveInfo, UploadData.InvFileSnapshot, UploadData.FileInfo._fullFileName))
                    {
                        ThrowRequestExecutionException(Resources.SendToFusionRequest_DeriveError);
                    }
                }
                catch (RequestExecutionException)
                {
                    throw;
                }
                catch
                {
                    ThrowRequestExecutionException(Resources.SendToFusionRequest_DeriveError);
                }
            }


            // The node must be created before the save stage, because OnCreateBrowserNode fills
            // IFINodeInternalName, which CreatePersistData uses to address the node.
            try
            {
                if (!OnCreateBrowserNode(doc, UploadData))
                {
                    ThrowRequestExecutionException(Resources.SendToFusionRequest_BrowserError);
                }
            }
            catch (RequestExecutionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogFile.Log($"{ex.Message}");
                ThrowRequestExecutionException(Resources.SendToFusionRequest_BrowserError);

            }


            try
            {
                if (!OnSaveDataModel(doc, UploadData))
                {
                    ThrowRequestExecutionException(Resources.SendToFusionRequest_SaveDataModelError);
                }
            }
            catch (RequestExecutionException)
            {
                throw;
            }
            catch
            {
                ThrowRequestExecutionException(Resources.SendToFusionRequest_SaveDataModelError);
            }
        }
        /// <summary>
        /// Builds the data stored on the browser node: the workspace, file name and project, the
        /// URNs and F3d GUID from the upload metadata, a UTC timestamp and the selected occurrences
        /// as reference keys. Representation names from the snapshot are turned into reference keys
        /// on the editing document, so a rename after upload still resolves.
        /// </summary>
        public static IFINodePersistData CreatePersistData(Document doc, UploadRequestData uploadData)
        {
            WIPFileMetaData metaData = uploadData.FileInfo._invFileMetaData;
            UploadRequestData.DeriveInfo deriveInfo = uploadData._deriveInfo;
            UploadDestinationInfo destination = uploadData.FileInfo._destination;

            var nodePersistData = new IFINodePersistData(doc, uploadData.IFINodeInternalName)
            {
                TargetWorkspace = uploadData.TargetFusionWorkspace,
                FileName = System.IO.Path.GetFileNameWithoutExtension(uploadData.FileInfo._filename),
                ProjectId = uploadData.FileInfo._destination._projectId
            };


            if (metaData != null)
            {
                nodePersistData.VersionUrn = metaData.VersionUrn;
                nodePersistData.LineageUrn = metaData.LineageUrn;
                nodePersistData.DerivedF3dGuid = metaData.DerivedF3dGuid;
                if (destination != null)
                {
                    nodePersistData.HubId = destination._hubId;
                    nodePersistData.ParentFolderUrn = destination._folderUrn;
                }
            }

            //the date should be universal time as the last modified date of the file.
            nodePersistData.LastModifiedTime = DateTime.Now.ToUniversalTime();
            // UpdateRequest later treats empty SelectedOccsKeys as "whole assembly" when it checks
            // the component limit.
            if (deriveInfo?.SelectedOccs != null)
            {
                nodePersistData.SelectedOccsKeys = DocumentUtils.CreateRefKeys(doc, deriveInfo.SelectedOccs);
            }

            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                var assyDef = ((AssemblyDocument)doc).ComponentDefinition;
                RefKeyMgr keyMgr = new RefKeyMgr(doc);

                // Only non-empty names are looked up. An indexer lookup by a name that does not
                // exist fails here and surfaces as the save-data-model error.
                if (!string.IsNullOrEmpty(uploadData.InvFileSnapshot.ModelStateName))
                {
                    nodePersistData.ModelStateKey = keyMgr.GetObjectRefKey(assyDef.ModelStates[uploadData.InvFileSnapshot.ModelStateName]);
                }

                if (!string.IsNullOrEmpty(uploadData.InvFileSnapshot.DesignViewName))
                {
                    nodePersistData.DesignViewKey = keyMgr.GetObjectRefKey(assyDef.RepresentationsManager.DesignViewRepresentations[uploadData.InvFileSnapshot.DesignViewName]);
                    // The design view name is kept alongside its key, because
                    // DocumentUtils.GetDesignView later receives both the key and the name.
                    nodePersistData.DesignViewName = uploadData.InvFileSnapshot.DesignViewName;
                }

                if (!string.IsNullOrEmpty(uploadData.InvFileSnapshot.PositionalRepName))
                {
                    nodePersistData.PositionalRepKey = keyMgr.GetObjectRefKey(assyDef.RepresentationsManager.PositionalRepresentations[uploadData.InvFileSnapshot.PositionalRepName]);
                }
            }
            else
            {
                var partDef = ((PartDocument)doc).ComponentDefinition;
                RefKeyMgr keyMgr = new RefKeyMgr(doc);

                if (!string.IsNullOrEmpty(uploadData.InvFileSnapshot.ModelStateName))
                {
                    nodePersistData.ModelStateKey = keyMgr.GetObjectRefKey(partDef.ModelStates[uploadData.InvFileSnapshot.ModelStateName]);
                }

                if (!string.IsNullOrEmpty(uploadData.InvFileSnapshot.DesignViewName))
                {
                    nodePersistData.DesignViewKey = keyMgr.GetObjectRefKey(partDef.RepresentationsManager.DesignViewRepresentations[uploadData.InvFileSnapshot.DesignViewName]);
                    nodePersistData.DesignViewName = uploadData.InvFileSnapshot.DesignViewName;
                }

                // For parts, the positional representation key is always stored as empty.
                nodePersistData.PositionalRepKey = string.Empty;
            }

            return nodePersistData;
        }

        static bool OnSaveDataModel(Document doc, UploadRequestData uploadData)
        {
            var nodePersistData = CreatePersistData(doc, uploadData);
            // the data will be saved to the browser node 
            nodePersistData.Save();

            // Set only after Save, so LastNodeKey names a node whose data was actually written.
            LastNodeKey = uploadData.IFINodeInternalName;

            return true;
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method, including argument evaluation,
        /// are removed from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        private static void MakeNodeTooltipText(Document doc, UploadRequestData uploadData, ref string toolTip)
        {
            var nodePersistData = CreatePersistData(doc, uploadData);

            toolTip = nodePersistData.ToString();
        }

        /// <summary>
        /// The tooltip is the same text as the display name. MakeBrowser writes the created node's
        /// internal name back into uploadData.IFINodeInternalName through the ref argument.
        /// </summary>
        static bool OnCreateBrowserNode(Document doc, UploadRequestData uploadData)
        {
            var nodeDisplayName = DocModelBrowser.MakeNodeDisplayName(doc, uploadData.FileInfo._filename, uploadData.TargetFusionWorkspace);
            var toolTip = nodeDisplayName;
            return DocModelBrowser.MakeBrowser(doc, nodeDisplayName, toolTip, ref uploadData.IFINodeInternalName);
        }

        /// <summary>
        /// Creates an invisible new part document, defines a derived assembly component from
        /// deriveInfo.FullDocumentName, applies the snapshot and selection, adds the component, and
        /// silently saves the part to filePath. It returns true without doing anything when
        /// deriveInfo is null, and false when no definition could be created.
        /// </summary>
        public static bool OnDeriveAssembly(Document document,
                                            UploadRequestData.DeriveInfo deriveInfo,
                                            InvFileSnapshot invFileSnapshot,
                                            string filePath)
        {
            if (deriveInfo == null)
                return true;

            // Documents.Add is called with an empty template name and visible set to false, so the
            // part is never shown.
            var serverDoc = (PartDocument)MFGInteropAddInServer.Instance.InventorApplication.Documents.Add(
                    DocumentTypeEnum.kPartDocumentObject, "", false);

            var derivedAssyDef = serverDoc?.ComponentDefinition.ReferenceComponents.DerivedAssemblyComponents.CreateDefinition(deriveInfo.FullDocumentName);
            if (derivedAssyDef == null)
                return false;

            EditDerivedAssemblyDefinition(document, derivedAssyDef, invFileSnapshot, deriveInfo.SelectedOccs);

            var derivedAssyComp = serverDoc.ComponentDefinition.ReferenceComponents.DerivedAssemblyComponents.Add(derivedAssyDef);
            // Suppressing the link stops the derived geometry from following later changes to the
            // assembly. UpdateRequest re-enables the link only while it refreshes.
            derivedAssyComp.SuppressLinkToFile = true;

            deriveInfo.DerivedDoc = serverDoc;

            var options = MFGInteropAddInServer.Instance.InventorApplication.TransientObjects.CreateNameValueMap();
            options.Add("SaveSilent", true);
            deriveInfo.DerivedDoc.SaveAsWithOptions(filePath, options);

            return true;
        }

        public static void EditDerivedAssemblyDefinition(Document document,
                                                          DerivedAssemblyDefinition derivedAssyDef,
                                                          InvFileSnapshot invFileSnapshot,
                                                          ObjectsEnumerator selectedOccs)
        {
            // Every call sets multiple-body style and full inclusion first. The representation
            // names narrow the result next, and a selection, if any, is applied last.
            derivedAssyDef.DeriveStyle = DerivedComponentStyleEnum.kDeriveAsMultipleBodies;

            // Including all by default means the whole assembly is derived when no occurrences are
            // selected.
            derivedAssyDef.InclusionOption = DerivedComponentOptionEnum.kDerivedIncludeAll;


            if (!string.IsNullOrEmpty(invFileSnapshot.ModelStateName))
            {
                derivedAssyDef.ActiveModelState = invFileSnapshot.ModelStateName;
            }

            if (!string.IsNullOrEmpty(invFileSnapshot.DesignViewName))
            {
                derivedAssyDef.ActiveDesignViewRepresentation = invFileSnapshot.DesignViewName;
            }

            if (!string.IsNullOrEmpty(invFileSnapshot.PositionalRepName))
            {
                derivedAssyDef.ActivePositionalRepresentation = invFileSnapshot.PositionalRepName;
            }

            if (selectedOccs != null && selectedOccs.Count > 0)
            {
                IncludeOccurrences(document, derivedAssyDef, selectedOccs);
            }
        }

        /// <summary>
        /// Narrows the derive to a selection. Every top-level derived occurrence is excluded first,
        /// then each selected ComponentOccurrence is included again along its path. Items that are
        /// not ComponentOccurrence are skipped.
        /// </summary>
        public static void IncludeOccurrences(Document document,
                                              DerivedAssemblyDefinition derivedAssyDef,
                                              ObjectsEnumerator selectedOccs)
        {
            if (selectedOccs == null || selectedOccs.Count == 0)
            {
                return;
            }

            DerivedAssemblyOccurrences dOccs = derivedAssyDef.Occurrences;
            foreach (DerivedAssemblyOccurrence o in dOccs)
            {
                o.InclusionOption = DerivedComponentOptionEnum.kDerivedExcludeAll;
            }

            RefKeyMgr keyMgr = new RefKeyMgr(document);
            foreach (var subOcc in selectedOccs)
            {
                var occ = subOcc as ComponentOccurrence;
                if (occ != null)
                {
                    IncludeOccurrence(keyMgr, occ, dOccs);
                }
            }
        }

        /// <summary>
        /// Returns the first derived occurrence whose referenced occurrence has the same reference
        /// key as occToFind, or null. OccurrencePath is indexed from 1, so [Count] is the last
        /// occurrence in the path.
        /// </summary>
        private static DerivedAssemblyOccurrence FindDerivedOccurrence(RefKeyMgr refKeyMgr,
                                                                       ComponentOccurrence occToFind,
                                                                       DerivedAssemblyOccurrences occurrences)
        {
            foreach (DerivedAssemblyOccurrence occ in occurrences)
            {
                var lastOccInPath = occ.ReferencedOccurrence.OccurrencePath;
                var refOcc = lastOccInPath[lastOccInPath.Count];
                string occToFindKey = refKeyMgr.GetObjectRefKey(occToFind);
                string refOccKey = refKeyMgr.GetObjectRefKey(refOcc);
                if (occToFindKey == refOccKey)
                {
                    return occ;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the occurrence path from the top, matching each level among the current derived
        /// occurrences and descending into their SubOccurrences. For a path A → B → C, it finds A
        /// at the top level, B under A and C under B, and sets only C to IncludeAll. An occurrence
        /// that is not qualified, or a level with no match, ends the walk and leaves that selection
        /// excluded.
        /// </summary>
        private static void IncludeOccurrence(RefKeyMgr refKeyMgr,
                                              ComponentOccurrence occurrence,
                                              DerivedAssemblyOccurrences derivedOccurrences)
        {
            var path = occurrence.OccurrencePath;
            DerivedAssemblyOccurrence curDerivedOcc = null;

            DerivedAssemblyOccurrences curDerivedOccs = derivedOccurrences;
            foreach (ComponentOccurrence occ in path)
            {
                // Only proxy occurrences may be included in a derived component.
                if (occ.IsQualifiedOccurrence() == false)
                {
                    return;
                }

                curDerivedOcc = FindDerivedOccurrence(refKeyMgr, occ, curDerivedOccs);
                if (curDerivedOcc == null)
                {
                    return;
                }
                curDerivedOccs = curDerivedOcc.SubOccurrences;
            }

            // The final occurrence matching "occurrence" in the path is the one
            // we need to ensure is included.
            if (curDerivedOcc != null)
            {
                curDerivedOcc.InclusionOption = DerivedComponentOptionEnum.kDerivedIncludeAll;
            }
        }

        /// <summary>
        /// Scans the collection, which is indexed from 1, for the representation marked Primary and
        /// activates it by name. If none is primary, nothing changes.
        /// </summary>
        private static void SwitchToPrimaryPosRep(AssemblyDocument assy)
        {
            var positionalRepsMgr = assy.ComponentDefinition.RepresentationsManager.PositionalRepresentations;
            for (int i = 1; i <= positionalRepsMgr.Count; i++)
            {
                PositionalRepresentation positionalRep = positionalRepsMgr[i];
                if (positionalRep.Primary)
                {
                    var primaryRep = assy.ComponentDefinition.RepresentationsManager.PositionalRepresentations[positionalRep.Name];
                    primaryRep.Activate();
                    return;
                }
            }
        }

        /// <summary>
        /// Runs after a successful execute. A non-primary positional representation is switched to
        /// the primary one before the editing document is saved.
        /// </summary>
        public override void OnPostExecute()
        {
            if (UploadData.EditingDocument is AssemblyDocument assy)
            {
                if (!assy.ComponentDefinition.RepresentationsManager.ActivePositionalRepresentation.Primary)
                {
                    SwitchToPrimaryPosRep(assy);
                }
            }

            UploadData.EditingDocument?.Save2(true, Type.Missing);

            // document now matches node persist data, save last modified date
            var persistData = new IFINodePersistData(UploadData.EditingDocument, UploadData.IFINodeInternalName);
            persistData.Load();
            DocumentUtils.SetLastModifiedOfFile(UploadData.EditingDocument, persistData.LastModifiedTime);
        }

        public override void OnAbortExecute()
        {
            // On abort, the cloud metadata recorded for the file is cleared.
            CloudService.ClearWIPFileMetaData(UploadData.FileInfo._invFileMetaData);
        }

        public override void OnReadFromScript(_Document doc, string inputs, NameValueMap context)
        {
            // Starts from an empty FileToUploadInfo and InvFileSnapshot with no DeriveInfo.
            // InitFromScript then fills them and creates DeriveInfo only for assemblies. Its
            // return value is not checked.
            UploadData = new UploadRequestData(doc, new FileToUploadInfo(), null, new InvFileSnapshot());
            UploadData.InitFromScript(doc, inputs);
        }

        public override void OnWriteToScript(_Document doc, NameValueMap context, out string resultInputs)
        {
            // The string produced by Script is what OnReadFromScript receives on replay.
            resultInputs = UploadData.Script(doc);
        }
    }
}
