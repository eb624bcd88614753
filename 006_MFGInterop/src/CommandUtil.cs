/*
 * Shared helpers for the add-in's commands. They build temporary .ipt names and delete files with
 * retries, and they read an IFI browser node's persisted data and repair its stored model state,
 * design view and positional representation keys. They also query a cloud file version, falling
 * back to the tip version, show message boxes with a default caption, and check a document's type,
 * its references and the version that saved it. The remaining helpers prompt for and perform a
 * save. CheckAndUpdateDataModel works on the kind of IFINodePersistData that ReadDataModel loads.
 * SaveDocument puts back the application's silent-operation flag and an assembly's active
 * positional representation on every exit path.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Inventor;
using MFGInterop.Properties;
using File = System.IO.File;

namespace MFGInterop
{
    internal static class CommandUtil
    {
        #region Temporary file helper functions

        /// <summary>
        /// Create a temporary file name in the temp dir with extension .ipt
        /// </summary>
        /// <returns>full path filename</returns>
        public static string CreateTempIptFileName()
        {
            // GetTempPath ends with a directory separator, so plain concatenation gives a full
            // path. GetRandomFileName already carries a random three-character extension, which
            // ChangeExtension replaces, e.g. "k3j2ab1x.q0p" becomes "k3j2ab1x.ipt". Nothing is
            // created on disk.
            return Path.ChangeExtension(Path.GetTempPath() + Path.GetRandomFileName(), ".ipt");
        }

        /// <summary>
        /// Delete a file.  Catch exceptions.
        /// </summary>
        /// <param name="fullFileName"></param>
        public static void DeleteFile(string fullFileName)
        {
            // An absent file returns quietly, and every later failure is swallowed as well, so
            // callers get no signal whether the file is gone.
            if (!File.Exists(fullFileName))
                return;

            // already closed the document, but may still need to wait awhile if we opened in viewer.
            try
            {
                // try to delete - but until we can unregister as a viewer, we may not have success
                File.Delete(fullFileName);
            }
            catch
            {
                // delay and retry

                // Perform garbage collection - nothing else to do here at the time.
                GC.Collect();
                // Objects waiting for finalization may still hold the file open, so they are
                // finalized before the retries start.
                GC.WaitForPendingFinalizers();
                // Up to five more attempts are made, 500 ms apart, so the added wait is at most
                // about 2.5 seconds. The loop leaves on the first success; if all five fail, the
                // file stays where it is.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        File.Delete(fullFileName);
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(500);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns null when the selection is not an IFI node or is not a browser folder. Otherwise
        /// the folder's internal name keys the persisted data, which Load fills. Any exception,
        /// including one from Load, is shown with the application caption and also yields null, so
        /// callers must handle null.
        /// </summary>
        internal static IFINodePersistData ReadDataModel(Document doc, object selectedNode)
        {
            try
            {
                if (!DocModelBrowser.IsIFINode(doc, selectedNode))
                    return null;

                if (!(selectedNode is BrowserFolder folder))
                    return null;

                var data = new IFINodePersistData(doc, folder.InternalName);
                data.Load();
                return data;
            }
            catch (Exception ex)
            {
                ShowIFIErrorMessageBox(ex.Message, MFGInteropAddInServer.Instance.InventorApplication.Caption);
                return null;
            }
        }

        /// <summary>
        /// Returns false after the permission dialog when the project folder cannot be written, and
        /// data is left untouched. Each stored reference is then checked in turn: model state,
        /// design view, and for assemblies the positional representation. When one no longer
        /// resolves, the user can cancel, which returns false. Otherwise data is pointed at the
        /// currently active item. An exception is reported and returns false, and fields already
        /// changed before it stay changed.
        /// </summary>
        internal static bool CheckAndUpdateDataModel(Document doc, IFINodePersistData data)
        {
            if (!Utilities.FusionTeam.CanWriteToFolder(data.ProjectId, data.ParentFolderUrn))
            {
                new FusionTeamFolderPermissionWarningDialog(data.FileName).ShowDialog();
                return false;
            }
            var inventorApp = MFGInteropAddInServer.Instance.InventorApplication;
            try
            {
                var refKeyMgr = new RefKeyMgr(doc);
                // check modelstate edit target
                var modelState = DocumentUtils.GetModelState(data.ModelStateKey, refKeyMgr);
                // A null model state is accepted as is for documents without model states; only
                // model-state documents need a key that resolves.
                if (modelState == null && DocumentUtils.IsModelStateDocument(doc))
                {
                    if (ShowIFIExclamationMessageBox(Resources.DataModelCheck_ModelStateError,
                            inventorApp.Caption, MessageBoxButton.OKCancel, MessageBoxResult.OK)
                        == MessageBoxResult.Cancel)
                        return false;

                    // Parts and assemblies expose the active model state through different
                    // component definitions, so the document type selects which one supplies the
                    // new key.
                    data.ModelStateKey =
                        refKeyMgr.GetObjectRefKey(
                            doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                                ? (doc as AssemblyDocument).ComponentDefinition.ModelStates.ActiveModelState
                                : (doc as PartDocument).ComponentDefinition.ModelStates.ActiveModelState);
                }

                // check the design view exists
                DesignViewRepresentation designView =
                    DocumentUtils.GetDesignView(data.DesignViewKey, data.DesignViewName, doc, refKeyMgr);
                if (designView == null)
                {
                    if (ShowIFIExclamationMessageBox(Resources.DataModelCheck_DesignViewError,
                            inventorApp.Caption, MessageBoxButton.OKCancel, MessageBoxResult.OK)
                        == MessageBoxResult.Cancel)
                        return false;

                    designView = doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                        ? (doc as AssemblyDocument).ComponentDefinition.RepresentationsManager
                        .ActiveDesignViewRepresentation
                        : (doc as PartDocument).ComponentDefinition.RepresentationsManager
                        .ActiveDesignViewRepresentation;

                    // Both key and name are refreshed, since GetDesignView is given both when it
                    // looks the view up later.
                    data.DesignViewKey = refKeyMgr.GetObjectRefKey(designView);
                    data.DesignViewName = designView.Name;
                }

                // check the positional representation exists
                if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    // Positional representations exist only in assemblies, so parts skip this
                    // check entirely.
                    var positionalRep = DocumentUtils.GetPositionalRepresentation(data.PositionalRepKey, refKeyMgr);
                    if (positionalRep == null)
                    {
                        if (ShowIFIExclamationMessageBox(Resources.DataModelCheck_PositionalRepError,
                                inventorApp.Caption, MessageBoxButton.OKCancel, MessageBoxResult.OK)
                            == MessageBoxResult.Cancel)
                            return false;

                        data.PositionalRepKey = refKeyMgr.GetObjectRefKey((doc as AssemblyDocument)
                            .ComponentDefinition.RepresentationsManager.ActivePositionalRepresentation);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                ShowIFIErrorMessageBox(e.Message, inventorApp.Caption);
                return false;
            }
        }

        /// <summary>
        /// Blocks the calling thread while the cloud query runs on the thread pool. The errorReport
        /// callback writes the failing result code and message into locals that are read after the
        /// wait. bDownloadTipVersion picks the lineage-based tip query over the specific-version
        /// query.
        /// </summary>
        internal static Tuple<CloudServiceResult, VersionedFileItem> QueryFileInfo(string lineageUrn, string versionUrn,
            bool bDownloadTipVersion)
        {
            var csResult = CloudServiceResult.Success;
            string errorMessage = null;
            Action<CloudServiceResult, Exception> errorReport = (ret, ex) =>
            {
                csResult = ret;
                errorMessage = SelectLocation.GetErrorStrFromException(ex);
            };

            VersionedFileItem fileItem = bDownloadTipVersion
                ? Task.Run(() => CloudService.Instance().QueryFileTipVersion(lineageUrn, errorReport)).GetAwaiter()
                    .GetResult()
                : Task.Run(() => CloudService.Instance().QueryFileVersion(versionUrn, errorReport)).GetAwaiter()
                    .GetResult();

            // On failure the item is discarded. A missing WIP object on a specific-version query
            // triggers one retry for the tip; the retry passes true, so recursion stops after one
            // level. Other failures show an error box. A missing object on the tip query returns
            // IsWipObjectMissing without any message.
            if (csResult != CloudServiceResult.Success)
            {
                if (csResult != CloudServiceResult.IsWipObjectMissing)
                {
                    ShowIFIErrorMessageBox(Resources.ErrorMsgCantDownloadData + errorMessage,
                        MFGInteropAddInServer.Instance.InventorApplication.Caption);
                }
                else if (!bDownloadTipVersion)
                {
                    // Attempt to download tip version if we couldn't get the version from the id in the node and we 
                    // haven't already tried to download the tip version (to prevent infinite recursion)
                    return QueryFileInfo(lineageUrn, versionUrn, true);
                }

                return new Tuple<CloudServiceResult, VersionedFileItem>(csResult, null);
            }

            return new Tuple<CloudServiceResult, VersionedFileItem>(csResult, fileItem);
        }

        /// <summary>
        /// The three message box helpers differ only in their icon; each replaces a null caption
        /// with the FusionInterop resource string.
        /// </summary>
        public static MessageBoxResult ShowIFIExclamationMessageBox(string text, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(text, caption ?? Resources.FusionInterop,
                button, MessageBoxImage.Exclamation, defaultResult);
        }

        public static MessageBoxResult ShowIFIErrorMessageBox(string text, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(text, caption ?? Resources.FusionInterop,
                button, MessageBoxImage.Error, defaultResult);
        }

        public static MessageBoxResult ShowIFIMessageBox(string text, string caption = null,
            MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(text, caption ?? Resources.FusionInterop, button, icon,
                defaultResult);
        }

        #region Check document unresolved or older than R6

        /// <summary>
        /// Only part and assembly documents pass; any other type shows an error and returns false.
        /// </summary>
        internal static bool CheckDocumentType()
        {
            var docType = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument.DocumentType;
            if (docType != DocumentTypeEnum.kPartDocumentObject && docType != DocumentTypeEnum.kAssemblyDocumentObject)
            {
                ShowIFIErrorMessageBox(Resources.UnsupportedDocType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the reference tree depth first and stops at the first missing reference that is
        /// not suppressed, showing one warning and returning false. Every loaded referenced
        /// document is searched recursively, so a missing file deep inside a subassembly also fails
        /// the check.
        /// </summary>
        private static bool CheckUnresolvedDocumentImpl(Document doc)
        {
            foreach (DocumentDescriptor referencedDoc in doc.ReferencedDocumentDescriptors)
            {
                if (referencedDoc == null)
                    continue;

                if (referencedDoc.ReferenceMissing && !referencedDoc.ReferenceSuppressed)
                {
                    ShowIFIExclamationMessageBox(Resources.SendToFusionRequest_UnresolvedError);
                    return false;
                }

                if (referencedDoc.ReferencedDocument is Document subAssemblyDoc &&
                    !CheckUnresolvedDocumentImpl(subAssemblyDoc))
                    return false;
            }

            return true;
        }

        private static bool CheckPreR6Document(Document doc)
        {
            // Example: a document whose saved version has major number 5 fails, and its file name
            // appears in the warning; 6 or later passes.
            if (doc.SoftwareVersionSaved.Major < 6)
            {
                ShowIFIExclamationMessageBox(string.Format(Resources.SendToFusionRequest_PreR6Error, doc.FullFileName));
                return false;
            }

            return true;
        }

        internal static bool CheckUnresolvedOrOldDocument()
        {
            _Document doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;
            // Non-assembly documents pass without either check. For assemblies && short-circuits,
            // so the version check and its warning run only when every reference resolves, and at
            // most one warning is shown.
            return doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject ||
                   CheckUnresolvedDocumentImpl(doc) && CheckPreR6Document(doc);
        }

        #endregion

        #region Save document

        /// <summary>
        /// Runs the type check first, then asks with an OK/Cancel warning and saves only on OK;
        /// Cancel or a failed save returns false. A saved, unmodified document whose recent changes
        /// include a model-state or design-view switch gets the dedicated message. Every other
        /// case, including a clean document without such a switch, gets the generic not-saved
        /// message.
        /// </summary>
        internal static bool AskForSaveActiveDocument()
        {
            if (!CheckDocumentType())
                return false;

            _Document doc = MFGInteropAddInServer.Instance.InventorApplication.ActiveDocument;

            // if the document has been saved and is unchanged, but the model state or design view was switched,
            // ask with a dedicated message
            if (doc.File.FullFileName != null && !doc.Dirty)
            {
                CommandTypesEnum recentOperation = doc.RecentChanges;
                if ((recentOperation & CommandTypesEnum.kCmdTypeModelState) == CommandTypesEnum.kCmdTypeModelState ||
                    (recentOperation & CommandTypesEnum.kCmdTypeDesignView) == CommandTypesEnum.kCmdTypeDesignView)
                {
                    return ShowIFIExclamationMessageBox(Resources.ViewOrMSSwitchedML,
                                    null, MessageBoxButton.OKCancel, MessageBoxResult.OK)
                                != MessageBoxResult.Cancel && SaveDocument(doc);
                }
            }

            return ShowIFIExclamationMessageBox(Resources.FileNotSavedML,
                           null, MessageBoxButton.OKCancel, MessageBoxResult.OK)
                       != MessageBoxResult.Cancel && SaveDocument(doc);
        }

        /// <summary>
        /// Returns true only when Save2 completes. The silent-operation flag is captured first and
        /// put back in finally, so every path, the read-only refusal and exceptions included,
        /// leaves it as it was. Any exception from the save is reported with a generic message and
        /// returns false.
        /// </summary>
        internal static bool SaveDocument(Document doc)
        {
            var inventorApp = MFGInteropAddInServer.Instance.InventorApplication;
            bool oldSilentOperation = inventorApp.SilentOperation;
            try
            {
                // isSaved compares the file's database revision id with Guid.Empty formatted with
                // braces. It drives both the read-only check and whether the save runs silently.
                bool isSaved = (doc.File.DatabaseRevisionId != Guid.Empty.ToString("B"));

                // Accommodate read - only files, on the assumption that the user has unlocked the file intentionally for 
                // writing without going through checkout.
                if (isSaved && new FileInfo(doc.FullFileName).IsReadOnly)
                {
                    // Outside a Vault project, or with no active project, the message calls the
                    // file read-only; in a Vault project it says the file is not checked out. In
                    // both cases nothing is saved.
                    bool readOnly = inventorApp.DesignProjectManager.ActiveDesignProject?.ProjectType !=
                                    DesignProjectTypeEnum.kVaultDesignProject;
                    ShowIFIMessageBox(
                        string.Format(readOnly ? Resources.ErrorReadOnlyFile : Resources.ErrorNotCheckedOut,
                            doc.FullFileName));
                    return false;
                }

                // Dialogs are suppressed only when isSaved is true; otherwise prompts stay visible
                // during the save.
                inventorApp.SilentOperation = isSaved;

                // The keeper is disposed right after Save2, even if Save2 throws, so the
                // positional representation active before the save is activated again.
                using (new PosRepKeeper(doc))
                    // Save the active document 
                    doc.Save2(true);

                return true;
            }
            catch
            {
                ShowIFIErrorMessageBox(Resources.ErrorSavingFile);
                return false;
            }
            finally
            {
                inventorApp.SilentOperation = oldSilentOperation;
            }
        }

        /// <summary>
        /// Restores the active positional representation of an assembly at the end of a save, including on error.
        /// </summary>
        private sealed class PosRepKeeper : IDisposable
        {
            /// <summary>
            /// Both fields stay null for non-assembly documents, which makes Dispose a no-op. They
            /// are cleared after use, so a second Dispose also does nothing.
            /// </summary>
            private AssemblyDocument _assembly;
            private PositionalRepresentation _posRep;

            public PosRepKeeper(Document doc)
            {
                _assembly = doc as AssemblyDocument;
                _posRep = _assembly?.ComponentDefinition.RepresentationsManager.ActivePositionalRepresentation;
            }

            public void Dispose()
            {
                if (_posRep == null) return;
                // The representation is looked up again by its name in the collection and that
                // entry is activated.
                _assembly?.ComponentDefinition.RepresentationsManager.PositionalRepresentations[_posRep.Name]
                    .Activate();

                _posRep = null;
                _assembly = null;
            }
        }

        #endregion
    }
}
