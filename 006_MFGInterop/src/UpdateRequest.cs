/*
 * Refreshes a browser node that was created by an earlier upload. For an assembly, it rebuilds or
 * re-edits the derived part kept in a stub file, saves that part under a new temp name, and stores
 * fresh node metadata. For a part, it briefly activates the saved model state and design view,
 * saves metadata and the document, and then restores the states the user had active. Arguments
 * live in CmdArgs as UpdateRequestData, filled either by the caller or by OnReadFromScript from
 * the JSON that OnWriteToScript writes. A failure in each stage is turned into a
 * RequestExecutionException with a message specific to that stage.
 */
using Inventor;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Text.Json;
using Autodesk.InventorAddins.Common;
using MFGInterop.Properties;

namespace MFGInterop
{
    [FwRequestIdAttribute(UPDATE_REQUEST_ID)]
    public class UpdateRequest : FwRequest
    {
        /// <summary>
        /// The same constant is passed to FwRequestIdAttribute above, so the attribute and the
        /// public ID always match.
        /// </summary>
        public const string UPDATE_REQUEST_ID = "IFI_UpdateRequest";

        public UpdateRequest() : base()
        {
            ChangeType = CommandTypesEnum.kFileOperationsCmdType;
        }

        /// <summary>
        /// A typed view over the base CmdArgs. It returns null if CmdArgs holds another type, and
        /// setting it replaces CmdArgs.
        /// </summary>
        private UpdateRequestData UpdateData
        {
            get { return CmdArgs as UpdateRequestData; }
            set { CmdArgs = value; }
        }

        public override string DisplayName
        {
            get { return Resources.UpdateIFINodeTitle; }
        }


        public override void OnExecute(_Document doc, NameValueMap context)
        {
            UpdateRequestData updateData = CmdArgs as UpdateRequestData;

            // Without UpdateRequestData arguments the request does nothing.
            if (updateData == null)
                return;

            // When a transcript is replayed, the flag is cleared first and the arguments go
            // straight to CommandSupportMgr.Execute, skipping the update steps below.
            if (ReplayingTranscript)
            {
                ReplayingTranscript = false;
                CommandSupportMgr.Execute(updateData);
                return;
            }

            // Assemblies take the derive-then-save path. Every other document type goes to
            // OnUpdatePartDocument, which returns early unless the document is a part.
            if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                try
                {
                    // recreate derived part document, and remove the stub file on file system.
                    using (new SuppressMRU())
                    {
                        OnUpdateDeriveDocument(doc, UpdateData);
                    }
                }
                catch (RequestExecutionException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged with their message and then reported as the
                    // derive error.
                    LogFile.Log($"Derive Error : {ex.Message}");
                    ThrowRequestExecutionException(Resources.UpdateRequest_DeriveDocError);
                }

                // save the meta data of the node to the node
                try
                {
                    // This runs only if the derive stage did not throw, so the node metadata is
                    // saved only after the derived part has been written.
                    OnSaveDataModel(UpdateData);
                }
                catch
                {
                    ThrowRequestExecutionException(Resources.UpdateRequest_SaveDataModelError);
                }
            }
            else
            {
                try
                {
                    OnUpdatePartDocument(doc, UpdateData);
                }
                catch (RequestExecutionException)
                {
                    throw;
                }
                catch
                {
                    ThrowRequestExecutionException(Resources.UpdateRequest_UpdatePartDocError);
                }
            }
        }

