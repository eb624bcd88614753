/*
 * Helpers for the Inventor application held by InventorContext. They resolve a path to an open or
 * newly opened document, can make it visible and switch it to a named model state or
 * iPart/iAssembly member, read model state and member names, export a document to PDF or a view to
 * an image, and reveal objects in the model browser. FileName2Doc, the two name-list readers,
 * GetActiveModelStateName and both exports catch exceptions, log them through LoggerService and
 * return null, false or a possibly partial list instead of throwing. FileName2Doc relies on
 * IsVisible, and ExpandBrowserAndSelectItems relies on ExpandToBrowserNode.
 */
using System;
using System.Collections.Generic;
using JalbeMex.McpFramework;
using Microsoft.Extensions.Logging;

namespace JalbeMex.Mcp.Utilities
{
    using Inventor = global::Inventor;

    /// <summary>
    /// All members are static, and several are extension methods, so calls read as
    /// path.FileName2Doc() or doc.GetAllModelStateNames(); every call goes through the shared
    /// InventorContext.InventorApplication or an Application passed in.
    /// </summary>
    public static class DocumentUtil
    {
        /// <summary>
        /// Whether the file is open; an empty path stands for the active document, taken as open.
        /// </summary>
        public static bool IsFileOpened(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                return true;
            }
            // Only documents already loaded in the session are checked; nothing is opened here.
            foreach (Inventor.Document openDoc in InventorContext.InventorApplication.Documents)
            {
                // The match is ordinal and ignores case, so "C:\Parts\A.ipt" matches
                // "c:\parts\a.ipt", but a relative path or a different separator never matches a
                // full file name.
                if (string.Equals(openDoc.FullFileName, filePath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The document is found in three steps: an empty path takes the active document, a
        /// non-empty path is searched among open documents, and anything still unresolved is
        /// opened. Visibility and the member or model state are applied afterwards to whichever
        /// document was found. Any failure outside the member step ends in a logged error and a
        /// null return, so callers must check for null.
        /// </summary>
        public static Inventor.Document FileName2Doc(this string filePath, string modelStateOrMemberName = "", bool openVisible = false)
        {
            try
            {
                Inventor.Document doc = null;

                if (string.IsNullOrEmpty(filePath))
                {
                    // Open Edit Document or Active Document
                    doc = InventorContext.InventorApplication.ActiveEditDocument;
                    // ActiveEditDocument is tried first so that a component being edited in place
                    // wins over the top-level document; ActiveDocument is the fallback.
                    if (doc == null)
                    {
                        doc = InventorContext.InventorApplication.ActiveDocument;
                    }
                }
                else
                {
                    // Search document
                    foreach (Inventor.Document openDoc in InventorContext.InventorApplication.Documents)
                    {
                        if (string.Equals(openDoc.FullFileName, filePath, StringComparison.OrdinalIgnoreCase))
                        {
                            doc = openDoc;
                            // The first case-insensitive match is used, mirroring the comparison
                            // in IsFileOpened.
                            break;
                        }
                    }
                }

                // If document is null, open it
                if (doc == null)
                {
                    // This also runs for an empty path when no document is active, in which case
                    // the empty path is handed to OpenWithOptions.
                    try
                    {
                        Inventor.NameValueMap openOptions = InventorContext.InventorApplication.TransientObjects.CreateNameValueMap();
                        // The options map is created empty, so the file opens with default
                        // options; openVisible decides whether the new document gets a window.
                        doc = InventorContext.InventorApplication.Documents.OpenWithOptions(filePath, openOptions, openVisible);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged here and rethrown, and the outer catch then logs it
                        // again and returns null, so one failed open produces two log entries.
                        LoggerService.Get("DocumentExtension").LogError(ex, "Failed to open file '{filePath}'", filePath);
                        throw;
                    }
                }

                // Check IsVisible
                if (openVisible && doc != null && !IsVisible(doc))
                {
                    doc.Views.Add();
                }

                // Activate Model State or Member
                if (doc != null && !string.IsNullOrEmpty(modelStateOrMemberName))
                {
                    try
                    {
                        if (doc.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
                        {
                            Inventor.PartComponentDefinition compDef = (doc as Inventor.PartDocument)?.ComponentDefinition;
                            if (compDef != null)
                            {
                                if (compDef.IsiPartFactory)
                                {
                                    // The row whose MemberName matches, ignoring case, becomes the
                                    // factory's DefaultRow; if no row matches, the default row
                                    // stays as it was.
                                    foreach (Inventor.iPartTableRow row in compDef.iPartFactory.TableRows)
                                    {
                                        if (string.Equals(row.MemberName, modelStateOrMemberName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            compDef.iPartFactory.DefaultRow = row;
                                            break;
                                        }
                                    }
                                }

                                // This runs even after an iPart row was matched, so a document
                                // that is both a factory and has model states can have both
                                // changed by one name.
                                if (compDef.IsModelStateFactory)
                                {
                                    // The state is looked up by its exact name through the
                                    // collection indexer; if that lookup throws for an unknown
                                    // name, the warning catch below handles it.
                                    Inventor.ModelState modelState = compDef.ModelStates[modelStateOrMemberName];
                                    if (modelState != null)
                                    {
                                        modelState.Activate();
                                    }
                                }
                            }
                        }
                        else if (doc.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
                        {
                            // The assembly branch repeats the part logic with the iAssembly
                            // factory and the assembly's model states; other document types, such
                            // as drawings, skip the member step.
                            Inventor.AssemblyComponentDefinition assyDef = (doc as Inventor.AssemblyDocument)?.ComponentDefinition;
                            if (assyDef != null)
                            {
                                if (assyDef.IsiAssemblyFactory)
                                {
                                    foreach (Inventor.iAssemblyTableRow row in assyDef.iAssemblyFactory.TableRows)
                                    {
                                        if (string.Equals(row.MemberName, modelStateOrMemberName, StringComparison.OrdinalIgnoreCase))
                                        {
                                            assyDef.iAssemblyFactory.DefaultRow = row;
                                            break;
                                        }
                                    }
                                }

                                if (assyDef.IsModelStateFactory)
                                {
                                    Inventor.ModelState modelState = assyDef.ModelStates[modelStateOrMemberName];
                                    if (modelState != null)
                                    {
                                        modelState.Activate();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Get("DocumentExtension").LogWarning(ex, "Failed to activate Model State or iMember '{ModelStateOrMember}' for document: {FilePath}", modelStateOrMemberName, filePath);
                    }
                }

                return doc;
            }
            catch (Exception ex)
            {
                LoggerService.Get("DocumentExtension").LogError(ex, "Exception while getting document: {FilePath}", filePath);
                return null;
            }
        }

        /// <summary>
        /// The document counts as visible when the same object reference is in VisibleDocuments;
        /// file names are not compared here.
        /// </summary>
        public static bool IsVisible(this Inventor.Document doc)
        {
            foreach (object visibleDoc in InventorContext.InventorApplication.Documents.VisibleDocuments)
            {
                if (visibleDoc == doc)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the active model state name only for parts and assemblies. A null document, any
        /// other document type, no active state, or any error gives null.
        /// </summary>
        public static string GetActiveModelStateName(this Inventor.Document doc)
        {
            try
            {
                if (doc == null)
                {
                    return null;
                }

                try
                {
                    if (doc.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
                    {
                        Inventor.PartComponentDefinition compDef = (doc as Inventor.PartDocument)?.ComponentDefinition;
                        if (compDef != null)
                        {
                            // ModelStates and ActiveModelState are reached late-bound through
                            // dynamic, so a missing member surfaces as a runtime exception rather
                            // than a build error.
                            dynamic modelStates = compDef.ModelStates;
                            dynamic activeMs = modelStates.ActiveModelState;
                            if (activeMs != null)
                            {
                                return activeMs.Name;
                            }
                        }
                    }
                    else if (doc.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
                    {
                        Inventor.AssemblyComponentDefinition assyDef = (doc as Inventor.AssemblyDocument)?.ComponentDefinition;
                        if (assyDef != null)
                        {
                            dynamic modelStates = assyDef.ModelStates;
                            dynamic activeMs = modelStates.ActiveModelState;
                            if (activeMs != null)
                            {
                                return activeMs.Name;
                            }
                        }
                    }
                }
                catch
                {
                    // This bare catch swallows errors from the model state lookup without logging,
                    // so the outer handler only logs errors raised outside it.
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                LoggerService.Get("DocumentExtension").LogError(ex, "Exception while getting active model state name");
                return null;
            }
        }

        /// <summary>
        /// Collects every model state name of a part or assembly in collection order, skipping null
        /// entries. A null document or another document type gives an empty list.
        /// </summary>
        public static List<string> GetAllModelStateNames(this Inventor.Document doc)
        {
            List<string> names = new List<string>();
            try
            {
                if (doc == null)
                {
                    return names;
                }

                if (doc.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
                {
                    Inventor.PartComponentDefinition compDef = (doc as Inventor.PartDocument)?.ComponentDefinition;
                    if (compDef != null)
                    {
                        // The definition is switched to dynamic, so the enumeration and the Name
                        // reads below are all resolved at run time.
                        dynamic definition = compDef;
                        dynamic modelStates = definition.ModelStates;
                        if (modelStates != null)
                        {
                            foreach (dynamic modelState in modelStates)
                            {
                                if (modelState != null)
                                {
                                    names.Add(modelState.Name);
                                }
                            }
                        }
                    }
                }
                else if (doc.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    Inventor.AssemblyComponentDefinition assyDef = (doc as Inventor.AssemblyDocument)?.ComponentDefinition;
                    if (assyDef != null)
                    {
                        dynamic definition = assyDef;
                        dynamic modelStates = definition.ModelStates;
                        if (modelStates != null)
                        {
                            foreach (dynamic modelState in modelStates)
                            {
                                if (modelState != null)
                                {
                                    names.Add(modelState.Name);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If enumeration fails partway, the names gathered so far are still returned
                // rather than an empty list.
                LoggerService.Get("DocumentExtension").LogError(ex, "Exception while getting all model state names");
            }
            return names;
        }

        /// <summary>
        /// Lists member names from the iPart or iAssembly factory table in row order. A document
        /// that is not a factory, or is neither a part nor an assembly, gives an empty list.
        /// </summary>
        public static List<string> GetAlliComponentMembers(this Inventor.Document doc)
        {
            List<string> names = new List<string>();
            try
            {
                if (doc == null)
                {
                    return names;
                }

                if (doc.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
                {
                    Inventor.PartComponentDefinition compDef = (doc as Inventor.PartDocument)?.ComponentDefinition;
                    if (compDef != null && compDef.IsiPartFactory)
                    {
                        foreach (Inventor.iPartTableRow row in compDef.iPartFactory.TableRows)
                        {
                            // Row names are added as they are, so duplicates or null names in the
                            // table would pass through to the caller.
                            names.Add(row.MemberName);
                        }
                    }
                }
                else if (doc.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    Inventor.AssemblyComponentDefinition assyDef = (doc as Inventor.AssemblyDocument)?.ComponentDefinition;
                    if (assyDef != null && assyDef.IsiAssemblyFactory)
                    {
                        foreach (Inventor.iAssemblyTableRow row in assyDef.iAssemblyFactory.TableRows)
                        {
                            names.Add(row.MemberName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerService.Get("DocumentExtension").LogError(ex, "Exception while getting all model state names");
            }
            return names;
        }

        /// <summary>
        /// Exports through a translator add-in found by class id. Options are only filled in for
        /// drawings; parts, assemblies and other types export with an empty option map.
        /// </summary>
        public static bool ExportAsPDF(Inventor.Application InvApp, Inventor.Document doc, string outputPdfPath, Dictionary<string, string> optionsDict)
        {
            try
            {
                Inventor.ApplicationAddIns addins = InvApp.ApplicationAddIns;
                Inventor.TranslatorAddIn pdfExporter = null;

                foreach (Inventor.ApplicationAddIn addin in addins)
                {
                    // The translator is picked by this fixed ClassIdString. If no loaded add-in
                    // matches, false is returned before any context or medium is created.
                    if (addin.ClassIdString == "{0AC6FD96-2F4D-42CE-8BE0-8AEA580399E4}")
                    {
                        pdfExporter = addin as Inventor.TranslatorAddIn;
                        break;
                    }
                }

                if (pdfExporter == null)
                {
                    return false;
                }

                Inventor.TranslationContext translationContext = InvApp.TransientObjects.CreateTranslationContext();
                // The context, option map and data medium are the three arguments SaveCopyAs
                // needs; the medium carries the target path.
                translationContext.Type = Inventor.IOMechanismEnum.kFileBrowseIOMechanism;

                Inventor.NameValueMap pdfOptions = InvApp.TransientObjects.CreateNameValueMap();
                Inventor.DataMedium pdfDataMedium = InvApp.TransientObjects.CreateDataMedium();
                pdfDataMedium.FileName = outputPdfPath;

                if (doc.DocumentType == Inventor.DocumentTypeEnum.kDrawingDocumentObject)
                {
                    // A null dictionary gets the defaults in the else branch, but an empty
                    // dictionary sets no options at all, so the translator's own defaults apply.
                    if (optionsDict != null)
                    {
                        foreach (var kvp in optionsDict)
                        {
                            // Known keys are converted to typed values, and a value that fails to
                            // parse is dropped silently. For example, Vector_Resolution "400" is
                            // set as the integer 400, while "high" sets nothing. Unknown keys are
                            // passed through as strings.
                            switch (kvp.Key)
                            {
                                case "All_Color_AS_Black":
                                    if (bool.TryParse(kvp.Value, out bool allColorAsBlack)) pdfOptions.set_Value(kvp.Key, allColorAsBlack);
                                    break;
                                case "Remove_Line_Weights":
                                    if (bool.TryParse(kvp.Value, out bool removeLineWeights)) pdfOptions.set_Value(kvp.Key, removeLineWeights);
                                    break;
                                case "Vector_Resolution":
                                    if (int.TryParse(kvp.Value, out int vectorResolution)) pdfOptions.set_Value(kvp.Key, vectorResolution);
                                    break;
                                case "Sheet_Range":
                                    // Sheet_Range accepts "All", "Current" or "Select" in any
                                    // case; any other value leaves the range unset.
                                    if (string.Equals(kvp.Value, "All", StringComparison.OrdinalIgnoreCase))
                                    {
                                        pdfOptions.set_Value(kvp.Key, Inventor.PrintRangeEnum.kPrintAllSheets);
                                    }
                                    else if (string.Equals(kvp.Value, "Current", StringComparison.OrdinalIgnoreCase))
                                    {
                                        pdfOptions.set_Value(kvp.Key, Inventor.PrintRangeEnum.kPrintCurrentSheet);
                                    }
                                    else if (string.Equals(kvp.Value, "Select", StringComparison.OrdinalIgnoreCase))
                                    {
                                        pdfOptions.set_Value(kvp.Key, Inventor.PrintRangeEnum.kPrintSheetRange);

                                        // Custom begin/end values that the caller provided are
                                        // applied by their own case below
                                    }
                                    break;
                                case "Custom_Begin_Sheet":
                                case "Custom_End_Sheet":
                                    // Both sheet bounds share this parsing. Dictionary order does
                                    // not matter, because each key writes only its own entry.
                                    if (int.TryParse(kvp.Value, out int sheet)) pdfOptions.set_Value(kvp.Key, sheet);
                                    break;
                                default:
                                    pdfOptions.set_Value(kvp.Key, kvp.Value);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Default settings
                        pdfOptions.set_Value("All_Color_AS_Black", false);
                        pdfOptions.set_Value("Remove_Line_Weights", false);
                        pdfOptions.set_Value("Vector_Resolution", 400);
                        pdfOptions.set_Value("Sheet_Range", Inventor.PrintRangeEnum.kPrintAllSheets);
                    }
                }

                // The export writes to pdfDataMedium.FileName, which is outputPdfPath.
                pdfExporter.SaveCopyAs(doc, translationContext, pdfOptions, pdfDataMedium);

                // Success is judged by whether a file exists at the path afterwards, so a file
                // already present there before the call also yields true.
                return System.IO.File.Exists(outputPdfPath);
            }
            catch (Exception ex)
            {
                LoggerService.Get("DocumentTools").LogError(ex, "Exception while exporting document as PDF");
                return false;
            }
        }

        /// <summary>
        /// Renders the given view to a file at the requested pixel size. A null view gives false
        /// without creating an option map.
        /// </summary>
        public static bool ExportViewAsImage(Inventor.Application InvApp, Inventor.View targetView, string outputImagePath, int width, int height, bool transparentBackground)
        {
            try
            {
                if (targetView == null)
                {
                    return false;
                }

                Inventor.NameValueMap options = InvApp.TransientObjects.CreateNameValueMap();
                // Transparency is the only option passed to the render call.
                options.Add("TransparentBackground", transparentBackground);
                targetView.SaveAsBitmapWithOptions(outputImagePath, width, height, options);

                // As with the PDF export, success means a file exists at outputImagePath once the
                // call returns.
                return System.IO.File.Exists(outputImagePath);
            }
            catch (Exception ex)
            {
                LoggerService.Get("DocumentTools").LogError(ex, "Exception while exporting view as image");
                return false;
            }
        }

        /// <summary>
        /// Reveals each object in the "Model" browser pane by expanding its ancestors, then selects
        /// all of them in the document. objectsToSelect must not be null, because it is both
        /// enumerated and passed to SelectMultiple.
        /// </summary>
        public static void ExpandBrowserAndSelectItems(Inventor.Document doc, Inventor.ObjectCollection objectsToSelect)
        {
            if (doc == null)
            {
                return;
            }

            Inventor.BrowserPane browserPane = doc.BrowserPanes["Model"];
            if (browserPane != null)
            {
                // The pane is activated first so that the expanded nodes are in the pane being
                // shown.
                browserPane.Activate();

                foreach (object item in objectsToSelect)
                {
                    Inventor.BrowserNode node = null;
                    try
                    {
                        // An object with no node in this pane throws here; it is treated as no
                        // node and simply not expanded.
                        node = browserPane.GetBrowserNodeFromObject(item);
                    }
                    catch
                    {
                        node = null;
                    }

                    if (node != null)
                    {
                        ExpandToBrowserNode(node);
                    }
                }
            }

            // Selection runs even when the pane lookup gave null, so objects are still selected
            // without the browser being expanded.
            doc.SelectSet.SelectMultiple(objectsToSelect);
        }

        /// <summary>
        /// Walks up through Parent and stops at the first parent that is not a BrowserNode, such as
        /// the pane itself. Each collapsed ancestor is expanded, but the node itself is not. For a
        /// node three levels deep, its parent and grandparent end up expanded.
        /// </summary>
        public static void ExpandToBrowserNode(Inventor.BrowserNode node)
        {
            object parent = node.Parent;
            while (parent is Inventor.BrowserNode parentNode)
            {
                // Nodes that are already open are left untouched, so only collapsed ancestors are
                // changed.
                if (parentNode.Expanded == false)
                {
                    parentNode.Expanded = true;
                }
                parent = parentNode.Parent;
            }
        }
    }
}
