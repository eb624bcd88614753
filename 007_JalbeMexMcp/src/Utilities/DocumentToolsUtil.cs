using System;
using System.Collections.Generic;
using JalbeMex.McpFramework;
using Inventor;
using Microsoft.Extensions.Logging;

namespace JalbeMex.Mcp.Utilities;

public static class DocumentToolsUtil
{
    /// <summary>
    /// Extension method to get the name of the active model state for a document.
    /// </summary>
    /// <param name="doc">The Inventor document.</param>
    /// <returns>The name of the active model state, or null if not applicable.</returns>
    public static string? GetActiveModelStateName(this Document doc)
    {
        var logger = LoggerService.Get("DocumentToolsUtil");
        try
        {
            if (doc == null)
            {
                return null;
            }

            // Check document type
            try
            {
                if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                {
                    var partDoc = doc as PartDocument;
                    var partCompDef = partDoc?.ComponentDefinition;

                    if (partCompDef != null)
                    {
                        // Check if active model state is not null (IsModelStateDoc)
                        dynamic partModelStates = partCompDef.ModelStates;
                        dynamic? activeModelState = partModelStates.ActiveModelState;

                        if (activeModelState != null)
                        {
                            // Return model state name
                            return (string)activeModelState.Name;
                        }
                    }
                }
                else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    var asmDoc = doc as AssemblyDocument;
                    var asmCompDef = asmDoc?.ComponentDefinition;

                    if (asmCompDef != null)
                    {
                        // Check if active model state is not null (IsModelStateDoc)
                        dynamic asmModelStates = asmCompDef.ModelStates;
                        dynamic? activeModelState = asmModelStates.ActiveModelState;

                        if (activeModelState != null)
                        {
                            // Return model state name
                            return (string)activeModelState.Name;
                        }
                    }
                }
            }
            catch
            {
                return null;
            }

            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Exception while getting active model state name");
            return null;
        }
    }

    /// <summary>
    /// Extension method to get all model state names from a document.
    /// </summary>
    /// <param name="doc">The Inventor document.</param>
    /// <returns>A list of model state names.</returns>
    public static List<string> GetAllModelStateNames(this Document doc)
    {
        var logger = LoggerService.Get("DocumentToolsUtil");
        List<string> names = new List<string>();
        try
        {
            if (doc == null)
            {
                return names;
            }

            // Check if document is part or assembly
            if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                var partDoc = doc as PartDocument;
                var partCompDef = partDoc?.ComponentDefinition;

                if (partCompDef != null)
                {
                    // Check if model states exist
                    dynamic dynPart = partCompDef;
                    dynamic? modelStates = dynPart.ModelStates;

                    if (modelStates != null)
                    {
                        // Iterate through model states
                        foreach (dynamic modelState in modelStates)
                        {
                            if (modelState != null)
                            {
                                names.Add((string)modelState.Name);
                            }
                        }
                    }
                }
            }
            else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                var asmDoc = doc as AssemblyDocument;
                var asmCompDef = asmDoc?.ComponentDefinition;

                if (asmCompDef != null)
                {
                    // Check if model states exist
                    dynamic dynAsm = asmCompDef;
                    dynamic? modelStates = dynAsm.ModelStates;

                    if (modelStates != null)
                    {
                        // Iterate through model states
                        foreach (dynamic modelState in modelStates)
                        {
                            if (modelState != null)
                            {
                                names.Add((string)modelState.Name);
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Exception while getting all model state names");
        }

        return names;
    }

    /// <summary>
    /// Extension method to get all iComponent member names from a document.
    /// </summary>
    /// <param name="doc">The Inventor document.</param>
    /// <returns>A list of iComponent member names.</returns>
    public static List<string> GetAlliComponentMembers(this Document doc)
    {
        var logger = LoggerService.Get("DocumentToolsUtil");
        List<string> memberNames = new List<string>();
        try
        {
            if (doc == null)
            {
                return memberNames;
            }

            // Check if document is part or assembly
            if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                var partDoc = doc as PartDocument;
                var partCompDef = partDoc?.ComponentDefinition;

                if (partCompDef != null && partCompDef.IsiPartFactory)
                {
                    // Iterate through iPartFactory table rows
                    foreach (iPartTableRow row in partCompDef.iPartFactory.TableRows)
                    {
                        memberNames.Add(row.MemberName);
                    }
                }
            }
            else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                var asmDoc = doc as AssemblyDocument;
                var asmCompDef = asmDoc?.ComponentDefinition;

                if (asmCompDef != null && asmCompDef.IsiAssemblyFactory)
                {
                    // Iterate through iAssemblyFactory table rows
                    foreach (iAssemblyTableRow row in asmCompDef.iAssemblyFactory.TableRows)
                    {
                        memberNames.Add(row.MemberName);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Exception while getting all iComponent member names");
        }

        return memberNames;
    }

    /// <summary>
    /// Prints a drawing to a file through its print manager, applying the recognised option keys.
    /// Unknown keys are ignored. Unlike ExportAsPDF, exceptions are not caught here; they reach the
    /// caller's handler.
    /// </summary>
    private static bool PrintToPDF(DrawingDocument drawingDoc, string outputPdfPath, Dictionary<string, string> optionsDict)
    {
        DrawingPrintManager? printManager = (DrawingPrintManager)drawingDoc.PrintManager;
        // Print the drawing to PDF
        // Set print options before outputting
        // Set print options based on provided dictionary
        bool printExcludedSheets = false;
        foreach (var option in optionsDict)
        {
            switch (option.Key)
            {
                // Keys are matched case-sensitively, so "All_Color_as_Black" is ignored here even
                // though the add-in path accepts it. A Sheet_Range value other than All, Current
                // or Select leaves the print manager's current range as it was.
                case "All_Color_AS_Black":
                    // Boolean string (true/false)
                    if (bool.TryParse(option.Value, out bool allColorAsBlack))
                        printManager.AllColorsAsBlack = allColorAsBlack;
                    break;

                case "Remove_Line_Weights":
                    // Boolean string (true/false)
                    if (bool.TryParse(option.Value, out bool removeLineWeights))
                        printManager.RemoveLineWeights = removeLineWeights;
                    break;

                case "Sheet_Range":
                    // Enum string (All, Current, Select)
                    if (string.Equals(option.Value, "All", StringComparison.OrdinalIgnoreCase))
                        printManager.PrintRange = PrintRangeEnum.kPrintAllSheets;
                    else if (string.Equals(option.Value, "Current", StringComparison.OrdinalIgnoreCase))
                        printManager.PrintRange = PrintRangeEnum.kPrintCurrentSheet;
                    else if (string.Equals(option.Value, "Select", StringComparison.OrdinalIgnoreCase))
                    {
                        printManager.PrintRange = PrintRangeEnum.kPrintSheetRange;
                        // For range, expect optionsDict to have "Custom_Begin_Sheet" and "Custom_End_Sheet"
                        int start = 1;
                        // The range defaults to the whole drawing: sheet 1 to Sheets.Count, for
                        // example 1 to 5 for a five-sheet drawing. Either bound is replaced only
                        // when its key is present and parses as an integer, and no check keeps
                        // start at or below end.
                        int end = drawingDoc.Sheets.Count;
                        if (optionsDict.TryGetValue("Custom_Begin_Sheet", out string? startStr) && int.TryParse(startStr, out int parsedStart))
                            start = parsedStart;
                        if (optionsDict.TryGetValue("Custom_End_Sheet", out string? endStr) && int.TryParse(endStr, out int parsedEnd))
                            end = parsedEnd;
                        printManager.SetSheetRange(start, end);
                    }
                    break;

                // The print manager path has no vector resolution setting, so the key is only
                // logged and never applied here.
                case "Vector_Resolution":
                    // Vector Resolution is not supported when print excluded sheets is set.
                    LoggerService.Get("DocumentToolsUtil").LogWarning("Vector_Resolution is not supported when Print_Excluded_Sheets is set and will be ignored.");
                    break;

                case "Print_Excluded_Sheets":
                    // Boolean string (true/false)
                    // Special handling for printExcludedSheets after switch
                    bool.TryParse(option.Value, out printExcludedSheets);
                    break;

                default:
                    // Unknown option key, ignore
                    break;
            }
        }
        // PrintExcludedSheets is applied after the loop so the final PrintRange is known whatever
        // order the keys arrive in. With the current-sheet range it is left untouched, and a
        // parsed true is then silently dropped.
        if (printManager.PrintRange != PrintRangeEnum.kPrintCurrentSheet)
        {
            // Only applicable when printing all or range of sheets
            printManager.PrintExcludedSheets = printExcludedSheets;
        }

        printManager.PrintToFile(outputPdfPath);

        // Success is judged only by the file existing afterwards. A file already at that path from
        // an earlier run also counts as success.
        return System.IO.File.Exists(outputPdfPath);
    }

    /// <summary>
    /// Exports a PDF from an Inventor document using PDF export add-in with default options.
    /// </summary>
    /// <param name="doc">The Document to export.</param>
    /// <param name="outputPdfPath">The output PDF file path.</param>
    /// <returns>True on success, false on failure.</returns>
    public static bool ExportAsPDF(global::Inventor.Application InvApp, Document doc, string outputPdfPath, Dictionary<string, string>? optionsDict)
    {
        try
        {
            if (optionsDict != null && optionsDict.ContainsKey("Print_Excluded_Sheets"))
            {
                //this is not supported by the Transient Object, since it defaults to excluded sheets from print manager.
                if (doc is DrawingDocument drawingDoc)
                {
                    // Print_Excluded_Sheets can only be honoured through the drawing print
                    // manager, so a drawing with this key skips the translator add-in entirely.
                    // For any other document type the key stays in the map and falls through to
                    // the add-in path below.
                    return PrintToPDF(drawingDoc, outputPdfPath, optionsDict);
                }
            }
            // Get the PDF export add-in by its ClassId
            var addIns = InvApp.ApplicationAddIns;
            TranslatorAddIn? pdfAddIn = null;
            foreach (ApplicationAddIn addIn in addIns)
            {
                // {0AC6FD96-2F4D-42CE-8BE0-8AEA580399E4} is the ClassId for PDF export
                if (addIn.ClassIdString == "{0AC6FD96-2F4D-42CE-8BE0-8AEA580399E4}")
                {
                    pdfAddIn = addIn as TranslatorAddIn;
                    break;
                }
            }

            if (pdfAddIn == null)
            {
                return false;
            }

            // Create translation context
            TranslationContext context = InvApp.TransientObjects.CreateTranslationContext();
            // The translation context uses the file-browse mechanism, with the target path carried
            // by the DataMedium.
            context.Type = IOMechanismEnum.kFileBrowseIOMechanism;

            // Create options (NameValueMap)
            global::Inventor.NameValueMap options = InvApp.TransientObjects.CreateNameValueMap();

            // Create DataMedium for output file
            global::Inventor.DataMedium dataMedium = InvApp.TransientObjects.CreateDataMedium();

            dataMedium.FileName = outputPdfPath;

            // Set export options for drawing
            if (doc.DocumentType == DocumentTypeEnum.kDrawingDocumentObject)
            {
                if (optionsDict != null)
                {
                    foreach (var kvp in optionsDict)
                    {
                        switch (kvp.Key)
                        {
                            // Both spellings map to the same parse, but each value is stored under
                            // the key exactly as the caller sent it.
                            case "All_Color_as_Black":
                            case "All_Color_AS_Black":
                                if (bool.TryParse(kvp.Value, out bool allColorBlack))
                                    options.Value[kvp.Key] = allColorBlack;
                                break;

                            case "Remove_Line_Weights":
                                if (bool.TryParse(kvp.Value, out bool removeLineWeights))
                                    options.Value[kvp.Key] = removeLineWeights;
                                break;

                            case "Vector_Resolution":
                                if (int.TryParse(kvp.Value, out int vectorResolution))
                                    options.Value[kvp.Key] = vectorResolution;
                                break;

                            // A value other than All, Current or Select writes no Sheet_Range
                            // entry.
                            case "Sheet_Range":
                                if (string.Equals(kvp.Value, "All", StringComparison.OrdinalIgnoreCase))
                                    options.Value[kvp.Key] = PrintRangeEnum.kPrintAllSheets;
                                else if (string.Equals(kvp.Value, "Current", StringComparison.OrdinalIgnoreCase))
                                    options.Value[kvp.Key] = PrintRangeEnum.kPrintCurrentSheet;
                                else if (string.Equals(kvp.Value, "Select", StringComparison.OrdinalIgnoreCase))
                                {
                                    options.Value[kvp.Key] = PrintRangeEnum.kPrintSheetRange;
                                    // For range, expect optionsDict to have "Custom_Begin_Sheet" and "Custom_End_Sheet",
                                    // which their own case below stores as integers
                                }
                                break;

                            // Sheet bounds are stored as integers whatever order the keys arrive in.
                            case "Custom_Begin_Sheet":
                            case "Custom_End_Sheet":
                                if (int.TryParse(kvp.Value, out int sheetBound))
                                    options.Value[kvp.Key] = sheetBound;
                                break;

                            // Unrecognised keys are passed to the add-in as raw strings without
                            // validation.
                            default:
                                // Try to set as a value if it matches a known option
                                options.Value[kvp.Key] = kvp.Value;
                                break;
                        }
                    }
                }
                else
                {
                    // Default options if none provided
                    options.Value["All_Color_AS_Black"] = false;
                    options.Value["Remove_Line_Weights"] = false;
                    options.Value["Vector_Resolution"] = 400;
                    options.Value["Sheet_Range"] = PrintRangeEnum.kPrintAllSheets;
                }
            }

            // Save the document as PDF
            pdfAddIn.SaveCopyAs(doc, context, options, dataMedium);

            // Check if file was created
            return System.IO.File.Exists(outputPdfPath);
        }
        catch (Exception ex)
        {
            LoggerService.Get("DocumentToolsUtil").LogError(ex, "Exception while exporting document as PDF");
            return false;
        }
    }



    /// <summary>
    /// A null view, or a background colour string that does not parse, returns false before
    /// anything is written.
    /// </summary>
    public static bool ExportViewAsImage(global::Inventor.Application InvApp, global::Inventor.View targetView, string outputImagePath, int width, int height, bool transparentBackground, string topBackgroundColorRgb = "", string bottomBackgroundColorRgb = "")
    {
        try
        {
            if (targetView == null)
            {
                return false;
            }
            global::Inventor.NameValueMap exportOptions = InvApp.TransientObjects.CreateNameValueMap();
            exportOptions.Add("TransparentBackground", transparentBackground);

            // Background colours are only read for an opaque export. The bottom colour is only
            // considered when a top colour was given, so a bottom colour on its own is ignored.
            if (!transparentBackground)
            {
                if (!string.IsNullOrWhiteSpace(topBackgroundColorRgb))
                {
                    var topColor = StringToColor(InvApp, topBackgroundColorRgb);
                    if (topColor == null)
                    {
                        LoggerService.Get("DocumentToolsUtil").LogError($"Unable to parse topBackgroundColor '{topBackgroundColorRgb}'. Use the RGB string as RGB(255,255,255).");
                        return false;
                    }
                    exportOptions.Add("TopBackgroundColor", topColor);

                    if (!string.IsNullOrWhiteSpace(bottomBackgroundColorRgb))
                    {
                        var bottomColor = StringToColor(InvApp, bottomBackgroundColorRgb);
                        if (bottomColor == null)
                        {
                            LoggerService.Get("DocumentToolsUtil").LogError($"Unable to parse bottomBackgroundColor '{bottomBackgroundColorRgb}'. Use the RGB string as RGB(255,255,255).");
                            return false;
                        }
                        exportOptions.Add("BottomBackgroundColor", bottomColor);
                    }
                }
            }

            // Width and height are passed through to the camera without any range check.
            targetView.Camera.SaveAsBitmapWithOptions(outputImagePath, width, height, exportOptions);

            return System.IO.File.Exists(outputImagePath);
        }
        catch (Exception ex)
        {
            LoggerService.Get("DocumentToolsUtil").LogError(ex, "Exception while exporting view as image");
            return false;
        }
    }

    /// <summary>
    /// Expands the browser tree and selects the specified objects.
    /// </summary>
    /// <param name="doc">The Inventor document.</param>
    /// <param name="objectsToSelect">The collection of objects to expand to and select.</param>
    public static void ExpandBrowserAndSelectItems(Document doc, ObjectCollection objectsToSelect)
    {
        if (doc == null)
        {
            return;
        }

        // Activate the browser pane and expand to the items
        BrowserPane browserPane = doc.BrowserPanes["Model"];
        if (browserPane != null)
        {
            browserPane.Activate();

            // Expand nodes for each object
            foreach (object obj in objectsToSelect)
            {
                BrowserNode? node = null;
                // Objects without a browser node are skipped for expansion, but they are still
                // passed to the selection below.
                try
                {
                    node = browserPane.GetBrowserNodeFromObject(obj);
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

        // Select the objects
        doc.SelectSet.SelectMultiple(objectsToSelect);
    }

    /// <summary>
    /// Expands all parent nodes in the browser tree to make the specified node visible.
    /// </summary>
    /// <param name="node">The browser node to expand to.</param>
    public static void ExpandToBrowserNode(BrowserNode node)
    {
        // Walks upward until the parent is no longer a BrowserNode, expanding only collapsed
        // ancestors. The node itself is never expanded.
        object? parent = node.Parent;
        while (parent is BrowserNode parentNode)
        {
            if (!parentNode.Expanded)
            {
                parentNode.Expanded = true;
            }
            parent = parentNode.Parent;
        }
    }

    /// <summary>
    /// Accepts "RGB(r,g,b)" in any letter case with optional surrounding whitespace, for example
    /// "rgb(255, 128, 0)". Integers are parsed with the invariant culture; any other format returns
    /// null.
    /// </summary>
    private static Color? StringToColor(global::Inventor.Application? invApp, string? value)
    {
        if (invApp == null || string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        try
        {
            string trimmed = value.Trim();

            // RGB(r,g,b)
            if (trimmed.StartsWith("RGB", StringComparison.OrdinalIgnoreCase))
            {
                int open = trimmed.IndexOf('(');
                int close = trimmed.IndexOf(')');
                if (open >= 0 && close > open)
                {
                    var content = trimmed.Substring(open + 1, close - open - 1);
                    var parts = content.Split(',');
                    if (parts.Length == 3 &&
                        int.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int r) &&
                        int.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int g) &&
                        int.TryParse(parts[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int b))
                    {
                        // Each channel is cast to a byte without a range check, so out-of-range
                        // values wrap around. For example 256 becomes 0 and -1 becomes 255.
                        return invApp.TransientObjects.CreateColor((byte)r, (byte)g, (byte)b);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get("DocumentToolsUtil").LogError(ex, "Failed to parse color '{value}'", value);
        }

        return null;
    }
}