        /// <summary>
        /// Rebuilds the assembly's derived part. It resolves the stored representation keys to
        /// names, reuses the stub part if it is on disk or derives a new one otherwise, and applies
        /// the saved options and selection. It then checks the component limit when no selection
        /// was stored, saves the part under a fresh temp name and deletes the old stub.
        /// </summary>
        private void OnUpdateDeriveDocument(Document doc, UpdateRequestData updateData)
        {
            if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
            {
                return;
            }

            Application app = MFGInteropAddInServer.Instance.InventorApplication;

            RefKeyMgr mgr = new RefKeyMgr(doc);

            //model state
            string modelState = DocumentUtils.GetModelState(updateData.PersistData.ModelStateKey, mgr)?.Name;

            //design view
            string designView = DocumentUtils.GetDesignView(updateData.PersistData.DesignViewKey, updateData.PersistData.DesignViewName, doc, mgr)?.Name;

            //positional rep
            string posRep = DocumentUtils.GetPositionalRepresentation(updateData.PersistData.PositionalRepKey, mgr)?.Name;

            var invFileState = new InvFileSnapshot()
            {
                ModelStateName = modelState,
                DesignViewName = designView,
                PositionalRepName = posRep
            };

            // open derived part document
            string stubFilePath = updateData.FileInfo._fullFileName;
            // The stub is opened invisibly. If the file is missing or is not a document the
            // application can open, the open is skipped, and unless DerivedPartDoc is already set,
            // the branch below derives a new part.
            if (System.IO.File.Exists(stubFilePath) && app.IsInventorFile(stubFilePath))
            {
                updateData.DerivedPartDoc = app.Documents.Open(stubFilePath, false) as PartDocument;
            }

            // select assembly occurrence for update.
            var selectedOccs = DocumentUtils.GetObjectsFromRefKeys(doc, updateData.PersistData.SelectedOccsKeys);

            // OnDeriveAssembly writes the new part to stubFilePath, which is deleted at the end
            // after the part is saved under the new name. FullDocumentName is taken from the
            // request's editing document.
            if (updateData.DerivedPartDoc == null)
            {
                // if stub file not found, create it.

                var deriveInfo = new UploadRequestData.DeriveInfo()
                {
                    FullDocumentName = UpdateData.EditingDocument.FullDocumentName,
                    SelectedOccs = selectedOccs,
                };

                if (!UploadRequest.OnDeriveAssembly(doc, deriveInfo, invFileState, stubFilePath))
                {
                    ThrowRequestExecutionException(Resources.UpdateRequest_DeriveDocError);
                }
                updateData.DerivedPartDoc = deriveInfo.DerivedDoc;

                // We need to check the assembly size on update in Upload() since
                // this is where we know the updated selection
                if (String.IsNullOrEmpty(updateData.PersistData.SelectedOccsKeys))
                {
                    // DerivedAssemblyComponents is indexed from 1, so [1] is the single component
                    // OnDeriveAssembly added. The file link is lifted only for the count, which
                    // reads the referenced assembly, and is suppressed again straight after.
                    DerivedAssemblyComponent component = updateData.DerivedPartDoc.ComponentDefinition.ReferenceComponents.DerivedAssemblyComponents[1];
                    component.SuppressLinkToFile = false;
                    int assySizeInCount = CreateEditNodeCmd.ComponentCount(component.ReferencedDocumentDescriptor.ReferencedDocument);
                    component.SuppressLinkToFile = true;
                    if (assySizeInCount > CreateEditNodeCmd.AssemblySizeMax)
                    {
                        ThrowRequestExecutionException(Resources.ComponentLimitMessageOnUpdate);
                    }
                }
            }
            else
            {
                // if the file exists, recreate DerivedAssemblyDefinition.
                var derivedAssyComp = updateData.DerivedPartDoc.ComponentDefinition.ReferenceComponents.DerivedAssemblyComponents[1];
                // The link is re-enabled before Update2 and the definition edit, and is suppressed
                // again at the end of this branch.
                if (derivedAssyComp.SuppressLinkToFile)
                    derivedAssyComp.SuppressLinkToFile = false;

                updateData.DerivedPartDoc.Update2(true);

                // derived assy definition
                DerivedAssemblyDefinition derivedAssyDef = derivedAssyComp.Definition;
                // A definition that cannot be resolved is reported with its own message instead of
                // the generic derive error.
                if (derivedAssyDef == null)
                    ThrowRequestExecutionException(Resources.UpdateRequest_DeriveDocUnresolveError);

                UploadRequest.EditDerivedAssemblyDefinition(doc, derivedAssyDef, invFileState, selectedOccs);

                // recreate DerivedAssemblyDefinition
                derivedAssyComp.Definition = derivedAssyDef;

                // We need to check the assembly size on update in Upload() since
                // this is where we know the updated selection
                if (String.IsNullOrEmpty(updateData.PersistData.SelectedOccsKeys) &&
                    CreateEditNodeCmd.ComponentCount(derivedAssyComp.ReferencedDocumentDescriptor.ReferencedDocument) > CreateEditNodeCmd.AssemblySizeMax)
                {
                    ThrowRequestExecutionException(Resources.ComponentLimitMessageOnUpdate);
                }

                derivedAssyComp.SuppressLinkToFile = true;
            }

            // FileInfo is pointed at a new name from CommandUtil.CreateTempIptFileName, so later
            // steps use the re-saved part while the old stub path is deleted below.
            updateData.FileInfo._fullFileName = CommandUtil.CreateTempIptFileName();

            var options = MFGInteropAddInServer.Instance.InventorApplication.TransientObjects.CreateNameValueMap();
            // SaveAsWithOptions is called with "SaveSilent" set to true, as OnDeriveAssembly also
            // does.
            options.Add("SaveSilent", true);
            updateData.DerivedPartDoc.SaveAsWithOptions(updateData.FileInfo._fullFileName, options);

            // delete old stub file
            CommandUtil.DeleteFile(stubFilePath);
        }

        /// <summary>
        /// Updates a part in place. It remembers the active model state and design view, switches
        /// to the ones stored on the node, saves node metadata and the document, stamps the file
        /// time, and then switches back.
        /// </summary>
        private void OnUpdatePartDocument(Document doc, UpdateRequestData updateData)
        {
            if (doc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
            {
                return;
            }

            var partDef = (doc as PartDocument).ComponentDefinition;


            // Only documents with model states have one to remember, so curActiveModelState is
            // null otherwise.
            var curActiveModelState = DocumentUtils.IsModelStateDocument(doc) ? partDef.ModelStates.ActiveModelState.Name : null;
            var curActiveDesignView = partDef.RepresentationsManager.ActiveDesignViewRepresentation.Name;

            RefKeyMgr mgr = new RefKeyMgr(doc);

            //switch model state
            ModelState modelState = null;
            if (DocumentUtils.IsModelStateDocument(doc))
            {
                modelState = DocumentUtils.GetModelState(updateData.PersistData.ModelStateKey, mgr);
                // A state is activated only when it differs from the current one, so the common
                // case causes no switch.
                if (modelState != null && !modelState.Name.Equals(curActiveModelState))
                {
                    modelState.Activate();
                }
            }

            //switch design view
            DesignViewRepresentation designView = DocumentUtils.GetDesignView(updateData.PersistData.DesignViewKey,
                                                            updateData.PersistData.DesignViewName,
                                                            doc,
                                                            mgr);
            if (designView != null && !designView.Name.Equals(curActiveDesignView))
            {
                designView.Activate();
            }

            // save the meta data of the node to the file model
            // which will make the inventor to regenerate the thumbnail
            // and step file and f3d
            try
            {
                OnSaveDataModel(UpdateData);
            }
            catch
            {
                ThrowRequestExecutionException(Resources.UpdateRequest_SaveDataModelError);
            }
            CommandUtil.SaveDocument(doc);

            // save all changes(entities in thumbnail) to the file. In order to not call inventor to regenerate the thumbnail again.
            DocumentUtils.SetLastModifiedOfFile(doc, UpdateData.PersistData.LastModifiedTime);

            //restore
            if (DocumentUtils.IsModelStateDocument(doc) && modelState != null && curActiveModelState?.Equals(modelState.Name) == false)
            {
                partDef.ModelStates[curActiveModelState].Activate();
            }

            if (designView != null && curActiveDesignView?.Equals(designView.Name) == false)
            {
                partDef.RepresentationsManager.DesignViewRepresentations[curActiveDesignView].Activate();
            }
        }

        /// <summary>
        /// Copies the version and lineage URNs, and the parent folder URN when a destination
        /// exists, from the upload metadata into the node's persist data. It then stamps the
        /// current UTC time and saves everything to the browser node. Without metadata, only the
        /// timestamp changes.
        /// </summary>
        static void OnSaveDataModel(UpdateRequestData updateData)
        {
            WIPFileMetaData metaData = updateData.FileInfo._invFileMetaData;
            UploadDestinationInfo destination = updateData.FileInfo._destination;

            if (metaData != null)
            {
                updateData.PersistData.VersionUrn = metaData.VersionUrn;
                updateData.PersistData.LineageUrn = metaData.LineageUrn;
                if (destination != null)
                    updateData.PersistData.ParentFolderUrn = destination._folderUrn;
            }
            //the date should be universal time as the last modified date of the file.
            updateData.PersistData.LastModifiedTime = DateTime.Now.ToUniversalTime();
            // the data will be saved to the browser node 
            updateData.PersistData.Save();
        }


        public override void OnAbortExecute()
        {
            // On abort, the cloud metadata recorded for the file is cleared.
            CloudService.ClearWIPFileMetaData(UpdateData.FileInfo._invFileMetaData);
        }



        /// <summary>
        /// Rebuilds UpdateRequestData from the string dictionary that OnWriteToScript writes: node
        /// name, FileInfo text, PersistData text and the open-after-upload flag. A missing key
        /// leaves the matching default in place.
        /// </summary>
        public override void OnReadFromScript(_Document doc, string inputs, NameValueMap context)
        {
            // Provide replay capability.
            var deserializedJson = JsonSerializer.Deserialize<Dictionary<string, string>>(inputs);
            if (deserializedJson == null)
                return;

            // If the key is absent, nodeInternalName is null and is passed on as null.
            deserializedJson.TryGetValue("IFINodeInternalName", out var nodeInternalName);

            // nodeInternalName may be an index into the browser nodes
            // if recording a script. Get the browser node if it is.
            var brNode = DocModelBrowser.FindIFINodeByName(doc, nodeInternalName);
            // When a browser node is found, its InternalName replaces the recorded value.
            if (brNode != null)
                nodeInternalName = brNode.InternalName;


            #region read file info 
            var fileInfo = new FileToUploadInfo();
            if (deserializedJson.TryGetValue("FileInfo", out var fileInfoString))
            {
                fileInfo.InitFromString(fileInfoString);
            }
            #endregion

            #region read persist data
            // persist data
            var persistData = new IFINodePersistData(doc, nodeInternalName);
            if (deserializedJson.TryGetValue("PersistData", out var persistDataString))
            {
                persistData.InitFromString(persistDataString);
            }
            #endregion

            var openInFusionAfterUpload = false;
            if (deserializedJson.TryGetValue("OpenInFusionAfterUpload", out var openInFusionAfterUploadString))
            {
                // TryParse leaves false for text it cannot read, so "True" gives true and "yes"
                // gives false.
                bool.TryParse(openInFusionAfterUploadString, out openInFusionAfterUpload);
            }

            // Assigning UpdateData stores the result in CmdArgs, which OnExecute reads.
            UpdateData = new UpdateRequestData(doc, fileInfo._update, persistData, false)
            {
                FileInfo = fileInfo,
                OpenInFusionAfterUpload = openInFusionAfterUpload
            };
        }


        public override void OnWriteToScript(_Document doc, NameValueMap context, out string resultInputs)
        {
            // serialize some of "UploadRequestData" and the file meta data, so that it can be played back to recreate the IFI node.
            var serilizedJson = new Dictionary<String, String>();

            #region write IFI node name
            // IFINodeInternalName may be an browser node reference, so reset it to the native node name
            var node = DocModelBrowser.FindIFINode(doc, UpdateData.IFINodeInternalName);
            if (node != null)
                serilizedJson.Add("IFINodeInternalName", node.Name);

            #endregion

            #region write file info
            if (UpdateData.FileInfo != null)
            {
                serilizedJson.Add("FileInfo", UpdateData.FileInfo.ToString());
            }
            #endregion

            #region write persist data
            if (UpdateData.PersistData != null)
            {
                serilizedJson.Add("PersistData", UpdateData.PersistData.ToString());
            }
            #endregion             
            // Convert.ToString of a bool gives "True" or "False", which bool.TryParse in
            // OnReadFromScript reads back.
            serilizedJson.Add("OpenInFusionAfterUpload", Convert.ToString(UpdateData.OpenInFusionAfterUpload));

            resultInputs = System.Text.Json.JsonSerializer.Serialize(serilizedJson);
        }
    }
}
