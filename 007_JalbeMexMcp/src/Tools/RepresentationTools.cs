/*
 * Exposes MCP tools that read and change Inventor representations: model states, positional and
 * design view representations, the sheet metal folded or flat view, iPart and iAssembly member
 * tables, and drawing sheets. Each public tool gets a document from a path or from the active
 * document and branches on its document type. It then hands off to private helpers that either
 * fill a result model or return a success flag with a message. Read tools run through
 * InventorContext.Invoke. Write tools run through InventorContext.InvokeTransaction and pair each
 * result with an ETxnStatus: Commit on success, Error on rejected input, and Rollback when an
 * exception escapes. Helpers catch many per-item failures, so one unreadable row or representation
 * does not abort a whole listing.
 */
using JalbeMex.McpDefinition;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using InvMcpDefinition.Models;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.Json;

using PartComponentDefinition = Inventor.PartComponentDefinition;
using AssemblyComponentDefinition = Inventor.AssemblyComponentDefinition;
using ComponentDefinition = Inventor.ComponentDefinition;
using Document = Inventor.Document;
using PartDocument = Inventor.PartDocument;
using AssemblyDocument = Inventor.AssemblyDocument;
using DrawingDocument = Inventor.DrawingDocument;
using Sheet = Inventor.Sheet;
using DocumentTypeEnum = Inventor.DocumentTypeEnum;
using MemberEditScopeEnum = Inventor.MemberEditScopeEnum;
using ModelStateTypeEnum = Inventor.ModelStateTypeEnum;
using ModelStateMemberGenerationStatusEnum = Inventor.ModelStateMemberGenerationStatusEnum;
using DrawingSheetSizeEnum = Inventor.DrawingSheetSizeEnum;
using PageOrientationTypeEnum = Inventor.PageOrientationTypeEnum;
using ModelStates = Inventor.ModelStates;
using ModelState = Inventor.ModelState;
using ModelStateTableRows = Inventor.ModelStateTableRows;
using ModelStateTableColumns = Inventor.ModelStateTableColumns;
using ModelStateTableRow = Inventor.ModelStateTableRow;
using ModelStateTableColumn = Inventor.ModelStateTableColumn;
using ModelStateTableCell = Inventor.ModelStateTableCell;
using RepresentationsManager = Inventor.RepresentationsManager;
using PositionalRepresentation = Inventor.PositionalRepresentation;
using PositionalRepresentations = Inventor.PositionalRepresentations;
using DesignViewRepresentation = Inventor.DesignViewRepresentation;
using DesignViewRepresentations = Inventor.DesignViewRepresentations;
using iPartFactory = Inventor.iPartFactory;
using iPartTableRows = Inventor.iPartTableRows;
using iPartTableColumns = Inventor.iPartTableColumns;
using iPartTableRow = Inventor.iPartTableRow;
using iPartTableColumn = Inventor.iPartTableColumn;
using iPartTableCell = Inventor.iPartTableCell;
using iAssemblyFactory = Inventor.iAssemblyFactory;
using iAssemblyTableRows = Inventor.iAssemblyTableRows;
using iAssemblyTableColumns = Inventor.iAssemblyTableColumns;
using iAssemblyTableRow = Inventor.iAssemblyTableRow;
using iAssemblyTableColumn = Inventor.iAssemblyTableColumn;
using iAssemblyTableCell = Inventor.iAssemblyTableCell;
using SheetMetalComponentDefinition = Inventor.SheetMetalComponentDefinition;
using FlatPattern = Inventor.FlatPattern;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Provides methods for getting and manipulating representations (Model States, Positional Reps, Design Views) in Inventor documents.
/// </summary>
[McpServerToolType]
internal sealed class RepresentationTools
{
    /// <summary>
    /// Read-only tool that builds one Representations object for a part or assembly and returns it
    /// with a short count message. Parts contribute model states, design views, factory and member
    /// flags, and the sheet metal state. Assemblies contribute model states, positional
    /// representations, design views, and factory and member flags. Drawings and any other document
    /// type are refused with Success false. Exceptions not caught by an inner block reach the outer
    /// catch, which logs them and returns Success false with no data.
    /// </summary>
    [McpServerTool(Name = "get_representations")]
    [Description(
        """
        Gets all available representations from an Inventor part or assembly document.

        FOR PARTS:
        • Model States: Different configurations with suppressed features, changed parameters, or member selections.
        • Design View Representations: Saved visual states including visibility, colors, transparency.
        • Sheet Metal State: For sheet metal parts, includes folded/flat pattern state and HasFlatPattern.

        FOR ASSEMBLIES:
        • Model States: Assembly-level configurations. When a model state references another model state's BOM (BOM Reference), bomReferenceParentName is set to the parent model state name.
        • Positional Representations: Different positions/orientations of components (e.g., drawer open vs closed).
        • Design View Representations: Saved visual states.

        FACTORY/MEMBER INFO:
        • isFactory: True if this is a factory document (defines variations)
        • isMember: True if this is a member document (instance of a factory variation)
        • factoryType: 'iPart', 'iAssembly', 'ModelState', or empty

        USAGE:
        • get_representations() - Get all representations from active document
        • get_representations(filePath: 'C:\Parts\Part.ipt') - Get representations from specific file
        """
    )]
    public static Result<Representations> GetRepresentations(
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "")
    {
        // The value returned by the lambda becomes the tool's return value. invApp is not used in
        // the body, because the document is resolved through DocumentUtil and every later call
        // goes through that document object.
        return InventorContext.Invoke<Result<Representations>>((invApp) =>
        {
            try
            {
                // Starts with empty collections. The Get* helpers below append to them, and the
                // message counts and the summary are computed from them only after the type branch
                // has finished.
                var result = new Representations();

                // An empty filePath selects the active document, which is why the error message
                // below names either the missing active document or the missing path. A null
                // result means nothing could be resolved, and the tool stops before touching any
                // representation.
                Document? doc = DocumentUtil.FileName2Doc(filePath);
                if (doc == null)
                {
                    var message = string.IsNullOrEmpty(filePath) ? "No active document found" : $"Document not found: {filePath}";
                    return new Result<Representations> { Success = false, Message = message, Data = null };
                }

                // The path and type are recorded before the type check, but on the refused-type
                // path the result object is dropped and Data is null, so callers never see these
                // two fields for a drawing.
                result.DocumentPath = doc.FullFileName;
                // DocumentType is stored as its enum member name, for example kPartDocumentObject
                // or kAssemblyDocumentObject, not as a friendly label.
                result.DocumentType = doc.DocumentType.ToString();

                // Parts are the only branch that can report sheet metal state, because only a
                // part's component definition can be a SheetMetalComponentDefinition.
                if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                {
                    var partDoc = doc as PartDocument;
                    // The component definition may be a plain part definition or a sheet metal
                    // one. The sheet metal cast further down tests this same object, so no second
                    // lookup is needed.
                    var compDef = partDoc?.ComponentDefinition;
                    if (compDef != null)
                    {
                        // Called without a local try because GetModelStates catches and logs its
                        // own enumeration failures. A document whose model states cannot be read
                        // still returns design views and flags.
                        GetModelStates(compDef.ModelStates, result.ModelStates);

                        // RepresentationsManager access is guarded on its own. A failure here
                        // leaves DesignViewRepresentations empty while the factory flags and the
                        // sheet metal state below are still filled in.
                        try
                        {
                            var repsMgr = compDef.RepresentationsManager;
                            if (repsMgr != null)
                            {
                                GetDesignViewRepresentations(repsMgr, result.DesignViewRepresentations);
                            }
                        }
                        catch { }

                        // A part counts as a factory when it is an iPart factory or a model state
                        // factory, and the same either-or rule sets IsMember. When both factory
                        // flags are true, iPart wins in FactoryType because it is tested first.
                        // For a document that is only a member, FactoryType is not assigned here.
                        result.IsFactory = compDef.IsiPartFactory || compDef.IsModelStateFactory;
                        result.IsMember = compDef.IsiPartMember || compDef.IsModelStateMember;

                        if (compDef.IsiPartFactory)
                            result.FactoryType = "iPart";
                        else if (compDef.IsModelStateFactory)
                            result.FactoryType = "ModelState";

                        // The sheet metal block has its own guard, so a failure inside it does not
                        // discard the model state and design view data already collected.
                        // IsSheetMetal keeps whatever was assigned before the throw.
                        try
                        {
                            var smCompDef = compDef as SheetMetalComponentDefinition;
                            if (smCompDef != null)
                            {
                                result.IsSheetMetal = true;
                                result.HasFlatPattern = smCompDef.HasFlatPattern;

                                try
                                {
                                    // partDoc is known to be non-null here, because smCompDef was
                                    // obtained from its ComponentDefinition, hence the
                                    // null-forgiving operator.
                                    var activatedObject = partDoc!.ActivatedObject;
                                    // The flat pattern counts as active only when the document's
                                    // ActivatedObject is the very same object as the FlatPattern,
                                    // compared as object references. A part with no flat pattern,
                                    // or with anything else activated, reports Folded.
                                    if (smCompDef.FlatPattern != null && activatedObject == (object)smCompDef.FlatPattern)
                                        result.SheetMetalActiveState = "FlatPattern";
                                    else
                                        result.SheetMetalActiveState = "Folded";
                                }
                                catch
                                {
                                    // If reading ActivatedObject throws, the state falls back to
                                    // Folded rather than staying unset. This means the count
                                    // message and summary always have a value to print for sheet
                                    // metal parts.
                                    result.SheetMetalActiveState = "Folded";
                                }
                            }
                            else
                            {
                                // Set explicitly so plain parts report false rather than leaving
                                // the nullable flag unset. Assemblies never reach this line and
                                // keep it unset.
                                result.IsSheetMetal = false;
                            }
                        }
                        catch { }
                    }
                }
                else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    // Assemblies add positional representations but have no sheet metal step, so
                    // IsSheetMetal stays at its default and both the message and the summary skip
                    // it.
                    var asmDoc = doc as AssemblyDocument;
                    var compDef = asmDoc?.ComponentDefinition;
                    if (compDef != null)
                    {
                        // Assembly model states go through the same helper as part model states.
                        // They include any substitute or BOM-referencing states, which
                        // ObjectInfoUtil describes per entry.
                        GetModelStates(compDef.ModelStates, result.ModelStates);

                        try
                        {
                            var repsMgr = compDef.RepresentationsManager;
                            if (repsMgr != null)
                            {
                                // Positional representations are read before design views. Both
                                // calls share one guard, so an exception thrown from the
                                // positional call also skips the design view call.
                                GetPositionalRepresentations(repsMgr, result.PositionalRepresentations);
                                GetDesignViewRepresentations(repsMgr, result.DesignViewRepresentations);
                            }
                        }
                        catch { }

                        // Same either-or rule as for parts, using the iAssembly flags in place of
                        // the iPart flags. iAssembly wins over ModelState in FactoryType when both
                        // are set.
                        result.IsFactory = compDef.IsiAssemblyFactory || compDef.IsModelStateFactory;
                        result.IsMember = compDef.IsiAssemblyMember || compDef.IsModelStateMember;

                        if (compDef.IsiAssemblyFactory)
                            result.FactoryType = "iAssembly";
                        else if (compDef.IsModelStateFactory)
                            result.FactoryType = "ModelState";
                    }
                }
                else
                {
                    // Drawings and every other type stop here with Success false, because they
                    // offer no model states or representations manager to read from.
                    var message = $"Document type {doc.DocumentType} does not support representations";
                    return new Result<Representations> { Success = false, Message = message, Data = null };
                }

                // The message lists only the non-empty groups. Example: 3 model states, no
                // positional reps, 2 design views and a sheet metal part showing FlatPattern give
                // 'Retrieved: 3 Model States, 2 Design View Reps, Sheet Metal (FlatPattern)'.
                var parts = new List<string>();
                if (result.ModelStates.Count > 0)
                    parts.Add($"{result.ModelStates.Count} Model States");
                if (result.PositionalRepresentations.Count > 0)
                    parts.Add($"{result.PositionalRepresentations.Count} Positional Reps");
                if (result.DesignViewRepresentations.Count > 0)
                    parts.Add($"{result.DesignViewRepresentations.Count} Design View Reps");
                // IsSheetMetal is compared with true because it is nullable. Assemblies leave it
                // null and parts that are not sheet metal set it false, so both cases add nothing
                // to the message.
                if (result.IsSheetMetal == true)
                    parts.Add($"Sheet Metal ({result.SheetMetalActiveState})");

                // A document with nothing collected still succeeds. Only the message text changes,
                // to 'No representations found'.
                var resultMessage = parts.Count > 0
                    ? $"Retrieved: {string.Join(", ", parts)}"
                    : "No representations found";

                // The summary lists names with active markers rather than counts, and it also
                // includes the factory or member line, which the count message leaves out.
                result.Summary = BuildRepresentationsSummary(result);
                LoggerService.Get(nameof(RepresentationTools)).LogInformation("Retrieved representations from {DocumentPath}: {Message}",
                    result.DocumentPath, resultMessage);
                return new Result<Representations> { Success = true, Message = resultMessage, Data = result };
            }
            catch (Exception ex)
            {
                // The caller receives only the exception text. The log receives the full exception
                // together with the requested path, which may be empty when the active document
                // was used.
                var message = $"Exception while getting representations: {ex.Message}";
                LoggerService.Get(nameof(RepresentationTools)).LogError(ex, "Exception while getting representations: FilePath={FilePath}", filePath);
                return new Result<Representations> { Success = false, Message = message, Data = null };
            }
        });
    }


    /// <summary>
    /// Read-only tool returning the variation table of an iPart, iAssembly or model state factory
    /// as column names plus one MemberTableRowInfo per row. iPart and iAssembly factories are
    /// tested before model state factories, so a document flagged as both is read through its iPart
    /// or iAssembly table. Member documents succeed with TableType set but with no rows. Documents
    /// that are neither factory nor member, and all drawings, return Success false.
    /// </summary>
    [McpServerTool(Name = "get_member_table")]
    [Description(
        """
        Gets table data for iPart/iAssembly/ModelState factories, showing all members/rows with their complete variation data.

        PRIMARY USE: 
        This is the FIRST and BEST tool for comparing differences between factory members 
        This includes all Model States and iMember configurations/variations (iParts & iAssemblies).

        TABLE TYPES:
        • iPart Factory: Table of part variations (like different bolt sizes M3, M4, M5)
        • iAssembly Factory: Table of assembly variations  
        • ModelState Factory: Table of Model State variations (different configurations with varying parameters, feature suppressions, etc.)

        **COMPARISON WORKFLOW: Use this tool FIRST when users ask to "compare", "show differences", or "what's different between" factory members. Other tools like get_component_states are for detailed inspection of individual states, not comparison.**

        RETURNED INFORMATION:
        • Table type (iPart, iAssembly, or ModelState)
        • MemberEditScope: Member edit scope for the factory (e.g. kEditActiveMember, kEditAllMembers)
        • Column names (ALL parameters, properties, and features that vary between members)
        • All rows with their complete values per column (each row includes RowIndex, MemberName, IsActive, IsInEditScope, and ColumnValues dictionary)
        • Row count
        • For Model States, Substitutes are managed separately from the standard member table and are therefore not included in it.

        IMPORTANT: The member table contains ALL differences between factory members. Every parameter, property, feature suppression state, or any other variation controlled by the factory will appear as columns in this table. There is no need to separately query parameters or properties for individual members - the factory table is the authoritative and complete source of all member variations.

        USE CASES:
        • Compare all differences between factory members in one view
        • List all available iPart/iAssembly/ModelState sizes/variants
        • View complete parameter and property values for each variant
        • Understand what aspects of the design are controlled by the factory

        USAGE:
        • get_member_table() - Get complete variation table from active document
        • get_member_table(filePath: 'C:\Parts\Bolt.ipt') - Get complete variation table from specific file
        """
    )]
    public static Result<MemberTable> GetMemberTable(
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "")
    {
        return InventorContext.Invoke<Result<MemberTable>>((invApp) =>
        {
            try
            {
                // MemberTable starts with an empty ColumnNames list and an empty Rows list. The
                // table readers append to both, and RowCount is written separately from the
                // underlying table's Count.
                var result = new MemberTable();

                Document? doc = DocumentUtil.FileName2Doc(filePath);
                if (doc == null)
                {
                    var message = string.IsNullOrEmpty(filePath) ? "No active document found" : $"Document not found: {filePath}";
                    return new Result<MemberTable> { Success = false, Message = message, Data = null };
                }

                // Recorded before the factory checks so member-only replies, which return early
                // below, still carry the document path.
                result.DocumentPath = doc.FullFileName;

                if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                {
                    var partDoc = doc as PartDocument;
                    var compDef = partDoc?.ComponentDefinition;
                    if (compDef != null)
                    {
                        // IsFactory and IsMember are set before branching, so they appear in the
                        // result even on the member-only early returns below.
                        result.IsFactory = compDef.IsiPartFactory || compDef.IsModelStateFactory;
                        result.IsMember = compDef.IsiPartMember || compDef.IsModelStateMember;

                        if (compDef.IsiPartFactory)
                        {
                            result.TableType = "iPart";
                            // GetiPartTable throws a wrapped exception if the factory cannot be
                            // read. That exception reaches the outer catch here and becomes a
                            // failed result with the wrapped message.
                            GetiPartTable(compDef, result);
                        }
                        else if (compDef.IsModelStateFactory)
                        {
                            result.TableType = "ModelState";
                            // The document is passed along, but the model state reader takes the
                            // collection from the definition itself. It handles part and assembly
                            // definitions through the same path.
                            GetModelStateTable(compDef, doc, result);
                        }
                        else if (compDef.IsiPartMember)
                        {
                            // TableType is set even though no table is read, so the caller can
                            // tell which kind of factory this member comes from.
                            result.TableType = "iPart";
                            // Member is not a factory, so we can't get the table directly
                            // Suggest opening the factory document instead
                            var message = "This is an iPart member. Use the factory document to view all members.";
                            LoggerService.Get(nameof(RepresentationTools)).LogInformation("Retrieved member table from {DocumentPath}: {Message}", result.DocumentPath, message);
                            // Success is true for members because the document was read without
                            // error; it simply has no table of its own. Rows stays empty and
                            // RowCount stays zero.
                            return new Result<MemberTable> { Success = true, Message = message, Data = result };
                        }
                        else if (compDef.IsModelStateMember)
                        {
                            // Model state members are recognised only after the factory and iPart
                            // member checks. A document that is both an iPart member and a model
                            // state member therefore reports as an iPart member.
                            result.TableType = "ModelState";
                            var message = "This is a Model State member. Use the factory document to view all members.";
                            LoggerService.Get(nameof(RepresentationTools)).LogInformation("Retrieved member table from {DocumentPath}: {Message}", result.DocumentPath, message);
                            return new Result<MemberTable> { Success = true, Message = message, Data = result };
                        }
                        else
                        {
                            // A plain part with none of the four flags is a failure and carries no
                            // data. Unlike the member replies, nothing is logged for this case.
                            var message = "Document is not an iPart or ModelState factory or member.";
                            return new Result<MemberTable> { Success = false, Message = message, Data = null };
                        }
                    }
                }
                else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    var asmDoc = doc as AssemblyDocument;
                    var compDef = asmDoc?.ComponentDefinition;
                    if (compDef != null)
                    {
                        // Same flag rules as the part branch, applied to the iAssembly properties
                        // of the assembly definition.
                        result.IsFactory = compDef.IsiAssemblyFactory || compDef.IsModelStateFactory;
                        result.IsMember = compDef.IsiAssemblyMember || compDef.IsModelStateMember;

                        if (compDef.IsiAssemblyFactory)
                        {
                            result.TableType = "iAssembly";
                            // Reads the iAssembly table. Any failure is wrapped and rethrown so
                            // the outer catch reports it.
                            GetiAssemblyTable(compDef, result);
                        }
                        else if (compDef.IsModelStateFactory)
                        {
                            result.TableType = "ModelState";
                            // Model state factories in assemblies share the part reader, which
                            // detects the definition type at run time.
                            GetModelStateTable(compDef, doc, result);
                        }
                        else if (compDef.IsiAssemblyMember)
                        {
                            // Mirrors the iPart member reply for iAssembly members. The result
                            // carries the flags and TableType but no rows.
                            result.TableType = "iAssembly";
                            var message = "This is an iAssembly member. Use the factory document to view all members.";
                            LoggerService.Get(nameof(RepresentationTools)).LogInformation("Retrieved member table from {DocumentPath}: {Message}", result.DocumentPath, message);
                            return new Result<MemberTable> { Success = true, Message = message, Data = result };
                        }
                        else if (compDef.IsModelStateMember)
                        {
                            result.TableType = "ModelState";
                            var message = "This is a Model State member. Use the factory document to view all members.";
                            LoggerService.Get(nameof(RepresentationTools)).LogInformation("Retrieved member table from {DocumentPath}: {Message}", result.DocumentPath, message);
                            return new Result<MemberTable> { Success = true, Message = message, Data = result };
                        }
                        else
                        {
                            // Plain assemblies are refused the same way as plain parts.
                            var message = "Document is not an iAssembly or ModelState factory or member.";
                            return new Result<MemberTable> { Success = false, Message = message, Data = null };
                        }
                    }
                }
                else
                {
                    // Drawings and other document types have no member tables to read.
                    var message = $"Document type {doc.DocumentType} does not support member tables";
                    return new Result<MemberTable> { Success = false, Message = message, Data = null };
                }

                // Example: an iPart factory with 4 rows and 6 columns gives 'Retrieved iPart
                // table: 4 rows, 6 columns'. RowCount comes from the table's own Count, while Rows
                // holds only the rows that were read without error, so the two numbers can differ.
                var resultMessage = $"Retrieved {result.TableType} table: {result.RowCount} rows, {result.ColumnNames.Count} columns";
                // The summary needs at least one row. With none it stays unset, while the message
                // above still reports the counts.
                if (result.Rows.Count > 0)
                {
                    result.Summary = BuildMemberTableSummary(result);
                }
                // TableType is null when the component definition was null and no branch ran. In
                // that case the log shows N/A and the call still returns success with an empty
                // table.
                LoggerService.Get(nameof(RepresentationTools)).LogInformation("Retrieved member table from {DocumentPath}: {TableType}, {RowCount} rows",
                    result.DocumentPath, result.TableType ?? "N/A", result.RowCount);
                return new Result<MemberTable> { Success = true, Message = resultMessage, Data = result };
            }
            catch (Exception ex)
            {
                var message = $"Exception while getting member table: {ex.Message}";
                LoggerService.Get(nameof(RepresentationTools)).LogError(ex, "Exception while getting member table: FilePath={FilePath}", filePath);
                return new Result<MemberTable> { Success = false, Message = message, Data = null };
            }
        });
    }


    /// <summary>
    /// Write tool that applies a batch of cell edits and an optional default-row change to a
    /// factory table inside one named transaction. It hands off to UpdateiPartTable,
    /// UpdateiAssemblyTable or UpdateModelStateTable by document type and factory kind. Member
    /// documents and non-factories are refused. Individual cell failures are logged and skipped
    /// inside the updaters, so the call still commits with only the successful cells counted, while
    /// an exception escaping an updater yields Rollback status for the batch.
    /// </summary>
    [McpServerTool(Name = "edit_member_table")]
    [Description(
        """
        Edits cell values in iPart/iAssembly/ModelState factory tables and optionally sets the default/active row.

        TABLE TYPES SUPPORTED:
        • iPart Factory: Edit parameter values, properties, or feature states in the iPart table
        • iAssembly Factory: Edit parameter values, properties, or component states in the iAssembly table
        • ModelState Factory: Edit parameter values, feature suppressions, or component suppressions in the ModelState table

        EDIT OPERATIONS:
        • Cell edits: Change specific cell values by providing rowIndex or memberName, columnName, and new value
        • Default row: Set which row is the default/active row by providing defaultRowIndex or defaultRowName

        BATCH OPERATIONS: This method accepts an array of cell edits, allowing you to change multiple cells across different rows in a single call. All edits are processed within a single transaction.

        IMPORTANT:
        • Row identification: Use either rowIndex (1-based) or memberName to identify the row to edit
        • Column identification: Use the exact column name as returned by get_member_table
        • Value format: Values should be provided as strings. For numeric values, provide the number as a string (e.g., 10, 3.14)
        • Default row: Setting the default row activates that member/state. Only one default row can be set per call.
        • Workflow: Use get_member_table first to see current values and column names, then use edit_member_table to modify them

        RETURNED INFORMATION:
        • Summary of changes (cells edited count, default row set status)
        • Document path
        • Table type
        • Number of cells successfully changed
        • Default row name (if set)

        USAGE:
        • edit_member_table with cellUpdates array containing rowIndex, columnName, and value
        • edit_member_table with defaultRowName to set active member/state
        • edit_member_table with defaultRowIndex to set active member/state by position
        """
    )]
    public static Result<UpdateMemberTableResult> EditMemberTable(
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "",
        [Description("Array of per-cell edit requests. Each request specifies rowIndex or memberName, columnName, and the new value for that cell.")]
        List<MemberTableCellUpdate>? cellUpdates = null,
        [Description("The row index (1-based) to set as the default/active row. If provided, this row becomes the active member/state.")]
        int? defaultRowIndex = null,
        [Description("The member name to set as the default/active row. If provided, this member/state becomes active.")]
        string? defaultRowName = null)
    {
        // InvokeTransaction expects the lambda to return a tuple of transaction status and result.
        // The transaction name is derived from this method through reflection and passed as the
        // final argument.
        return InventorContext.InvokeTransaction<Result<UpdateMemberTableResult>>((invApp) =>
        {
            try
            {
                // The result object is filled in place by the updater: CellsUpdated, DefaultRowSet
                // and DefaultRowName are all written there, and the summary is derived from them
                // afterwards.
                var result = new UpdateMemberTableResult();

                Document? doc = DocumentUtil.FileName2Doc(filePath);
                if (doc == null)
                {
                    var message = string.IsNullOrEmpty(filePath) ? "No active document found" : $"Document not found: {filePath}";
                    // Validation failures found before any change return Error status rather than
                    // Commit, together with a failed result and no data.
                    return (ETxnStatus.Error, new Result<UpdateMemberTableResult> { Success = false, Message = message, Data = null });
                }

                result.DocumentPath = doc.FullFileName;

                if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
                {
                    var partDoc = doc as PartDocument;
                    var compDef = partDoc?.ComponentDefinition;

                    if (compDef != null)
                    {
                        if (compDef.IsiPartFactory)
                        {
                            result.TableType = "iPart";
                            // iPart factories are tested before model state factories, matching
                            // GetMemberTable, so edits go to the same table that call returned.
                            UpdateiPartTable(compDef, cellUpdates, defaultRowIndex, defaultRowName, result);
                        }
                        else if (compDef.IsModelStateFactory)
                        {
                            result.TableType = "ModelState";
                            // Model state factories use one updater for both parts and assemblies.
                            // It receives the definition as an object and picks the ModelStates
                            // collection itself.
                            UpdateModelStateTable(compDef, doc, cellUpdates, defaultRowIndex, defaultRowName, result);
                        }
                        else
                        {
                            // Unlike GetMemberTable, member documents are not accepted here,
                            // because only a factory holds an editable table.
                            var message = "Document is not an iPart or ModelState factory.";
                            return (ETxnStatus.Error, new Result<UpdateMemberTableResult> { Success = false, Message = message, Data = null });
                        }
                    }
                }
                else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    var asmDoc = doc as AssemblyDocument;
                    var compDef = asmDoc?.ComponentDefinition;

                    if (compDef != null)
                    {
                        if (compDef.IsiAssemblyFactory)
                        {
                            result.TableType = "iAssembly";
                            // Same role as UpdateiPartTable for assemblies. Rows are looked up in
                            // the iAssembly table, and the default row is set by assignment.
                            UpdateiAssemblyTable(compDef, cellUpdates, defaultRowIndex, defaultRowName, result);
                        }
                        else if (compDef.IsModelStateFactory)
                        {
                            result.TableType = "ModelState";
                            // Assemblies with a model state table use the shared updater, which
                            // activates a model state instead of assigning a default row.
                            UpdateModelStateTable(compDef, doc, cellUpdates, defaultRowIndex, defaultRowName, result);
                        }
                        else
                        {
                            var message = "Document is not an iAssembly or ModelState factory.";
                            return (ETxnStatus.Error, new Result<UpdateMemberTableResult> { Success = false, Message = message, Data = null });
                        }
                    }
                }
                else
                {
                    // Drawings and other types are refused before any table is touched.
                    var message = $"Document type {doc.DocumentType} does not support member tables";
                    return (ETxnStatus.Error, new Result<UpdateMemberTableResult> { Success = false, Message = message, Data = null });
                }

                // Example: 3 successful cells and default row 'M5' in an iPart factory give
                // 'Updated 3 cell(s) and Set default row to 'M5' in iPart factory'.
                var messageParts = new List<string>();
                if (result.CellsUpdated > 0)
                    messageParts.Add($"Updated {result.CellsUpdated} cell(s)");
                if (result.DefaultRowSet)
                    messageParts.Add($"Set default row to '{result.DefaultRowName}'");

                // When nothing was applied, because no edits were given or every edit was skipped,
                // the call still commits and succeeds with 'No updates performed'.
                result.Summary = messageParts.Count > 0
                    ? $"{string.Join(" and ", messageParts)} in {result.TableType} factory"
                    : "No updates performed";

                var resultMessage = result.Summary;

                LoggerService.Get(nameof(RepresentationTools)).LogInformation("Updated member table in {DocumentPath}: {Summary}", result.DocumentPath, result.Summary);
                // The same summary text is used for the log and for the returned message, so the
                // caller can rely on it to see what changed.
                return (ETxnStatus.Commit, new Result<UpdateMemberTableResult> { Success = true, Message = resultMessage, Data = result });
            }
            catch (Exception ex)
            {
                // Reached when an updater rethrows its wrapped exception, or when document access
                // fails. The wrapped message prefix, such as 'Error updating iPart factory:',
                // appears in the returned text.
                var message = $"Exception while updating member table: {ex.Message}";
                LoggerService.Get(nameof(RepresentationTools)).LogError(ex, "Exception while updating member table: FilePath={FilePath}", filePath);
                // Rollback status is returned for the whole batch, including cells that were
                // already written before the exception was raised.
                return (ETxnStatus.Rollback, new Result<UpdateMemberTableResult> { Success = false, Message = message, Data = null });
            }
        }, InvMcpToolsUtil.GetToolTxnName(MethodBase.GetCurrentMethod()));
    }


    /// <summary>
    /// Single entry point for create, activate, delete, rename and edit of every representation
    /// kind, run inside one named transaction. It checks only the name and the document, then
    /// routes by operation to a Handle*Operation method that returns the transaction status and the
    /// result together. Those handlers return Error for refused input and Commit on success. Only
    /// exceptions that escape them reach the catch here and produce Rollback.
    /// </summary>
    [McpServerTool(Name = "edit_representation")]
    [Description(
        """
        Creates, activates, deletes, or renames representation (e.g. Design View, Pos Rep, Model State, iPart/iAssembly factory, etc.) in an Inventor part, assembly, or drawing document.

        OPERATIONS:
        • Create: Creates a new representation (ModelState, PositionalRepresentation, DesignViewRepresentation, DrawingSheet, iPartMember, iAssemblyMember)
        • Activate: Activates an existing representation (all types including iPartMember, iAssemblyMember, DrawingSheet, SheetMetalFlatPattern)
        • Delete: Deletes an existing representation (ModelState, PositionalRepresentation, DesignViewRepresentation, DrawingSheet, iPartMember, iAssemblyMember)
        • Rename: Renames an existing representation (ModelState, PositionalRepresentation, DesignViewRepresentation, DrawingSheet)
        • Edit: Edits representation properties.

        REPRESENTATION TYPES:
        • ModelState: Model State configurations (parts and assemblies)
        • PositionalRepresentation: Positional states (standard assemblies only; not creatable on Weldment assemblies)
        • DesignViewRepresentation: Design view representations (parts and assemblies)
        • SheetMetalFlatPattern: Toggle between Folded and FlatPattern view (Activate only, use 'Folded' or 'FlatPattern' as name)
        • iPartMember: iPart member in an iPart factory (use member name from get_member_table)
        • iAssemblyMember: iAssembly member in an iAssembly factory (use member name from get_member_table)
        • DrawingSheet: Drawing sheet in a drawing document (use sheet name)

        IMPORTANT WORKFLOW NOTES:
        • Model State BOM reference: BOM references are supported only in assembly documents (.iam). Check the document type before Create or Edit with a BOM reference.
        • Deleting active representations: Always check if the target representation is active before attempting deletion. If active, first activate an alternative representation using the Activate operation, then proceed with deletion.
        • Use get_representations to identify which representations are currently active, bomReferenceParentName (model states with a BOM reference to a parent), and what alternatives are available.

        CREATE OPERATION:
        Supported: ModelState, PositionalRepresentation, DesignViewRepresentation, DrawingSheet, iPartMember, iAssemblyMember
        Not Supported: SheetMetalFlatPattern (returns informative error)
        Not Supported: PositionalRepresentation on Weldment assemblies (returns informative error)
        • ModelState: Optional operationParameters['setBomReferenceToModelState'] (string, assembly documents only) — parent model state name whose BOM this new state should reference. Parent must not already reference another model state's BOM. Not supported for substitute model states. Omit for a normal top-level model state. Not supported in part documents.
        • iPartMember: Creates a new iPart member row in an iPart factory by copying the default row. The member name must be unique.
        • iAssemblyMember: Creates a new iAssembly member row in an iAssembly factory by copying the default row. The member name must be unique.

        ACTIVATE OPERATION:
        Supported: All representation types
        • ModelState, PositionalRepresentation, DesignViewRepresentation: Activates the specified representation
        • SheetMetalFlatPattern: Toggles between Folded and FlatPattern view
        • iPartMember/iAssemblyMember: Activates the specified member in factory documents
        • DrawingSheet: Activates the specified sheet in drawing documents

        DELETE OPERATION:
        Supported: ModelState, PositionalRepresentation, DesignViewRepresentation, DrawingSheet, iPartMember, iAssemblyMember
        Not Supported: SheetMetalFlatPattern (view toggle, returns informative error)
        Restrictions: 
        • Cannot delete primary/active representations or the last remaining sheet
        • Cannot delete the currently active representation - must activate a different representation first
        • Cannot delete the active/default iPart or iAssembly member - must activate a different member first
        • To delete an active representation: 
          (1) Use get_representations to find available alternatives, 
          (2) Activate a different representation, 
          (3) Then delete the target representation
        • iPartMember/iAssemblyMember: Deletes the specified member row from the factory table. The member name must exist and cannot be the currently active/default member.

        RENAME OPERATION:
        Supported: ModelState, PositionalRepresentation, DesignViewRepresentation, DrawingSheet
        Not Supported: SheetMetalFlatPattern (view toggle), iPartMember, iAssemblyMember (returns informative error)
        Parameters: representationName (current name), operationParameters['newName'] (string, required) - The new name for the representation
        • DrawingSheet: representationName must include the instance index (e.g., 'Sheet:1') to identify the specific sheet. newName should exclude the instance index - if the instance index is included in newName, it will be automatically stripped. The instance index is preserved automatically by Inventor when setting the sheet name.

        EDIT OPERATION:
        Provide exactly one of the following in operationParameters:

        1) Generate On Save - Sets GenerateOnSave for specified or all ModelStates in the document.
        Supported: ModelState only
        Parameters: representationName (optional - if specified, applies to that ModelState; if empty, applies to all ModelStates), operationParameters['generateOnSave'] (bool, required) Whether to generate on save for Model State(s)

        2) Member Edit Scope - Sets/switches the member edit scope to indicate whether the edits to a member should affect just the active member or all members or specified members.
        Supported: ModelState, iPartMember, or iAssemblyMember.
        Parameters: operationParameters['editScope'] (string, required). The value can be either 'include', 'exclude', 'active', 'all', or an array of member name according to the following rules:
           If representationName is indicated, accepts 'include' or 'exclude' to include/exclude the indicated member in/from the edit scope. Only Model States can be individually included/excluded.
           If representationName is empty: accepts 'active' (Switch to the active member edit scope), 'all' (Switch to the factory edit scope to include all members in the edit scope), or an array of member names (Switch to the multiple members edit scope with given members in the edit scope, only for Model States, not supported for iPartMember or iAssemblyMember. The active member would always be in the edit scope even if not included in the provided list).

        3) Model State BOM reference — Break the BOM reference or assign which parent model state's BOM this state uses (representationName = the child model state).
        Supported: ModelState in assembly documents (.iam) only; not supported in part documents (.ipt) or substitute model states (kSubstituteModelStateType). representationName must be the target model state (non-primary, non-substitute).
        • Break BOM reference (child becomes a normal top-level model state for BOM): operationParameters['breakBomReference'] (bool, true).
        • Set or change BOM reference to a parent: operationParameters['setBomReferenceToModelState'] (string, required value: parent model state name). Parent must not already reference another model state's BOM (no nested references) and must not be a substitute model state.

        USAGE:
        • edit_representation(operation: Create, representationType: ModelState, representationName: 'Compact') - Create Model State
        • edit_representation(operation: Create, representationType: ModelState, representationName: 'ChildMS', operationParameters: {'setBomReferenceToModelState': 'Primary'}) - Create model state with BOM reference to Primary
        • edit_representation(operation: Activate, representationType: ModelState, representationName: 'Small') - Activate Model State
        • edit_representation(operation: Delete, representationType: ModelState, representationName: 'Compact') - Delete Model State
        • edit_representation(operation: Rename, representationType: ModelState, representationName: 'Compact', operationParameters: {'newName': 'CompactV2'}) - Rename Model State
        • edit_representation(operation: Edit, representationType: ModelState, representationName: 'Compact', operationParameters: {'generateOnSave': true}) - Set GenerateOnSave for specific ModelState
        • edit_representation(operation: Edit, representationType: ModelState, representationName: '', operationParameters: {'generateOnSave': false}) - Set GenerateOnSave for all ModelStates
        • edit_representation(operation: Edit, representationType: iPartMember, representationName: '', operationParameters: {'editScope': 'all'}) - Edit scope: all members
        • edit_representation(operation: Edit, representationType: ModelState, representationName: 'M2', operationParameters: {'editScope': 'include'}) - Include member M2 in multi-member edit scope
        • edit_representation(operation: Edit, representationType: ModelState, representationName: '', operationParameters: {'editScope': ['A', 'B']}) - edit multiple listed members
        • edit_representation(operation: Edit, representationType: ModelState, representationName: 'MS1', operationParameters: {'breakBomReference': true}) - Break BOM reference for MS1
        • edit_representation(operation: Edit, representationType: ModelState, representationName: 'MS1', operationParameters: {'setBomReferenceToModelState': 'Primary'}) - Set MS1 BOM reference to Primary
        • edit_representation(operation: Activate, representationType: iPartMember, representationName: 'M4') - Activate iPart member
        • edit_representation(operation: Create, representationType: iPartMember, representationName: 'M5') - Create new iPart member
        • edit_representation(operation: Delete, representationType: iPartMember, representationName: 'M5') - Delete iPart member
        • edit_representation(operation: Create, representationType: iAssemblyMember, representationName: 'ConfigA') - Create new iAssembly member
        • edit_representation(operation: Delete, representationType: iAssemblyMember, representationName: 'ConfigA') - Delete iAssembly member
        • edit_representation(operation: Create, representationType: DrawingSheet, representationName: 'Sheet:2') - Create drawing sheet
        • edit_representation(operation: Rename, representationType: DrawingSheet, representationName: 'Sheet:1', operationParameters: {'newName': 'TitleSheet'}) - Rename drawing sheet (instance index preserved automatically)
        """
    )]
    public static Result<bool> EditRepresentation(
        [Description("The operation to perform: Create, Activate, Delete, Rename, or Edit")]
        RepresentationOperation operation,
        [Description("The type of representation")]
        RepresentationType representationType,
        [Description("The name of the representation (current name for Rename operation, optional for Edit operation)")]
        string representationName,
        [Description("Operation-specific parameters.")]
        Dictionary<string, object?>? operationParameters = null,
        [Description("The full path to the Inventor document. If empty, uses the active document.")]
        string filePath = "")
    {
        // Checked before entering the Inventor context, so a missing name never opens a
        // transaction. Edit is exempt because an empty name there means either every model state,
        // for generate-on-save, or a factory-wide scope, for edit scope.
        if (operation != RepresentationOperation.Edit && string.IsNullOrWhiteSpace(representationName))
        {
            return new Result<bool>
            {
                Success = false,
                Message = "Representation name is required.",
                Data = false
            };
        }

        // The transaction wraps whichever handler runs. A handler's status decides whether its
        // changes are committed or not.
        return InventorContext.InvokeTransaction<Result<bool>>((invApp) =>
        {
            try
            {
                // Resolved once and handed to the chosen handler. Each handler then checks the
                // document type it needs.
                Document? doc = DocumentUtil.FileName2Doc(filePath);
                if (doc == null)
                {
                    var message = string.IsNullOrEmpty(filePath) ? "No active document found" : $"Document not found: {filePath}";
                    return (ETxnStatus.Error, new Result<bool>
                    {
                        Success = false,
                        Message = message,
                        Data = false
                    });
                }

                // Each handler returns the complete status and result tuple, so this switch passes
                // it on unchanged.
                switch (operation)
                {
                    case RepresentationOperation.Create:
                        return HandleCreateOperation(doc, representationType, representationName, operationParameters);

                    case RepresentationOperation.Activate:
                        return HandleActivateOperation(doc, representationType, representationName);

                    case RepresentationOperation.Delete:
                        return HandleDeleteOperation(doc, representationType, representationName);

                    case RepresentationOperation.Rename:
                        return HandleRenameOperation(doc, representationType, representationName, operationParameters);

                    case RepresentationOperation.Edit:
                        return HandleEditOperation(doc, representationType, representationName, operationParameters);

                    // Reachable only for a value outside the five defined operations, for example
                    // a number cast to the enum by a binder.
                    default:
                        var unknownMessage = $"Unknown operation: {operation}";
                        return (ETxnStatus.Error, new Result<bool>
                        {
                            Success = false,
                            Message = unknownMessage,
                            Data = false
                        });
                }
            }
            catch (Exception ex)
            {
                // Handler helpers catch their own Inventor errors, so this catch mostly sees
                // failures in code they do not guard, such as the edit-scope collection updates.
                var message = $"Exception while updating representation: {ex.Message}";
                LoggerService.Get(nameof(RepresentationTools)).LogError(ex,
                    "Exception while updating representation: Operation={Operation}, Type={RepType}, Name={RepName}",
                    operation, representationType, representationName);
                return (ETxnStatus.Rollback, new Result<bool>
                {
                    Success = false,
                    Message = message,
                    Data = false
                });
            }
        }, InvMcpToolsUtil.GetToolTxnName(MethodBase.GetCurrentMethod()));

    }

    /// <summary>
    /// Refuses flat patterns first, then hands off by type to a Create* helper that reports through
    /// a bool and an out message. On success the result is logged and Commit status is returned
    /// with the helper's own message. On failure Error status is returned with that message, or
    /// with a generic fallback when the helper left it null.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) HandleCreateOperation(Document doc, RepresentationType representationType, string representationName, Dictionary<string, object?>? operationParameters)
    {
        if (representationType == RepresentationType.SheetMetalFlatPattern)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = "Sheet Metal Flat Patterns cannot be created with this tool. Use the Sheet Metal environment.",
                Data = false
            });
        }

        // message stays null only if a helper returns without setting it. The fallback texts in
        // the failure and success results cover that case.
        string? message = null;
        bool success = false;

        switch (representationType)
        {
            case RepresentationType.ModelState:
                // Only the model state path reads operationParameters, for the optional BOM
                // parent. Every other create helper ignores the dictionary.
                success = CreateModelState(doc, representationName, operationParameters, out message);
                break;
            case RepresentationType.PositionalRepresentation:
                success = CreatePositionalRepresentation(doc, representationName, out message);
                break;
            case RepresentationType.DesignViewRepresentation:
                success = CreateDesignViewRepresentation(doc, representationName, out message);
                break;
            case RepresentationType.iPartMember:
                success = CreateiPartMember(doc, representationName, out message);
                break;
            case RepresentationType.iAssemblyMember:
                success = CreateiAssemblyMember(doc, representationName, out message);
                break;
            case RepresentationType.DrawingSheet:
                success = CreateDrawingSheet(doc, representationName, out message);
                break;
            default:
                var unknownMessage = $"Cannot create representation type: {representationType}";
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = unknownMessage,
                    Data = false
                });
        }

        // Create helpers catch their own exceptions and return false, so most Inventor failures
        // reach this point as Error status rather than Rollback.
        if (!success)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = message ?? "Failed to create representation",
                Data = false
            });
        }

        // Logged only on success, with the requested name, which for drawing sheets can differ
        // from the final sheet name.
        LoggerService.Get(nameof(RepresentationTools)).LogInformation("Created {RepType} '{RepName}' in {DocPath}",
            representationType, representationName, doc.FullFileName);

        return (ETxnStatus.Commit, new Result<bool>
        {
            Success = true,
            Message = message,
            Data = true
        });
    }

    /// <summary>
    /// Same hand-off shape as create, but every representation kind is accepted, flat pattern
    /// toggling included. Each helper's message already reports any switch away from the previously
    /// active item.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) HandleActivateOperation(Document doc, RepresentationType representationType, string representationName)
    {
        string? message = null;
        bool success = false;

        // No up-front type refusals here. Each helper checks the document type it needs and fails
        // with its own message.
        switch (representationType)
        {
            case RepresentationType.ModelState:
                success = ActivateModelState(doc, representationName, out message);
                break;
            case RepresentationType.PositionalRepresentation:
                success = ActivatePositionalRepresentation(doc, representationName, out message);
                break;
            case RepresentationType.DesignViewRepresentation:
                success = ActivateDesignViewRepresentation(doc, representationName, out message);
                break;
            case RepresentationType.SheetMetalFlatPattern:
                success = ActivateSheetMetalState(doc, representationName, out message);
                break;
            case RepresentationType.iPartMember:
                success = ActivateiPartMember(doc, representationName, out message);
                break;
            case RepresentationType.iAssemblyMember:
                success = ActivateiAssemblyMember(doc, representationName, out message);
                break;
            case RepresentationType.DrawingSheet:
                success = ActivateDrawingSheet(doc, representationName, out message);
                break;
            default:
                var unknownMessage = $"Unknown representation type: {representationType}";
                return (ETxnStatus.Error, new Result<bool> { Success = false, Message = unknownMessage, Data = false });
        }

        // Failure leaves the active representation as it was, apart from any change Inventor made
        // before an exception was caught inside the helper.
        if (!success)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = message ?? "Failed to activate representation",
                Data = false
            });
        }

        LoggerService.Get(nameof(RepresentationTools)).LogInformation("Activated {RepType} '{RepName}' in {DocPath}",
            representationType, representationName, doc.FullFileName);

        return (ETxnStatus.Commit, new Result<bool>
        {
            Success = true,
            Message = message,
            Data = true
        });
    }

    /// <summary>
    /// Refuses flat patterns, then hands off to a Delete* helper. Every helper refuses to delete
    /// the item that is currently active. Drawing sheets are the exception: for them only the last
    /// remaining sheet is protected.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) HandleDeleteOperation(Document doc, RepresentationType representationType, string representationName)
    {
        if (representationType == RepresentationType.SheetMetalFlatPattern)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = "Sheet Metal Flat Pattern cannot be deleted. It is a view toggle, not a deletable representation.",
                Data = false
            });
        }

        string? message = null;
        bool success = false;

        // Positional, design view and model state deletes look items up by exact collection name.
        // Sheets and iPart or iAssembly members are found by a case-insensitive scan instead.
        switch (representationType)
        {
            case RepresentationType.ModelState:
                success = DeleteModelState(doc, representationName, out message);
                break;
            case RepresentationType.PositionalRepresentation:
                success = DeletePositionalRepresentation(doc, representationName, out message);
                break;
            case RepresentationType.DesignViewRepresentation:
                success = DeleteDesignViewRepresentation(doc, representationName, out message);
                break;
            case RepresentationType.DrawingSheet:
                success = DeleteDrawingSheet(doc, representationName, out message);
                break;
            case RepresentationType.iPartMember:
                success = DeleteiPartMember(doc, representationName, out message);
                break;
            case RepresentationType.iAssemblyMember:
                success = DeleteiAssemblyMember(doc, representationName, out message);
                break;
            default:
                var unknownMessage = $"Cannot delete representation type: {representationType}";
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = unknownMessage,
                    Data = false
                });
        }

        if (!success)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = message ?? "Failed to delete representation",
                Data = false
            });
        }

        LoggerService.Get(nameof(RepresentationTools)).LogInformation("Deleted {RepType} '{RepName}' from {DocPath}",
            representationType, representationName, doc.FullFileName);

        return (ETxnStatus.Commit, new Result<bool>
        {
            Success = true,
            Message = message,
            Data = true
        });
    }

    /// <summary>
    /// Refuses flat patterns and iPart or iAssembly rows up front, then requires
    /// operationParameters['newName'] to be non-blank before handing off. The value is read through
    /// ToString, so a plain string and a JSON string element both yield their text.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) HandleRenameOperation(Document doc, RepresentationType representationType, string currentName, Dictionary<string, object?>? operationParameters)
    {
        if (representationType == RepresentationType.SheetMetalFlatPattern)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = "Sheet Metal Flat Pattern cannot be renamed. It is a view toggle, not a renameable representation.",
                Data = false
            });
        }

        if (representationType == RepresentationType.iPartMember || representationType == RepresentationType.iAssemblyMember)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = $"Renaming {representationType} rows is not currently supported. Use the Inventor UI to rename members.",
                Data = false
            });
        }

        // Example: {'newName': 'CompactV2'} gives 'CompactV2'. A missing key, a null value or
        // whitespace leaves the string blank and stops at the check below.
        string newName = "";
        if (operationParameters != null && operationParameters.TryGetValue("newName", out var newNameObj))
        {
            newName = newNameObj?.ToString() ?? "";
        }

        if (string.IsNullOrWhiteSpace(newName))
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = "A non-empty string for 'newName' in operationParameters is required for Rename operation.",
                Data = false
            });
        }

        string? message = null;
        bool success = false;

        switch (representationType)
        {
            case RepresentationType.ModelState:
                // The current name is passed as received. Each rename helper checks that the
                // current name exists and that the new name is free before assigning it.
                success = RenameModelState(doc, currentName, newName, out message);
                break;
            case RepresentationType.PositionalRepresentation:
                success = RenamePositionalRepresentation(doc, currentName, newName, out message);
                break;
            case RepresentationType.DesignViewRepresentation:
                success = RenameDesignViewRepresentation(doc, currentName, newName, out message);
                break;
            case RepresentationType.DrawingSheet:
                // For sheets, currentName must carry its ':n' index and newName is used without
                // it. RenameDrawingSheet enforces both.
                success = RenameDrawingSheet(doc, currentName, newName, out message);
                break;
            default:
                var unknownMessage = $"Cannot rename representation type: {representationType}";
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = unknownMessage,
                    Data = false
                });
        }

        if (!success)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = message ?? "Failed to rename representation",
                Data = false
            });
        }

        LoggerService.Get(nameof(RepresentationTools)).LogInformation("Renamed {RepType} from '{OldName}' to '{NewName}' in {DocPath}",
            representationType, currentName, newName, doc.FullFileName);

        return (ETxnStatus.Commit, new Result<bool>
        {
            Success = true,
            Message = message,
            Data = true
        });
    }

    /// <summary>
    /// Chooses one edit by testing operationParameters keys in a fixed order: breakBomReference
    /// (only when it parses as true), then setBomReferenceToModelState, then generateOnSave, then
    /// editScope. The first matching key wins and any later keys in the same call are ignored. With
    /// no match the call fails with 'Unsupported edit operation'. The BOM branches also require the
    /// ModelState type and an assembly document.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) HandleEditOperation(Document doc, RepresentationType representationType, string representationName, Dictionary<string, object?>? operationParameters)
    {
        if (operationParameters == null)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = "operationParameters is required for Edit operation.",
                Data = false
            });
        }

        // A breakBomReference value of false, or one that does not parse, does not count as a
        // request, and control falls through to the next key. Example: {'breakBomReference':
        // false, 'generateOnSave': true} runs the generateOnSave branch.
        if (operationParameters.TryGetValue("breakBomReference", out var breakBomObj) && bool.TryParse(breakBomObj?.ToString(), out var breakBom) && breakBom)
        {
            if (representationType != RepresentationType.ModelState)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "BOM reference edits apply only when representationType is ModelState.",
                    Data = false
                });
            }

            if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "Model State BOM references are only supported in assembly documents (.iam), not in part documents (.ipt).",
                    Data = false
                });
            }

            // The helper looks up the target, refuses substitutes and clears the reference,
            // returning its own status and result.
            return BreakModelStateBomDelegation(doc, representationName);
        }

        // Any value under this key selects the branch, even an invalid one. Such a value is then
        // refused below rather than falling through to the later keys.
        if (operationParameters.TryGetValue("setBomReferenceToModelState", out var setBomObj))
        {
            if (representationType != RepresentationType.ModelState)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "BOM reference edits apply only when representationType is ModelState.",
                    Data = false
                });
            }

            if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "Model State BOM references are only supported in assembly documents (.iam), not in part documents (.ipt).",
                    Data = false
                });
            }

            // Only a non-empty string is accepted. Arrays, JSON numbers and blank text are refused
            // here.
            if (!TryGetStringFromObj(setBomObj, out var parentNameForBom))
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "Parameter 'setBomReferenceToModelState' must be a string indicating the parent model state name to reference for BOM.",
                    Data = false
                });
            }

            // The document was already confirmed to be an assembly, so this mainly guards against
            // a null ModelStates collection.
            if (!TryGetComponentModelStates(doc, out var ms, out var err))
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = err,
                    Data = false
                });
            }

            ModelState? target = null;
            // The indexer may throw for an unknown name. That is mapped to null, so both outcomes
            // produce the same not-found message.
            try { target = ms![representationName]; } catch { target = null; }
            if (target == null)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = $"Model State '{representationName}' not found.",
                    Data = false
                });
            }

            // SetModelStateBomDelegation performs the parent lookup and the substitute,
            // self-reference and nested-reference checks, and reports through its message.
            if (SetModelStateBomDelegation(ms!, target, parentNameForBom!, out var delegationMessage))
            {
                return (ETxnStatus.Commit, new Result<bool>
                {
                    Success = true,
                    Message = delegationMessage ?? "BOM reference updated successfully.",
                    Data = true
                });
            }

            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = delegationMessage ?? "Failed to update BOM reference.",
                Data = false
            });
        }

        // Checked only after both BOM keys, so a call that also carries a BOM key never reaches
        // it.
        if (operationParameters.TryGetValue("generateOnSave", out var generateOnSaveObj))
        {
            if (representationType != RepresentationType.ModelState)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = $"Edit GenerateOnSave is only supported for representationType ModelState. Received: {representationType}",
                    Data = false
                });
            }

            // Accepts a real bool, or any value whose text parses as a bool. 'true', 'False' and a
            // JSON true element all work, while 'yes' and 1 are refused.
            bool generateOnSave = false;
            if (generateOnSaveObj is bool boolValue)
                generateOnSave = boolValue;
            else if (!bool.TryParse(generateOnSaveObj?.ToString(), out generateOnSave))
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "Parameter 'generateOnSave' must be a boolean value (true or false).",
                    Data = false
                });
            }

            // An empty representationName updates the collection-wide setting, and a name updates
            // only that model state.
            if (!UpdateModelStateGenerateOnSave(doc, representationName, generateOnSave, out var resultMessage))
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = string.IsNullOrEmpty(resultMessage) ? "Failed to update GenerateOnSave" : resultMessage,
                    Data = false
                });
            }

            LoggerService.Get(nameof(RepresentationTools)).LogInformation("Edit: set GenerateOnSave for {RepType} '{RepName}' to {Value} in {DocPath}",
                representationType, representationName ?? "all ModelStates", generateOnSave, doc.FullFileName);

            // The helper's message, which lists the states it counted when no name was given,
            // becomes the returned message.
            return (ETxnStatus.Commit, new Result<bool>
            {
                Success = true,
                Message = resultMessage,
                Data = true
            });
        }
        else if (operationParameters.TryGetValue("editScope", out var editScopeObj))
        {
            // Model states support single-member include or exclude and name lists. iPart and
            // iAssembly factories accept only 'active' or 'all', handled by the second helper. A
            // null value passes through and is refused by the string and list parsers.
            if (representationType == RepresentationType.ModelState)
                return UpdateModelStateEditScope(doc, representationName, editScopeObj!);
            else if (representationType == RepresentationType.iPartMember || representationType == RepresentationType.iAssemblyMember)
                return UpdateiComponentEditScope(doc, representationType, editScopeObj!);
            else
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = $"Edit member edit scope is only supported for representationType ModelState, iPartMember, or iAssemblyMember. Received: {representationType}",
                    Data = false
                });
        }

        // Reached when none of the four keys is present, for example with an empty dictionary or a
        // misspelled key.
        return (ETxnStatus.Error, new Result<bool>
        {
            Success = false,
            Message = "Unsupported edit operation",
            Data = false
        });
    }

    // Helper methods

    private static string BuildRepresentationsSummary(Representations result)
    {
        // Example: model states Primary (active) and Small, a design view Default (active), and an
        // iPart factory give 'Model States: Primary (active), Small. Design View Reps: Default
        // (active). Factory type: iPart.'
        var parts = new List<string>();

        if (result.ModelStates.Count > 0)
        {
            // IsActive is nullable, so only an explicit true adds the marker. Entries whose active
            // flag could not be set are shown without it.
            var stateNames = result.ModelStates.Select(ms => ms.IsActive == true ? $"{ms.Name} (active)" : ms.Name);
            parts.Add($"Model States: {string.Join(", ", stateNames)}");
        }

        if (result.PositionalRepresentations.Count > 0)
        {
            var reps = result.PositionalRepresentations.Select(p => p.IsActive == true ? $"{p.Name} (active)" : p.Name);
            parts.Add($"Positional Reps: {string.Join(", ", reps)}");
        }

        if (result.DesignViewRepresentations.Count > 0)
        {
            var reps = result.DesignViewRepresentations.Select(dv => dv.IsActive == true ? $"{dv.Name} (active)" : dv.Name);
            parts.Add($"Design View Reps: {string.Join(", ", reps)}");
        }

        // Factory is tested before member, so a document flagged as both is described only as a
        // factory.
        if (result.IsFactory)
            parts.Add($"Factory type: {result.FactoryType}");
        else if (result.IsMember)
            parts.Add($"Member of {result.FactoryType} factory");

        if (result.IsSheetMetal == true)
            parts.Add($"Sheet metal: {result.SheetMetalActiveState}");

        // Groups are joined with '. ' and a final period is added. A document with no groups at
        // all gets 'No representations found.'
        return parts.Count > 0 ? string.Join(". ", parts) + "." : "No representations found.";
    }

    private static string BuildMemberTableSummary(MemberTable result)
    {
        // Uses RowCount from the table, not Rows.Count, so the number can be larger than the names
        // listed. Example: 'ModelState factory with 3 members: Primary (active), Small, Large.'
        var memberNames = result.Rows.Select(r => r.IsActive == true ? $"{r.MemberName} (active)" : r.MemberName);
        return $"{result.TableType} factory with {result.RowCount} members: {string.Join(", ", memberNames)}.";
    }

    /// <summary>
    /// Appends one ModelStateInfo per model state, in collection order, passing the active state's
    /// name so ObjectInfoUtil can mark that entry. A null collection adds nothing. A failure on one
    /// state logs a warning and moves on to the next. A failure while enumerating the collection
    /// logs and stops, keeping the entries already added.
    /// </summary>
    private static void GetModelStates(ModelStates? modelStates, List<ModelStateInfo> result)
    {
        if (modelStates == null) return;

        try
        {
            // Read once before the loop. If ActiveModelState throws, activeName stays null and
            // ObjectInfoUtil receives no name to mark as active.
            string? activeName = null;
            try
            {
                var activeState = modelStates.ActiveModelState;
                if (activeState != null)
                    activeName = activeState.Name;
            }
            catch { }

            foreach (ModelState modelState in modelStates)
            {
                try
                {
                    // A null info is skipped without a warning. Only exceptions are logged.
                    var info = ObjectInfoUtil.CreateModelStateInfo(modelState, activeName);
                    if (info != null)
                        result.Add(info);
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to get Model State info for one state");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to enumerate Model States");
        }
    }

    /// <summary>
    /// Same pattern as GetModelStates, but an entry whose Name is already in the list is skipped,
    /// so the first representation with a given name is kept.
    /// </summary>
    private static void GetPositionalRepresentations(RepresentationsManager? repsMgr, List<PositionalRepresentationInfo> result)
    {
        if (repsMgr == null) return;

        try
        {
            string? activeName = null;
            try
            {
                // Fetched once so each entry can be compared by name inside ObjectInfoUtil. If
                // reading it fails, no entry is marked active.
                var activePosRep = repsMgr.ActivePositionalRepresentation;
                if (activePosRep != null)
                    activeName = activePosRep.Name;
            }
            catch { }

            foreach (PositionalRepresentation posrep in repsMgr.PositionalRepresentations)
            {
                try
                {
                    var info = ObjectInfoUtil.CreatePositionalRepresentationInfo(posrep, activeName);
                    // The name test scans the list already built, using ordinal, case-sensitive
                    // equality, so 'Open' and 'open' are both kept.
                    if (info != null && !result.Any(r => r.Name == info.Name))
                        result.Add(info);
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to get Positional Representation info for one rep");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to enumerate Positional Representations");
        }
    }

    /// <summary>
    /// Same procedure as for positional representations, applied to the design view collection and
    /// the active design view.
    /// </summary>
    private static void GetDesignViewRepresentations(RepresentationsManager? repsMgr, List<DesignViewRepresentationInfo> result)
    {
        if (repsMgr == null) return;

        try
        {
            string? activeName = null;
            try
            {
                var activeDVRep = repsMgr.ActiveDesignViewRepresentation;
                if (activeDVRep != null)
                    activeName = activeDVRep.Name;
            }
            catch { }

            foreach (DesignViewRepresentation dvRep in repsMgr.DesignViewRepresentations)
            {
                try
                {
                    var info = ObjectInfoUtil.CreateDesignViewRepresentationInfo(dvRep, activeName);
                    // Duplicates by exact name are dropped the same way as for positional
                    // representations, keeping the first.
                    if (info != null && !result.Any(r => r.Name == info.Name))
                        result.Add(info);
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to get Design View Representation info for one rep");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to enumerate Design View Representations");
        }
    }

    /// <summary>
    /// Whether a member-table row corresponds to a Model State included in the factory edit scope.
    /// Uses the factory MemberEditScope plus ModelStatesInEdit.
    /// </summary>
    private static bool IsModelStateInEditScope(ModelStates? modelStates, string? rowMemberName, bool rowIsActive)
    {
        // Rows without a name are never in scope, whatever scope kind the factory uses.
        if (modelStates == null || string.IsNullOrEmpty(rowMemberName))
            return false;

        // Scope kinds are tested in order. All members puts every row in scope. Active member puts
        // only the active row in scope. Any other kind falls through to the explicit
        // ModelStatesInEdit list.
        if (modelStates.MemberEditScope == MemberEditScopeEnum.kEditAllMembers)
            return true;

        if (modelStates.MemberEditScope == MemberEditScopeEnum.kEditActiveMember)
            return rowIsActive;

        // A null in-edit list under a multi-member scope means no row qualifies.
        var inEdit = modelStates.ModelStatesInEdit;
        if (inEdit == null)
            return false;

        // Names are matched exactly with ordinal comparison, unlike the case-insensitive lookups
        // used when editing. Example: with the in-edit list {Primary, Small}, row 'Small' returns
        // true and row 'small' returns false.
        foreach (object obj in inEdit)
        {
            // The cast throws for a non-ModelState element. The exception goes to the caller,
            // whose row-level catch then skips that row.
            var modelState = (ModelState)obj;
            if (string.Equals(modelState?.Name, rowMemberName, StringComparison.Ordinal))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Fills result from an iPart factory: the edit scope text, the row count, the column names,
    /// and then one entry per table row with its cell values keyed by column name. Column names are
    /// read first because each cell's key is looked up by the column's 1-based Index in that list.
    /// Any failure outside the per-item catches is logged and rethrown wrapped, so GetMemberTable
    /// turns it into a failed result.
    /// </summary>
    private static void GetiPartTable(PartComponentDefinition compDef, MemberTable result)
    {
        try
        {
            // A null factory is turned into an exception, so it is reported through the same
            // wrapped message as any other read failure.
            var iPartFactory = compDef.iPartFactory;
            if (iPartFactory == null)
                throw new Exception("Could not access iPart factory.");

            // Edit scope of the iPart factory indicator
            try
            {
                // Stored as the enum member name, for example kEditAllMembers. It stays unset if
                // reading it throws.
                result.MemberEditScope = iPartFactory.MemberEditScope.ToString();
            }
            catch { }

            // Get table using TableRows collection
            var tableRows = iPartFactory.TableRows;
            // RowCount reflects the full table, even when some rows fail to read below.
            result.RowCount = tableRows.Count;

            // Get default row index
            int? defaultRowIndex = null;
            try
            {
                // The default row is the active member. Its Index is compared with each row's
                // Index to set IsActive. If it cannot be read, no row is marked active.
                var defaultRow = iPartFactory.DefaultRow;
                if (defaultRow != null)
                    defaultRowIndex = defaultRow.Index;
            }
            catch { }

            // Get table using TableColumns collection
            var tableColumns = iPartFactory.TableColumns;
            int columnCount = tableColumns.Count;

            // Build column name list first
            foreach (iPartTableColumn column in iPartFactory.TableColumns)
            {
                try
                {
                    string? columnName = null;
                    try
                    {
                        // DisplayHeading is preferred and Heading is the fallback. If both are
                        // null or throw, the name becomes 'Column' plus the index, for example
                        // 'Column3'. An empty Heading is kept as an empty string because the null
                        // test no longer applies to it.
                        columnName = column.DisplayHeading;
                    }
                    catch { }

                    if (string.IsNullOrEmpty(columnName))
                    {
                        try
                        {
                            columnName = column.Heading;
                        }
                        catch { }
                    }

                    // The cell loop below reads ColumnNames[Index - 1], relying on columns being
                    // added in Index order starting at 1.
                    result.ColumnNames.Add(columnName ?? $"Column{column.Index}");
                }
                catch { }
            }

            // Iterate through all rows
            foreach (iPartTableRow row in tableRows)
            {
                try
                {
                    int rowIdx = row.Index;
                    // Compares against the nullable default index, so when no default row was
                    // found every row reads false.
                    bool isActive = rowIdx == defaultRowIndex;
                    var memberName = row.MemberName;
                    // No per-member list is consulted for iParts. A row is in scope when it is the
                    // active row or when the factory edits all members.
                    var isInEditScope = isActive || iPartFactory.MemberEditScope == MemberEditScopeEnum.kEditAllMembers;

                    var rowInfo = new MemberTableRowInfo
                    {
                        MemberName = memberName,
                        RowIndex = row.Index,
                        IsActive = isActive,
                        IsInEditScope = isInEditScope
                    };

                    // Iterate through all columns for this row
                    foreach (iPartTableColumn column in tableColumns)
                    {
                        try
                        {
                            int colIdx = column.Index;
                            // Example: a column with Index 2 uses ColumnNames[1] as its key and
                            // row[2] as its value. A null cell or value stores null. Columns with
                            // equal names overwrite each other, leaving the later column's value.
                            string columnName = result.ColumnNames[colIdx - 1];
                            string? cellValue = row[colIdx]?.Value?.ToString();
                            rowInfo.ColumnValues[columnName] = cellValue;
                        }
                        catch { }
                    }

                    // A row is added only after every column was attempted. Failed cells are
                    // simply absent from its ColumnValues.
                    result.Rows.Add(rowInfo);
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to get iPart row info for one row");
                }
            }
        }
        catch (Exception ex)
        {
            // The error is wrapped rather than swallowed, so the caller's catch can report a
            // message that names the iPart factory.
            LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to enumerate iPart factory members");
            throw new Exception("Error reading iPart factory: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Same procedure as GetiPartTable, applied to the iAssembly factory and its table types: edit
    /// scope text, row count, column names with the DisplayHeading, Heading and Column-index
    /// fallbacks, then rows keyed by column name. Failures outside the per-item catches are wrapped
    /// with an iAssembly message and rethrown.
    /// </summary>
    private static void GetiAssemblyTable(AssemblyComponentDefinition compDef, MemberTable result)
    {
        try
        {
            var iAssemblyFactory = compDef.iAssemblyFactory;
            if (iAssemblyFactory == null)
                throw new Exception("Could not access iAssembly factory.");

            // Edit scope of the iAssembly factory indicator
            try
            {
                // Stored as text exactly as for iParts, so callers can compare the two factory
                // kinds with the same strings.
                result.MemberEditScope = iAssemblyFactory.MemberEditScope.ToString();
            }
            catch { }

            // Get table using TableRows collection
            var tableRows = iAssemblyFactory.TableRows;
            // Counted from the full table, independently of how many rows are read successfully
            // below.
            result.RowCount = tableRows.Count;

            // Get default row index
            int? defaultRowIndex = null;
            try
            {
                // The active member is identified by the default row's Index, not by name, as in
                // the iPart reader.
                var defaultRow = iAssemblyFactory.DefaultRow;
                if (defaultRow != null)
                    defaultRowIndex = defaultRow.Index;
            }
            catch { }

            // Get table using TableColumns collection
            var tableColumns = iAssemblyFactory.TableColumns;
            int columnCount = tableColumns.Count;

            // Build column name list first
            foreach (iAssemblyTableColumn column in iAssemblyFactory.TableColumns)
            {
                try
                {
                    string? columnName = null;
                    try
                    {
                        columnName = column.DisplayHeading;
                    }
                    catch { }

                    if (string.IsNullOrEmpty(columnName))
                    {
                        try
                        {
                            columnName = column.Heading;
                        }
                        catch { }
                    }

                    // The synthetic name follows the same 'Column' plus index format, so column
                    // keys look alike across the three factory kinds.
                    result.ColumnNames.Add(columnName ?? $"Column{column.Index}");
                }
                catch { }
            }

            // Iterate through all rows
            foreach (iAssemblyTableRow row in tableRows)
            {
                try
                {
                    int rowIdx = row.Index;
                    bool isActive = rowIdx == defaultRowIndex;
                    var memberName = row.MemberName;
                    // As for iParts, only the active-member and all-members scope kinds are
                    // considered when setting IsInEditScope.
                    var isInEditScope = isActive || iAssemblyFactory.MemberEditScope == MemberEditScopeEnum.kEditAllMembers;

                    var rowInfo = new MemberTableRowInfo
                    {
                        MemberName = memberName,
                        RowIndex = row.Index,
                        IsActive = isActive,
                        IsInEditScope = isInEditScope
                    };

                    // Iterate through all columns for this row
                    foreach (iAssemblyTableColumn column in tableColumns)
                    {
                        try
                        {
                            int colIdx = column.Index;
                            // Keys come from ColumnNames by 1-based index minus one, as in
                            // GetiPartTable.
                            string columnName = result.ColumnNames[colIdx - 1];
                            string? cellValue = row[colIdx]?.Value?.ToString();
                            rowInfo.ColumnValues[columnName] = cellValue;
                        }
                        catch { }
                    }

                    result.Rows.Add(rowInfo);
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to get iAssembly row info for one row");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to enumerate iAssembly factory members");
            throw new Exception("Error reading iAssembly factory: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Reads the model state table of a part or assembly definition. compDef is typed as object so
    /// one method serves both, and any other type throws NotSupportedException, which is wrapped
    /// below. Unlike the iPart reader, the active row is found by comparing member names with
    /// ActiveModelState.Name. Edit scope comes from IsModelStateInEditScope, which also honours
    /// explicit multi-member lists.
    /// </summary>
    private static void GetModelStateTable(object compDef, Document doc, MemberTable result)
    {
        try
        {
            ModelStates modelStates;
            if (compDef is PartComponentDefinition partCompDef)
            {
                modelStates = partCompDef.ModelStates;
            }
            else if (compDef is AssemblyComponentDefinition asmCompDef)
            {
                modelStates = asmCompDef.ModelStates;
            }
            else
            {
                throw new System.NotSupportedException();
            }

            // Member edit scope of the ModelStates indicator
            try
            {
                // Model state factories report their scope through the ModelStates collection
                // rather than through a factory object.
                result.MemberEditScope = modelStates.MemberEditScope.ToString();
            }
            catch { }

            // Get table using TableRows collection
            var modelStateTable = modelStates.ModelStateTable;
            var tableRows = modelStateTable.TableRows;
            // The next statement dereferences ActiveModelState directly, so a document without an
            // active model state fails the whole read through the outer catch.
            result.RowCount = tableRows.Count;

            // Get active member name
            var activeMemberName = (modelStates.ActiveModelState!).Name;

            // Get table using TableColumns collection
            var tableColumns = modelStateTable.TableColumns;
            int columnCount = tableColumns.Count;

            // Build column name list first
            foreach (ModelStateTableColumn column in modelStateTable.TableColumns)
            {
                try
                {
                    string? columnName = null;
                    try
                    {
                        columnName = column.DisplayHeading;
                    }
                    catch { }

                    if (string.IsNullOrEmpty(columnName))
                    {
                        try
                        {
                            columnName = column.Heading;
                        }
                        catch { }
                    }

                    // Column names follow the same fallback chain as the iPart and iAssembly
                    // readers.
                    result.ColumnNames.Add(columnName ?? $"Column{column.Index}");
                }
                catch { }
            }

            // Iterate through all rows
            foreach (ModelStateTableRow row in tableRows)
            {
                try
                {
                    var memberName = row.MemberName;
                    // An ordinal, case-sensitive match with the active model state's name decides
                    // IsActive.
                    bool isActive = memberName == activeMemberName;

                    var rowInfo = new MemberTableRowInfo
                    {
                        MemberName = memberName,
                        RowIndex = row.Index,
                        IsActive = isActive,
                        IsInEditScope = IsModelStateInEditScope(modelStates, memberName, isActive)
                    };

                    // Iterate through all columns for this row
                    foreach (ModelStateTableColumn column in tableColumns)
                    {
                        try
                        {
                            int colIdx = column.Index;
                            string columnName = result.ColumnNames[colIdx - 1];
                            // Cell keys and values are resolved exactly as in the iPart reader, by
                            // 1-based column index.
                            string? cellValue = row[colIdx]?.Value?.ToString();
                            rowInfo.ColumnValues[columnName] = cellValue;
                        }
                        catch { }
                    }

                    result.Rows.Add(rowInfo);
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to get Model State info for one row");
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to enumerate Model States");
            // The wrapped message names Model States, so the caller can tell this failure apart
            // from an iPart or iAssembly read failure.
            throw new Exception("Error reading Model States: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Applies the cell edits first, then the default row, to an iPart factory table. Columns are
    /// resolved by the same DisplayHeading, Heading or Column-index names GetMemberTable returns,
    /// so names read earlier can be sent back unchanged. An edit whose row or column cannot be
    /// found is logged and skipped, and so is one that throws. Only edits whose assignment
    /// completed count in CellsUpdated. Errors outside those per-edit catches are logged and
    /// rethrown wrapped, which EditMemberTable turns into Rollback.
    /// </summary>
    private static void UpdateiPartTable(PartComponentDefinition compDef, List<MemberTableCellUpdate>? cellUpdates, int? defaultRowIndex, string? defaultRowName, UpdateMemberTableResult result)
    {
        try
        {
            var iPartFactory = compDef.iPartFactory;
            if (iPartFactory == null)
                throw new Exception("Could not access iPart factory.");

            // Update cell values
            if (cellUpdates != null && cellUpdates.Count > 0)
            {
                // Both collections are fetched only when there are edits to apply, so a
                // default-row-only call never builds the column map.
                var tableColumns = iPartFactory.TableColumns;
                var tableRows = iPartFactory.TableRows;

                // Build column name to index mapping
                var columnNameToIndex = new Dictionary<string, int>();
                foreach (iPartTableColumn column in tableColumns)
                {
                    try
                    {
                        string? columnName = null;
                        try
                        {
                            columnName = column.DisplayHeading;
                        }
                        catch { }

                        if (string.IsNullOrEmpty(columnName))
                        {
                            try
                            {
                                columnName = column.Heading;
                            }
                            catch { }
                        }

                        string finalColumnName = columnName ?? $"Column{column.Index}";
                        // The indexer assignment lets a later column with the same name replace an
                        // earlier one instead of throwing, so a duplicated heading maps to its
                        // last column.
                        columnNameToIndex[finalColumnName] = column.Index;
                    }
                    catch { }
                }

                // Process each cell update
                foreach (var cellUpdate in cellUpdates)
                {
                    try
                    {
                        iPartTableRow? targetRow = null;
                        if (cellUpdate.RowIndex.HasValue)
                        {
                            // RowIndex is passed straight to the collection, which the tool
                            // describes as 1-based. An out-of-range index throws and lands in this
                            // edit's catch, skipping only this edit.
                            targetRow = tableRows[(int)cellUpdate.RowIndex.Value];
                        }
                        else if (!string.IsNullOrEmpty(cellUpdate.MemberName))
                        {
                            foreach (iPartTableRow row in tableRows)
                            {
                                // Name lookup is case-insensitive and takes the first match. When
                                // both RowIndex and MemberName are given, RowIndex wins.
                                if (string.Equals(row.MemberName, cellUpdate.MemberName, StringComparison.OrdinalIgnoreCase))
                                {
                                    targetRow = row;
                                    break;
                                }
                            }
                        }
                        if (targetRow == null)
                        {
                            LoggerService.Get(nameof(RepresentationTools)).LogWarning("Row not found for update: RowIndex={RowIndex}, MemberName={MemberName}", cellUpdate.RowIndex, cellUpdate.MemberName);
                            continue;
                        }
                        // ColumnName must match exactly, because the dictionary uses the default
                        // ordinal, case-sensitive comparison. Example: 'Length' finds a column
                        // headed 'Length', while 'length' is skipped with a warning.
                        if (!columnNameToIndex.TryGetValue(cellUpdate.ColumnName, out int colIndex))
                        {
                            LoggerService.Get(nameof(RepresentationTools)).LogWarning("Column not found: {ColumnName}", cellUpdate.ColumnName);
                            continue;
                        }
                        iPartTableCell? targetCell = targetRow[colIndex];
                        // A null cell is skipped silently, without a warning and without being
                        // counted.
                        if (targetCell != null)
                        {
                            // The string is written as given. The factory parses or refuses it,
                            // and a refusal throws into this edit's catch.
                            targetCell.Value = cellUpdate.Value;
                            result.CellsUpdated++;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to update cell: RowIndex={RowIndex}, MemberName={MemberName}, ColumnName={ColumnName}",
                            cellUpdate.RowIndex, cellUpdate.MemberName, cellUpdate.ColumnName);
                    }
                }
            }

            // Set default row
            if (defaultRowIndex.HasValue || !string.IsNullOrEmpty(defaultRowName))
            {
                // Runs after the cell edits, so the newly active row already holds the edited
                // values. An index wins over a name. An unknown name leaves the default unchanged
                // and DefaultRowSet false, while a bad index throws and fails the whole call.
                iPartTableRow? targetRow = null;
                if (defaultRowIndex.HasValue)
                {
                    targetRow = iPartFactory.TableRows[defaultRowIndex.Value];
                }
                else if (!string.IsNullOrEmpty(defaultRowName))
                {
                    foreach (iPartTableRow row in iPartFactory.TableRows)
                    {
                        // The same case-insensitive, first-match rule used for cell edits applies
                        // to the default row name.
                        if (string.Equals(row.MemberName, defaultRowName, StringComparison.OrdinalIgnoreCase))
                        {
                            targetRow = row;
                            break;
                        }
                    }
                }

                if (targetRow != null)
                {
                    iPartFactory.DefaultRow = targetRow;
                    result.DefaultRowSet = true;
                    // Reports the row's actual member name, which may differ in case from the
                    // requested defaultRowName.
                    result.DefaultRowName = targetRow.MemberName;
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogError(ex, "Failed to update iPart factory table");
            // Wrapping keeps the factory kind in the message that EditMemberTable returns.
            throw new Exception("Error updating iPart factory: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Same steps as UpdateiPartTable, applied to an iAssembly factory: build the column map,
    /// resolve each edit's row and column with logged skips, then apply an optional default row,
    /// index before name.
    /// </summary>
    private static void UpdateiAssemblyTable(AssemblyComponentDefinition compDef, List<MemberTableCellUpdate>? cellUpdates, int? defaultRowIndex, string? defaultRowName, UpdateMemberTableResult result)
    {
        try
        {
            var iAssemblyFactory = compDef.iAssemblyFactory;
            if (iAssemblyFactory == null)
                throw new Exception("Could not access iAssembly factory.");

            // Update cell values
            if (cellUpdates != null && cellUpdates.Count > 0)
            {
                var tableColumns = iAssemblyFactory.TableColumns;
                var tableRows = iAssemblyFactory.TableRows;

                // Build column name to index mapping
                var columnNameToIndex = new Dictionary<string, int>();
                foreach (iAssemblyTableColumn column in tableColumns)
                {
                    try
                    {
                        string? columnName = null;
                        try
                        {
                            columnName = column.DisplayHeading;
                        }
                        catch { }

                        if (string.IsNullOrEmpty(columnName))
                        {
                            try
                            {
                                columnName = column.Heading;
                            }
                            catch { }
                        }

                        string finalColumnName = columnName ?? $"Column{column.Index}";
                        // Duplicate headings resolve to the last column that carries them, as in
                        // the iPart updater.
                        columnNameToIndex[finalColumnName] = column.Index;
                    }
                    catch { }
                }

                // Process each cell update
                foreach (var cellUpdate in cellUpdates)
                {
                    try
                    {
                        iAssemblyTableRow? targetRow = null;
                        if (cellUpdate.RowIndex.HasValue)
                        {
                            // RowIndex goes directly to the collection, and an invalid index only
                            // skips this one edit.
                            targetRow = tableRows[cellUpdate.RowIndex.Value];
                        }
                        else if (!string.IsNullOrEmpty(cellUpdate.MemberName))
                        {
                            foreach (iAssemblyTableRow row in tableRows)
                            {
                                if (string.Equals(row.MemberName, cellUpdate.MemberName, StringComparison.OrdinalIgnoreCase))
                                {
                                    targetRow = row;
                                    break;
                                }
                            }
                        }
                        if (targetRow == null)
                        {
                            LoggerService.Get(nameof(RepresentationTools)).LogWarning("Row not found for update: RowIndex={RowIndex}, MemberName={MemberName}", cellUpdate.RowIndex, cellUpdate.MemberName);
                            continue;
                        }
                        // Column names are matched case-sensitively and must come from the names
                        // GetMemberTable produced.
                        if (!columnNameToIndex.TryGetValue(cellUpdate.ColumnName, out int colIndex))
                        {
                            LoggerService.Get(nameof(RepresentationTools)).LogWarning("Column not found: {ColumnName}", cellUpdate.ColumnName);
                            continue;
                        }
                        iAssemblyTableCell? targetCell = targetRow[colIndex];
                        if (targetCell != null)
                        {
                            targetCell.Value = cellUpdate.Value;
                            result.CellsUpdated++;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to update cell: RowIndex={RowIndex}, MemberName={MemberName}, ColumnName={ColumnName}",
                            cellUpdate.RowIndex, cellUpdate.MemberName, cellUpdate.ColumnName);
                    }
                }
            }

            // Set default row
            if (defaultRowIndex.HasValue || !string.IsNullOrEmpty(defaultRowName))
            {
                iAssemblyTableRow? targetRow = null;
                if (defaultRowIndex.HasValue)
                {
                    // An index outside the table throws here and is wrapped by the outer catch,
                    // failing the whole call.
                    targetRow = iAssemblyFactory.TableRows[defaultRowIndex.Value];
                }
                else if (!string.IsNullOrEmpty(defaultRowName))
                {
                    foreach (iAssemblyTableRow row in iAssemblyFactory.TableRows)
                    {
                        if (string.Equals(row.MemberName, defaultRowName, StringComparison.OrdinalIgnoreCase))
                        {
                            targetRow = row;
                            break;
                        }
                    }
                }

                if (targetRow != null)
                {
                    // Assigning the default row is what makes the member active, as in the
                    // activate helper for iAssemblies.
                    iAssemblyFactory.DefaultRow = targetRow;
                    result.DefaultRowSet = true;
                    result.DefaultRowName = targetRow.MemberName;
                }
            }
        }
        catch (Exception ex)
        {
            LoggerService.Get(nameof(RepresentationTools)).LogError(ex, "Failed to update iAssembly factory table");
            throw new Exception("Error updating iAssembly factory: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Model state counterpart of UpdateiPartTable. Cells are edited through the model state table,
    /// but the default row is applied by activating the model state whose name matches the row's
    /// MemberName, rather than by assigning a default row. compDef is an object so parts and
    /// assemblies share the method. Any other type throws NotSupportedException, which is wrapped
    /// below.
    /// </summary>
    private static void UpdateModelStateTable(object compDef, Document doc, List<MemberTableCellUpdate>? cellUpdates, int? defaultRowIndex, string? defaultRowName, UpdateMemberTableResult result)
    {
        try
        {
            ModelStates modelStates;
            if (compDef is PartComponentDefinition partCompDef)
            {
                modelStates = partCompDef.ModelStates;
            }
            else if (compDef is AssemblyComponentDefinition asmCompDef)
            {
                modelStates = asmCompDef.ModelStates;
            }
            else
            {
                throw new System.NotSupportedException();
            }

            var modelStateTable = modelStates.ModelStateTable;

            // A missing table throws, which becomes Rollback status in EditMemberTable.
            if (modelStateTable == null)
                throw new Exception("Could not access ModelState table.");

            // Update cell values
            if (cellUpdates != null && cellUpdates.Count > 0)
            {
                var tableColumns = modelStateTable.TableColumns;
                var tableRows = modelStateTable.TableRows;

                // Build column name to index mapping
                var columnNameToIndex = new Dictionary<string, int>();
                foreach (ModelStateTableColumn column in tableColumns)
                {
                    try
                    {
                        string? columnName = null;
                        try
                        {
                            columnName = column.DisplayHeading;
                        }
                        catch { }

                        if (string.IsNullOrEmpty(columnName))
                        {
                            try
                            {
                                columnName = column.Heading;
                            }
                            catch { }
                        }

                        string finalColumnName = columnName ?? $"Column{column.Index}";
                        // Built only when edits are present, with the same fallbacks and last-wins
                        // duplicate handling as the iPart map.
                        columnNameToIndex[finalColumnName] = column.Index;
                    }
                    catch { }
                }

                // Process each cell update
                foreach (var cellUpdate in cellUpdates)
                {
                    try
                    {
                        // ModelStateTableRow uses MemberName to find the row
                        ModelStateTableRow? targetRow = null;
                        if (cellUpdate.RowIndex.HasValue)
                        {
                            // Use int index, not string MemberName
                            targetRow = tableRows[cellUpdate.RowIndex.Value];
                        }
                        else if (!string.IsNullOrEmpty(cellUpdate.MemberName))
                        {
                            foreach (ModelStateTableRow row in tableRows)
                            {
                                // Case-insensitive and first match, like the iPart and iAssembly
                                // updaters.
                                if (string.Equals(row.MemberName, cellUpdate.MemberName, StringComparison.OrdinalIgnoreCase))
                                {
                                    targetRow = row;
                                    break;
                                }
                            }
                        }

                        if (targetRow == null)
                        {
                            LoggerService.Get(nameof(RepresentationTools)).LogWarning("Row not found for update: RowIndex={RowIndex}, MemberName={MemberName}",
                                cellUpdate.RowIndex, cellUpdate.MemberName);
                            continue;
                        }

                        if (!columnNameToIndex.TryGetValue(cellUpdate.ColumnName, out int colIndex))
                        {
                            LoggerService.Get(nameof(RepresentationTools)).LogWarning("Column not found: {ColumnName}", cellUpdate.ColumnName);
                            continue;
                        }

                        // A null cell is skipped without a warning, and CellsUpdated is
                        // incremented only after the assignment returns.
                        ModelStateTableCell? targetCell = targetRow[colIndex];
                        if (targetCell != null)
                        {
                            targetCell.Value = cellUpdate.Value;
                            result.CellsUpdated++;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to update cell: RowIndex={RowIndex}, MemberName={MemberName}, ColumnName={ColumnName}",
                            cellUpdate.RowIndex, cellUpdate.MemberName, cellUpdate.ColumnName);
                    }
                }
            }

            // Set default row (activate ModelState)
            if (defaultRowIndex.HasValue || !string.IsNullOrEmpty(defaultRowName))
            {
                ModelStateTableRow? targetRow = null;
                if (defaultRowIndex.HasValue)
                {
                    // Use int index
                    targetRow = modelStateTable.TableRows[(int)defaultRowIndex.Value];
                }
                else if (!string.IsNullOrEmpty(defaultRowName))
                {
                    foreach (ModelStateTableRow row in modelStateTable.TableRows)
                    {
                        if (string.Equals(row.MemberName, defaultRowName, StringComparison.OrdinalIgnoreCase))
                        {
                            targetRow = row;
                            break;
                        }
                    }
                }

                if (targetRow != null)
                {
                    // The row's member name is the key into ModelStates. DefaultRowSet is set only
                    // after Activate returns, so a failed activation leaves it false.
                    var modelState = modelStates[targetRow.MemberName];
                    if (modelState != null)
                    {
                        modelState.Activate();
                        result.DefaultRowSet = true;
                        result.DefaultRowName = targetRow.MemberName;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Logged as an error, not a warning, because this path fails the whole batch.
            LoggerService.Get(nameof(RepresentationTools)).LogError(ex, "Failed to update ModelState factory table");
            throw new Exception("Error updating ModelState factory: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Activates a model state by exact name through the ModelStates indexer and reports the switch
    /// from the previously active name when the two differ. The document must be a part or
    /// assembly, and TryGetComponentModelStates supplies the error message otherwise. An unknown
    /// name ends either in the not-found message, when the indexer returns null, or in the catch
    /// with the exception text, when it throws.
    /// </summary>
    private static bool ActivateModelState(Document doc, string name, out string? message)
    {
        message = null;
        ModelStates? modelStates = null;
        if (!TryGetComponentModelStates(doc, out modelStates, out var err))
        {
            message = err;
            return false;
        }

        try
        {
            // Get current model state name from the collection
            string? currentName = null;
            // The previous name is read before Activate so the message can say what changed.
            // Failing to read it does not block the switch.
            try
            {
                var current = modelStates!.ActiveModelState;
                if (current != null)
                    currentName = current.Name;
            }
            catch { }

            var target = modelStates![name];
            if (target != null)
            {
                target.Activate();
                // Example: active 'Primary' and name 'Small' give 'Switched Model State from
                // 'Primary' to 'Small''. Activating the state that is already active, or
                // activating when no previous name is known, gives 'Activated Model State
                // 'Small''. The comparison here is case-sensitive.
                if (!string.IsNullOrEmpty(currentName) && currentName != name)
                    message = $"Switched Model State from '{currentName}' to '{name}'";
                else
                    message = $"Activated Model State '{name}'";
                return true;
            }

            message = $"Model State '{name}' not found.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate Model State '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Assembly-only counterpart of ActivateModelState for positional representations. It checks
    /// the manager and the collection for null before activating by name through the collection
    /// indexer, and it uses the same switch-or-activated message rule.
    /// </summary>
    private static bool ActivatePositionalRepresentation(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "Positional Representations are only available in assemblies.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;

        try
        {
            // Either link in the chain may be null, and both cases give the same manager error
            // message.
            var repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
            if (repsMgr == null)
            {
                message = "Could not access Representations Manager.";
                return false;
            }

            var posReps = repsMgr.PositionalRepresentations;
            if (posReps == null)
            {
                message = "Could not access Positional Representations.";
                return false;
            }

            // Get current positional rep name
            string? currentName = null;
            try
            {
                var current = repsMgr.ActivePositionalRepresentation;
                if (current != null)
                    currentName = current.Name;
            }
            catch { }

            // A lookup that throws for an unknown name is handled by the outer catch, so the
            // caller sees the exception text instead of the not-found message.
            var posRep = posReps[name];
            if (posRep != null)
            {
                posRep.Activate();
                if (!string.IsNullOrEmpty(currentName) && currentName != name)
                    message = $"Switched Positional Representation from '{currentName}' to '{name}'";
                else
                    message = $"Activated Positional Representation '{name}'";
                return true;
            }

            message = $"Positional Representation '{name}' not found.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate Positional Representation '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Works for parts and assemblies by taking the RepresentationsManager from either component
    /// definition. Drawings and other types are refused before any lookup. Otherwise it follows the
    /// same sequence as the other activators: read the current name, look up the target, activate
    /// it, and build the message.
    /// </summary>
    private static bool ActivateDesignViewRepresentation(Document doc, string name, out string? message)
    {
        message = null;

        RepresentationsManager? repsMgr = null;
        if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
        {
            var partDoc = doc as PartDocument;
            repsMgr = partDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
            var asmDoc = doc as AssemblyDocument;
            repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else
        {
            message = "Design View Representations are only available in parts and assemblies.";
            return false;
        }

        // The null test sits outside the guarded block, because obtaining the manager above is not
        // itself guarded.
        if (repsMgr == null)
        {
            message = "Could not access Representations Manager.";
            return false;
        }

        try
        {
            var dvReps = repsMgr.DesignViewRepresentations;
            if (dvReps == null)
            {
                message = "Could not access Design View Representations.";
                return false;
            }

            // Get current design view rep name
            string? currentName = null;
            try
            {
                var current = repsMgr.ActiveDesignViewRepresentation;
                if (current != null)
                    currentName = current.Name;
            }
            catch { }

            var dvRep = dvReps[name];
            if (dvRep != null)
            {
                dvRep.Activate();
                // The switch message uses case-sensitive comparison, like the model state and
                // positional activators.
                if (!string.IsNullOrEmpty(currentName) && currentName != name)
                    message = $"Switched Design View Representation from '{currentName}' to '{name}'";
                else
                    message = $"Activated Design View Representation '{name}'";
                return true;
            }

            message = $"Design View Representation '{name}' not found.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate Design View Representation '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Toggles a sheet metal part between its folded model and its flat pattern. The name is
    /// matched case-insensitively: 'FlatPattern' or 'Flat' enters the flat pattern with Edit,
    /// 'Folded' or 'Model' leaves it with ExitEdit, and any other word fails. Non-part documents,
    /// and parts whose definition is not sheet metal, are refused first.
    /// </summary>
    private static bool ActivateSheetMetalState(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
        {
            message = "Sheet metal states are only available in part documents.";
            return false;
        }

        var partDoc = doc as PartDocument;
        // The as-cast yields null for an ordinary part definition, which the check below reports
        // as not sheet metal.
        var smCompDef = partDoc?.ComponentDefinition as SheetMetalComponentDefinition;

        if (smCompDef == null)
        {
            message = "Document is not a sheet metal part.";
            return false;
        }

        try
        {
            // Get current sheet metal state
            string currentState = "Folded";
            try
            {
                // Uses the same ActivatedObject identity test as GetRepresentations to detect the
                // current view. An error here leaves the state as Folded.
                var activatedObject = partDoc!.ActivatedObject;
                if (smCompDef.FlatPattern != null && activatedObject == (object)smCompDef.FlatPattern)
                    currentState = "FlatPattern";
            }
            catch { }

            if (string.Equals(name, "FlatPattern", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(name, "Flat", StringComparison.OrdinalIgnoreCase))
            {
                // Entering the flat pattern needs one to exist. This call does not create a flat
                // pattern.
                if (!smCompDef.HasFlatPattern)
                {
                    message = "Flat pattern does not exist. Create a flat pattern first.";
                    return false;
                }

                smCompDef.FlatPattern.Edit();
                // Example: currently Folded with name 'flat' gives 'Switched sheet metal view from
                // Folded to FlatPattern'. Asking for the flat pattern while already in it gives
                // 'Activated Flat Pattern view'.
                message = currentState != "FlatPattern"
                    ? $"Switched sheet metal view from {currentState} to FlatPattern"
                    : "Activated Flat Pattern view";
                return true;
            }
            else if (string.Equals(name, "Folded", StringComparison.OrdinalIgnoreCase) ||
                     string.Equals(name, "Model", StringComparison.OrdinalIgnoreCase))
            {
                // Without a flat pattern, FlatPattern is null and the call is skipped, so asking
                // for Folded on a part without one still succeeds.
                smCompDef.FlatPattern?.ExitEdit();
                message = currentState != "Folded"
                    ? $"Switched sheet metal view from {currentState} to Folded"
                    : "Activated Folded (3D) view";
                return true;
            }

            // Any other name, including an empty one, fails without changing the view.
            message = $"Unknown sheet metal state '{name}'. Use 'Folded' or 'FlatPattern'.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate sheet metal state '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Makes a named iPart member active by assigning it as the factory's DefaultRow. The member is
    /// found by a case-insensitive scan of the table rows, and the first match wins. The previous
    /// member name is read from DefaultRow before the change so the message can report it. Only
    /// part documents that are iPart factories are accepted.
    /// </summary>
    private static bool ActivateiPartMember(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
        {
            message = "iPart members are only available in part documents.";
            return false;
        }

        var partDoc = doc as PartDocument;
        var compDef = partDoc?.ComponentDefinition;

        if (compDef == null)
        {
            message = "Could not access component definition.";
            return false;
        }

        // Members and plain parts are refused here. Only the factory document owns the table whose
        // default row can be changed.
        if (!compDef.IsiPartFactory)
        {
            message = "Document is not an iPart factory. Use iPartMember representation type only with iPart factory documents.";
            return false;
        }

        try
        {
            var iPartFactory = compDef.iPartFactory;
            if (iPartFactory == null)
            {
                message = "Could not access iPart factory.";
                return false;
            }

            // Get current member name
            string? currentName = null;
            try
            {
                var current = iPartFactory.DefaultRow;
                if (current != null)
                    currentName = current.MemberName;
            }
            catch { }

            // Find the member row by name
            iPartTableRow? targetRow = null;
            foreach (iPartTableRow row in iPartFactory.TableRows)
            {
                if (string.Equals(row.MemberName, name, StringComparison.OrdinalIgnoreCase))
                {
                    targetRow = row;
                    break;
                }
            }

            if (targetRow != null)
            {
                iPartFactory.DefaultRow = targetRow;
                // Here the switch test is case-insensitive, unlike ActivateModelState, so 'm4'
                // against an active 'M4' reports 'Activated iPart member' rather than a switch.
                if (!string.IsNullOrEmpty(currentName) && !string.Equals(currentName, name, StringComparison.OrdinalIgnoreCase))
                    message = $"Switched iPart member from '{currentName}' to '{name}'";
                else
                    message = $"Activated iPart member '{name}'";
                return true;
            }

            // The message points the caller to get_member_table, whose MemberName values are
            // exactly what this scan compares against.
            message = $"iPart member '{name}' not found. Use get_member_table to see available members.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate iPart member '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Same procedure as ActivateiPartMember for iAssembly factories in assembly documents: a
    /// case-insensitive row scan, DefaultRow assignment, and a message that reports any switch.
    /// </summary>
    private static bool ActivateiAssemblyMember(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "iAssembly members are only available in assembly documents.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;
        var compDef = asmDoc?.ComponentDefinition;

        if (compDef == null)
        {
            message = "Could not access component definition.";
            return false;
        }

        if (!compDef.IsiAssemblyFactory)
        {
            message = "Document is not an iAssembly factory. Use iAssemblyMember representation type only with iAssembly factory documents.";
            return false;
        }

        try
        {
            var iAssemblyFactory = compDef.iAssemblyFactory;
            if (iAssemblyFactory == null)
            {
                message = "Could not access iAssembly factory.";
                return false;
            }

            // Get current member name
            string? currentName = null;
            try
            {
                var current = iAssemblyFactory.DefaultRow;
                if (current != null)
                    currentName = current.MemberName;
            }
            catch { }

            // Find the member row by name
            iAssemblyTableRow? targetRow = null;
            foreach (iAssemblyTableRow row in iAssemblyFactory.TableRows)
            {
                if (string.Equals(row.MemberName, name, StringComparison.OrdinalIgnoreCase))
                {
                    targetRow = row;
                    break;
                }
            }

            if (targetRow != null)
            {
                // Assigning DefaultRow is the activation. No separate activate call is made.
                iAssemblyFactory.DefaultRow = targetRow;
                if (!string.IsNullOrEmpty(currentName) && !string.Equals(currentName, name, StringComparison.OrdinalIgnoreCase))
                    message = $"Switched iAssembly member from '{currentName}' to '{name}'";
                else
                    message = $"Activated iAssembly member '{name}'";
                return true;
            }

            message = $"iAssembly member '{name}' not found. Use get_member_table to see available members.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate iAssembly member '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Activates a drawing sheet found by a case-insensitive match on its full name, including the
    /// ':n' instance suffix, for example 'Sheet:2'. When no sheet matches, the message lists every
    /// sheet name so the caller can retry with an exact one.
    /// </summary>
    private static bool ActivateDrawingSheet(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kDrawingDocumentObject)
        {
            message = "Drawing sheets are only available in drawing documents.";
            return false;
        }

        var dwgDoc = doc as DrawingDocument;
        if (dwgDoc == null)
        {
            message = "Could not access drawing document.";
            return false;
        }

        try
        {
            var sheets = dwgDoc.Sheets;
            if (sheets == null)
            {
                message = "Could not access drawing sheets.";
                return false;
            }

            // Get current sheet name
            string? currentName = null;
            try
            {
                var current = dwgDoc.ActiveSheet;
                if (current != null)
                    currentName = current.Name;
            }
            catch { }

            // Find the sheet by name
            Sheet? targetSheet = null;
            foreach (Sheet sheet in sheets)
            {
                if (string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    targetSheet = sheet;
                    break;
                }
            }

            if (targetSheet != null)
            {
                targetSheet.Activate();
                // Case-insensitive comparison with the previous sheet name decides between the
                // switched and activated wording.
                if (!string.IsNullOrEmpty(currentName) && !string.Equals(currentName, name, StringComparison.OrdinalIgnoreCase))
                    message = $"Switched drawing sheet from '{currentName}' to '{name}'";
                else
                    message = $"Activated drawing sheet '{name}'";
                return true;
            }

            // Example: 'Sheet:4' in a drawing with sheets 'Sheet:1' and 'Sheet:2' gives 'Drawing
            // sheet 'Sheet:4' not found. Available sheets: Sheet:1, Sheet:2'.
            message = $"Drawing sheet '{name}' not found. Available sheets: {string.Join(", ", sheets.Cast<Sheet>().Select(s => s.Name))}";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to activate drawing sheet '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Adds a model state after checking that the name is unused, then optionally points its BOM at
    /// a parent model state. The optional parent comes from
    /// operationParameters['setBomReferenceToModelState'] and is allowed only for assemblies. A
    /// non-string value is ignored as if the key were absent. If the new state is created but the
    /// BOM reference is refused, the method returns false with a message stating both facts.
    /// </summary>
    private static bool CreateModelState(Document doc, string name, Dictionary<string, object?>? operationParameters, out string? message)
    {
        message = null;

        ModelStates? modelStates = null;
        if (!TryGetComponentModelStates(doc, out modelStates, out var err))
        {
            message = err;
            return false;
        }

        string? setBomReferenceToModelState = null;
        // TryGetStringFromObj trims the value and refuses blank text, arrays and non-string JSON,
        // so only a real name turns on the BOM step.
        if (operationParameters != null
            && operationParameters.TryGetValue("setBomReferenceToModelState", out var setBomObj)
            && TryGetStringFromObj(setBomObj, out var parentName))
        {
            setBomReferenceToModelState = parentName;
        }

        // This test runs before the model state is added, so a part request that names a parent
        // creates nothing.
        if (!string.IsNullOrWhiteSpace(setBomReferenceToModelState)
            && doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "Model State BOM references are only supported in assembly documents (.iam), not in part documents (.ipt).";
            return false;
        }

        try
        {
            // Name collision check. Add is reached only when this lookup finds nothing, whether
            // the indexer returns null or throws.
            if (modelStates![name] != null)
            {
                message = $"Model State '{name}' already exists.";
                return false;
            }
        }
        catch
        {
            // item not found is acceptable
        }

        try
        {
            var ms = modelStates!.Add(name);
            if (ms != null)
            {
                // The BOM reference is set on the new state straight after Add, inside the same
                // transaction as the creation.
                if (!string.IsNullOrWhiteSpace(setBomReferenceToModelState))
                {
                    if (!SetModelStateBomDelegation(modelStates, ms, setBomReferenceToModelState, out var delegationMessage))
                    {
                        // The message combines the creation and the refused reference, and carries
                        // the refusal reason from SetModelStateBomDelegation.
                        message = $"Created Model State '{name}', but could not set BOM reference to '{setBomReferenceToModelState}': {delegationMessage}";
                        return false;
                    }
                    // On success the delegation helper's message replaces the plain creation
                    // message. It names both the new state and its parent.
                    message = delegationMessage;
                    return true;
                }

                message = $"Created Model State '{name}'";
                return true;
            }

            message = $"Failed to create Model State '{name}'.";
            return false;
        }
        catch (Exception ex)
        {
            // On failure the active model state is checked for the substitute type so that case
            // gets a specific reason. Otherwise the exception text is returned.
            var current = modelStates!.ActiveModelState;
            if (current != null && current.ModelStateType == ModelStateTypeEnum.kSubstituteModelStateType)
            {
                message = "Cannot create a new Model State while the active Model State is a substitute.";
            }
            else
            {
                message = $"Failed to create Model State '{name}': {ex.Message}";
            }
            return false;
        }
    }

    /// <summary>
    /// Adds a positional representation to a standard assembly. Weldment assemblies are detected
    /// through ObjectInfoUtil.GetInventorDocSubType and refused before the manager is touched. The
    /// name must not already resolve through the collection indexer, and a lookup that throws
    /// counts as the name being free.
    /// </summary>
    private static bool CreatePositionalRepresentation(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "Positional Representations are only available in assemblies.";
            return false;
        }

        if (Utilities.ObjectInfoUtil.GetInventorDocSubType(doc) == Utilities.DocumentSubTypeEnum.WeldmentAssembly)
        {
            message = "Weldment assemblies do not support create, delete, or rename for positional representations.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;

        try
        {
            var repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
            if (repsMgr == null)
            {
                message = "Could not access Representations Manager.";
                return false;
            }

            var posReps = repsMgr.PositionalRepresentations;
            if (posReps == null)
            {
                message = "Could not access Positional Representations.";
                return false;
            }

            // Check if already exists
            try
            {
                // A non-null hit blocks creation. A throwing lookup is caught by the empty catch
                // below and treated as the name being absent.
                var existing = posReps[name];
                if (existing != null)
                {
                    message = $"Positional Representation '{name}' already exists.";
                    return false;
                }
            }
            catch { }

            // A null return from Add is reported as a failure without exception text.
            var newPosRep = posReps.Add(name);
            if (newPosRep != null)
            {
                message = $"Created Positional Representation '{name}'";
                return true;
            }

            message = $"Failed to create Positional Representation '{name}'.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to create Positional Representation '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Adds a design view representation to a part or assembly after confirming the name is unused.
    /// It applies the same lookup-as-existence test as for positional representations. Add is
    /// called with false as its second argument.
    /// </summary>
    private static bool CreateDesignViewRepresentation(Document doc, string name, out string? message)
    {
        message = null;

        RepresentationsManager? repsMgr = null;
        if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
        {
            var partDoc = doc as PartDocument;
            repsMgr = partDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
            var asmDoc = doc as AssemblyDocument;
            repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else
        {
            message = "Design View Representations are only available in parts and assemblies.";
            return false;
        }

        if (repsMgr == null)
        {
            message = "Could not access Representations Manager.";
            return false;
        }

        try
        {
            var dvReps = repsMgr.DesignViewRepresentations;
            if (dvReps == null)
            {
                message = "Could not access Design View Representations.";
                return false;
            }

            // Check if already exists
            try
            {
                // A lookup that throws means the name is free. A lookup that returns an object
                // blocks creation.
                var existing = dvReps[name];
                if (existing != null)
                {
                    message = $"Design View Representation '{name}' already exists.";
                    return false;
                }
            }
            catch { }

            var newDVRep = dvReps.Add(name, false);
            if (newDVRep != null)
            {
                message = $"Created Design View Representation '{name}'";
                return true;
            }

            message = $"Failed to create Design View Representation '{name}'.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to create Design View Representation '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Adds an iPart member by copying the factory's current default row under the new name, so the
    /// new member starts with the active member's values. The name is checked against every row
    /// case-insensitively first, so 'm5' is refused when 'M5' already exists.
    /// </summary>
    private static bool CreateiPartMember(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
        {
            message = "iPart members are only available in part documents.";
            return false;
        }

        var partDoc = doc as PartDocument;
        var compDef = partDoc?.ComponentDefinition;

        if (compDef == null)
        {
            message = "Could not access component definition.";
            return false;
        }

        if (!compDef.IsiPartFactory)
        {
            message = "Document is not an iPart factory. Use iPartMember representation type only with iPart factory documents.";
            return false;
        }

        try
        {
            var iPartFactory = compDef.iPartFactory;
            if (iPartFactory == null)
            {
                message = "Could not access iPart factory.";
                return false;
            }

            // Check if already exists
            foreach (iPartTableRow row in iPartFactory.TableRows)
            {
                if (string.Equals(row.MemberName, name, StringComparison.OrdinalIgnoreCase))
                {
                    message = $"iPart member '{name}' already exists.";
                    return false;
                }
            }

            // Create new member by copying the default row
            var newRow = iPartFactory.DefaultRow.Copy(name);
            // A null copy is reported as a failure. A copy that throws reaches the catch with the
            // exception text.
            if (newRow != null)
            {
                message = $"Created iPart member '{name}'";
                return true;
            }

            message = $"Failed to create iPart member '{name}'.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to create iPart member '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Same procedure as CreateiPartMember for iAssembly factories: a case-insensitive duplicate
    /// scan, then a copy of the default row under the new name.
    /// </summary>
    private static bool CreateiAssemblyMember(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "iAssembly members are only available in assembly documents.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;
        var compDef = asmDoc?.ComponentDefinition;

        if (compDef == null)
        {
            message = "Could not access component definition.";
            return false;
        }

        if (!compDef.IsiAssemblyFactory)
        {
            message = "Document is not an iAssembly factory. Use iAssemblyMember representation type only with iAssembly factory documents.";
            return false;
        }

        try
        {
            var iAssemblyFactory = compDef.iAssemblyFactory;
            if (iAssemblyFactory == null)
            {
                message = "Could not access iAssembly factory.";
                return false;
            }

            // Check if already exists
            foreach (iAssemblyTableRow row in iAssemblyFactory.TableRows)
            {
                if (string.Equals(row.MemberName, name, StringComparison.OrdinalIgnoreCase))
                {
                    message = $"iAssembly member '{name}' already exists.";
                    return false;
                }
            }

            // Create new member by copying the default row
            var newRow = iAssemblyFactory.DefaultRow.Copy(name);
            // The copy inherits the default row's values, so creating a member and then setting it
            // as the default row changes no cell values.
            if (newRow != null)
            {
                message = $"Created iAssembly member '{name}'";
                return true;
            }

            message = $"Failed to create iAssembly member '{name}'.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to create iAssembly member '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Adds a landscape C-size sheet with the remaining arguments left empty or missing, then
    /// renames it to the requested name. Existing names are compared case-insensitively against
    /// full sheet names, which include the instance suffix.
    /// </summary>
    private static bool CreateDrawingSheet(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kDrawingDocumentObject)
        {
            message = "Drawing sheets are only available in drawing documents.";
            return false;
        }

        var dwgDoc = doc as DrawingDocument;
        if (dwgDoc == null)
        {
            message = "Could not access drawing document.";
            return false;
        }

        try
        {
            var sheets = dwgDoc.Sheets;
            if (sheets == null)
            {
                message = "Could not access drawing sheets.";
                return false;
            }

            // Check if already exists
            foreach (Sheet sheet in sheets)
            {
                // The comparison uses the requested name as given. 'Detail' is therefore not
                // matched against an existing 'Detail:1', because the full names differ.
                if (string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    message = $"Drawing sheet '{name}' already exists.";
                    return false;
                }
            }

            // Create new sheet
            var newSheet = sheets.Add(
                DrawingSheetSizeEnum.kCDrawingSheetSize,
                PageOrientationTypeEnum.kLandscapePageOrientation,
                "",
                Type.Missing,
                Type.Missing);

            if (newSheet != null)
            {
                // The new sheet's own instance index, such as ':2', is left off, because Inventor
                // keeps it; a name with another index fails as before.
                var indexStr = newSheet.Name.Substring(newSheet.Name.LastIndexOf(':'));
                // Example: Inventor names the new sheet 'Sheet:3', so indexStr is ':3'. A
                // requested 'Detail:3' becomes 'Detail', a requested 'Detail' is used as it is,
                // and 'Detail:2' is passed through whole.
                newSheet.Name = name.EndsWith(indexStr) ? name.Substring(0, name.Length - indexStr.Length) : name;
                // The message echoes the requested name, not the final sheet name with Inventor's
                // suffix.
                message = $"Created drawing sheet '{name}'";
                return true;
            }

            message = $"Failed to create new drawing sheet.";
            return false;
        }
        catch (Exception ex)
        {
            message = $"Failed to create drawing sheet '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Deletes a model state after three guards, in this order: it must exist, it must not be the
    /// active state, and it must not be the primary state. Existence treats both a throwing lookup
    /// and a null result as not found. The active check compares names case-sensitively.
    /// </summary>
    private static bool DeleteModelState(Document doc, string name, out string? message)
    {
        message = null;

        try
        {
            ModelStates? modelStates = null;
            if (!TryGetComponentModelStates(doc, out modelStates, out var err))
            {
                message = err;
                return false;
            }

            ModelState? target = null;
            try
            {
                target = modelStates![name];
            }
            catch
            {
                message = $"Model State '{name}' not found.";
                return false;
            }

            if (target == null)
            {
                message = $"Model State '{name}' not found.";
                return false;
            }

            // Check if trying to delete active state
            try
            {
                // Comparing with the active state's name stops a request that would remove the
                // state currently in use.
                var active = modelStates!.ActiveModelState;
                if (active != null && active.Name == name)
                {
                    message = $"Cannot delete the active Model State '{name}'. Activate a different Model State first.";
                    return false;
                }
            }
            catch { }

            // Check if trying to delete primary model state
            try
            {
                // The primary model state is refused even when it is not active.
                if (target.ModelStateType == ModelStateTypeEnum.kPrimaryModelStateType)
                {
                    message = $"Cannot delete the primary Model State '{name}'.";
                    return false;
                }
            }
            catch { }

            // Any refusal from Inventor, such as one from a BOM dependency, throws here and is
            // reported by the catch with its text.
            target.Delete();
            message = $"Deleted Model State '{name}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to delete Model State '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Removes an iPart table row found by case-insensitive name, and refuses to remove the current
    /// DefaultRow so the factory keeps an active member.
    /// </summary>
    private static bool DeleteiPartMember(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
        {
            message = "iPart members are only available in part documents.";
            return false;
        }

        var partDoc = doc as PartDocument;
        var compDef = partDoc?.ComponentDefinition;

        if (compDef == null)
        {
            message = "Could not access component definition.";
            return false;
        }

        if (!compDef.IsiPartFactory)
        {
            message = "Document is not an iPart factory. Use iPartMember representation type only with iPart factory documents.";
            return false;
        }

        try
        {
            var iPartFactory = compDef.iPartFactory;
            if (iPartFactory == null)
            {
                message = "Could not access iPart factory.";
                return false;
            }

            // Find the member row by name
            iPartTableRow? targetRow = null;
            foreach (iPartTableRow row in iPartFactory.TableRows)
            {
                if (string.Equals(row.MemberName, name, StringComparison.OrdinalIgnoreCase))
                {
                    targetRow = row;
                    break;
                }
            }

            // Unlike the model state path, a missing member is detected by the scan finding
            // nothing, not by an indexer.
            if (targetRow == null)
            {
                message = $"iPart member '{name}' not found.";
                return false;
            }

            // Check if trying to delete active/default member
            if (targetRow == iPartFactory.DefaultRow)
            {
                message = $"Cannot delete the active iPart member '{name}'. Activate a different member first.";
                return false;
            }

            // The row is removed from the factory table. Documents generated for that member are
            // not touched by this call.
            targetRow.Delete();
            message = $"Deleted iPart member '{name}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to delete iPart member '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Same procedure as DeleteiPartMember for iAssembly factories in assembly documents: a
    /// case-insensitive scan, a default-row guard, then row deletion.
    /// </summary>
    private static bool DeleteiAssemblyMember(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "iAssembly members are only available in assembly documents.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;
        var compDef = asmDoc?.ComponentDefinition;

        if (compDef == null)
        {
            message = "Could not access component definition.";
            return false;
        }

        if (!compDef.IsiAssemblyFactory)
        {
            message = "Document is not an iAssembly factory. Use iAssemblyMember representation type only with iAssembly factory documents.";
            return false;
        }

        try
        {
            var iAssemblyFactory = compDef.iAssemblyFactory;
            if (iAssemblyFactory == null)
            {
                message = "Could not access iAssembly factory.";
                return false;
            }

            // Find the member row by name
            iAssemblyTableRow? targetRow = null;
            foreach (iAssemblyTableRow row in iAssemblyFactory.TableRows)
            {
                if (string.Equals(row.MemberName, name, StringComparison.OrdinalIgnoreCase))
                {
                    targetRow = row;
                    break;
                }
            }

            if (targetRow == null)
            {
                message = $"iAssembly member '{name}' not found.";
                return false;
            }

            // Check if trying to delete active/default member
            if (targetRow == iAssemblyFactory.DefaultRow)
            {
                message = $"Cannot delete the active iAssembly member '{name}'. Activate a different member first.";
                return false;
            }

            // Removes the member row from the iAssembly table. The default row, once guarded
            // above, is unaffected.
            targetRow.Delete();
            message = $"Deleted iAssembly member '{name}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to delete iAssembly member '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Assembly-only. Finds the representation through the collection indexer, refuses the active
    /// one by a case-sensitive name match, then deletes it.
    /// </summary>
    private static bool DeletePositionalRepresentation(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "Positional Representations are only available in assemblies.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;

        try
        {
            var repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
            if (repsMgr == null)
            {
                message = "Could not access Representations Manager.";
                return false;
            }

            var posReps = repsMgr.PositionalRepresentations;
            if (posReps == null)
            {
                message = "Could not access Positional Representations.";
                return false;
            }

            PositionalRepresentation? target = null;
            try
            {
                // A throwing lookup is reported as not found, the same as a null result.
                target = posReps[name];
            }
            catch
            {
                message = $"Positional Representation '{name}' not found.";
                return false;
            }

            if (target == null)
            {
                message = $"Positional Representation '{name}' not found.";
                return false;
            }

            // Check if trying to delete active representation
            try
            {
                // If the active representation cannot be read, the guard is skipped and Delete is
                // attempted.
                var active = repsMgr.ActivePositionalRepresentation;
                if (active != null && active.Name == name)
                {
                    message = $"Cannot delete the active Positional Representation '{name}'. Activate a different representation first.";
                    return false;
                }
            }
            catch { }

            target.Delete();
            message = $"Deleted Positional Representation '{name}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to delete Positional Representation '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Part-or-assembly counterpart of DeletePositionalRepresentation for design views. The manager
    /// comes from whichever component definition applies, and the active design view cannot be
    /// deleted.
    /// </summary>
    private static bool DeleteDesignViewRepresentation(Document doc, string name, out string? message)
    {
        message = null;

        RepresentationsManager? repsMgr = null;
        if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
        {
            var partDoc = doc as PartDocument;
            repsMgr = partDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
            var asmDoc = doc as AssemblyDocument;
            repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else
        {
            message = "Design View Representations are only available in part or assembly documents.";
            return false;
        }

        try
        {
            if (repsMgr == null)
            {
                message = "Could not access Representations Manager.";
                return false;
            }

            var dvReps = repsMgr.DesignViewRepresentations;
            if (dvReps == null)
            {
                message = "Could not access Design View Representations.";
                return false;
            }

            DesignViewRepresentation? target = null;
            try
            {
                target = dvReps[name];
            }
            catch
            {
                message = $"Design View Representation '{name}' not found.";
                return false;
            }

            if (target == null)
            {
                message = $"Design View Representation '{name}' not found.";
                return false;
            }

            // Check if trying to delete active representation
            try
            {
                // The active design view is compared by case-sensitive name, like the other
                // non-sheet delete helpers.
                var active = repsMgr.ActiveDesignViewRepresentation;
                if (active != null && active.Name == name)
                {
                    message = $"Cannot delete the active Design View Representation '{name}'. Activate a different representation first.";
                    return false;
                }
            }
            catch { }

            target.Delete();
            message = $"Deleted Design View Representation '{name}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to delete Design View Representation '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Deletes a sheet found by a case-insensitive full-name match, refusing when it is the only
    /// sheet. The existence check comes first, so a missing name reports not found even in a
    /// one-sheet drawing. Delete is called with false.
    /// </summary>
    private static bool DeleteDrawingSheet(Document doc, string name, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kDrawingDocumentObject)
        {
            message = "Drawing sheets are only available in drawing documents.";
            return false;
        }

        var dwgDoc = doc as DrawingDocument;
        if (dwgDoc == null)
        {
            message = "Could not access drawing document.";
            return false;
        }

        try
        {
            var sheets = dwgDoc.Sheets;
            if (sheets == null)
            {
                message = "Could not access drawing sheets.";
                return false;
            }

            // Find the sheet by name
            Sheet? target = null;
            foreach (Sheet sheet in sheets)
            {
                if (string.Equals(sheet.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    target = sheet;
                    break;
                }
            }

            if (target == null)
            {
                message = $"Drawing sheet '{name}' not found.";
                return false;
            }

            // Check if trying to delete the last remaining sheet
            if (sheets.Count <= 1)
            {
                // A drawing must keep at least one sheet. The active sheet is not otherwise
                // protected, so it can be deleted when others remain.
                message = "Cannot delete the last remaining sheet in a drawing document.";
                return false;
            }

            target.Delete(false);
            message = $"Deleted drawing sheet '{name}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to delete drawing sheet '{name}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Renames a model state after confirming that the current name exists and that the new one
    /// does not. Both lookups use the collection indexer. Example: 'Compact' to 'CompactV2' gives
    /// 'Renamed Model State from 'Compact' to 'CompactV2''.
    /// </summary>
    private static bool RenameModelState(Document doc, string currentName, string newName, out string? message)
    {
        message = null;

        ModelStates? modelStates = null;
        if (!TryGetComponentModelStates(doc, out modelStates, out var err))
        {
            message = err;
            return false;
        }

        try
        {
            ModelState? target = null;
            try
            {
                // A throwing lookup here means the source state is missing, which is reported
                // directly instead of falling through to the generic catch.
                target = modelStates![currentName];
            }
            catch
            {
                message = $"Model State '{currentName}' not found.";
                return false;
            }

            if (target == null )
            {
                message = $"Model State '{currentName}' not found.";
                return false;
            }

            // Check if new name already exists - must do this before setting the name
            try
            {
                var existing = modelStates![newName];
                if (existing != null)
                {
                    message = $"Model State '{newName}' already exists.";
                    return false;
                }
            }
            catch
            {
                // item not found is acceptable (newName doesn't exist yet)
            }

            // Assigning Name renames the state in place, so references to the state object stay
            // valid.
            target.Name = newName;
            message = $"Renamed Model State from '{currentName}' to '{newName}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to rename Model State '{currentName}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Maps the boolean to a generation status: true becomes kGenerateModelStates and false becomes
    /// kGenerateModelStatesWhenNecessary, reported as 'always' or 'selectively'. With a blank name
    /// it sets the collection-level GenerateOnSaveStatus once, then lists every model state only
    /// for the message. With a name it sets that state's own status.
    /// </summary>
    private static bool UpdateModelStateGenerateOnSave(Document doc, string representationName, bool generateOnSave, out string? message)
    {
        message = null;

        ModelStates? modelStates = null;
        if (!TryGetComponentModelStates(doc, out modelStates, out var err))
        {
            message = err;
            return false;
        }

        try
        {
            int count = 0;
            var modelStateNames = new System.Collections.Generic.List<string>();

            // If representationName is empty: update GenerateOnSave for all ModelStates in the document
            if (string.IsNullOrWhiteSpace(representationName))
            {
                try
                {
                    // Use ComponentDefinition.ModelStates.GenerateOnSaveStatus for bulk update
                    modelStates!.GenerateOnSaveStatus = generateOnSave
                        ? ModelStateMemberGenerationStatusEnum.kGenerateModelStates
                        : ModelStateMemberGenerationStatusEnum.kGenerateModelStatesWhenNecessary;

                    // Count and collect names for reporting
                    foreach (ModelState modelState in modelStates!)
                    {
                        // Example: three states Primary, Small and Large with true give 'Updated 3
                        // Model State(s) (Primary, Small, Large) to always generate on save'.
                        count++;
                        modelStateNames.Add(modelState.Name);
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.Get(nameof(RepresentationTools)).LogWarning(ex, "Failed to update GenerateOnSave for all Model States");
                }

                if (count > 0)
                {
                    var genText = generateOnSave ? "always" : "selectively";
                    message = $"Updated {count} Model State(s) ({string.Join(", ", modelStateNames)}) to {genText} generate on save";
                }
                else
                {
                    message = $"No Model States found to update.";
                }

                return true;
            }

            // If representationName is specified: update GenerateOnSave for the specific ModelState
            ModelState? target = null;
            try
            {
                // Per-state updates look up the name with the indexer. A throw or a null result
                // gives the not-found message and no change.
                target = modelStates![representationName];
            }
            catch
            {
                message = $"Model State '{representationName}' not found.";
                return false;
            }

            if (target == null)
            {
                message = $"Model State '{representationName}' not found.";
                return false;
            }

            var generationText = generateOnSave ? "always" : "selectively";
            // Only the named state's status changes. The collection-level setting stays as it was.
            target.GenerateOnSaveStatus = generateOnSave
                ? ModelStateMemberGenerationStatusEnum.kGenerateModelStates
                : ModelStateMemberGenerationStatusEnum.kGenerateModelStatesWhenNecessary;

            message = $"Updated Model State '{representationName}' to {generationText} generate on save";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to update generation status: {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Assembly-only rename for positional representations. It confirms that the current name
    /// resolves and the new name does not, then assigns Name. A lookup that throws for the new name
    /// is taken as the name being free.
    /// </summary>
    private static bool RenamePositionalRepresentation(Document doc, string currentName, string newName, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
        {
            message = "Positional Representations are only available in assemblies.";
            return false;
        }

        var asmDoc = doc as AssemblyDocument;

        try
        {
            var repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
            if (repsMgr == null)
            {
                message = "Could not access Representations Manager.";
                return false;
            }

            var posReps = repsMgr.PositionalRepresentations;
            if (posReps == null)
            {
                message = "Could not access Positional Representations.";
                return false;
            }

            PositionalRepresentation? target = null;
            try
            {
                target = posReps[currentName];
            }
            catch
            {
                message = $"Positional Representation '{currentName}' not found.";
                return false;
            }

            if (target == null)
            {
                message = $"Positional Representation '{currentName}' not found.";
                return false;
            }

            // Check if new name already exists
            try
            {
                // A non-null result means the name is taken. The empty catch below treats a throw
                // as free.
                var existing = posReps[newName];
                if (existing != null)
                {
                    message = $"Positional Representation '{newName}' already exists.";
                    return false;
                }
            }
            catch { }

            target.Name = newName;
            message = $"Renamed Positional Representation from '{currentName}' to '{newName}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to rename Positional Representation '{currentName}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Part-or-assembly rename for design view representations. The existence checks follow the
    /// same pattern as the positional rename.
    /// </summary>
    private static bool RenameDesignViewRepresentation(Document doc, string currentName, string newName, out string? message)
    {
        message = null;

        RepresentationsManager? repsMgr = null;
        if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
        {
            var partDoc = doc as PartDocument;
            repsMgr = partDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
            var asmDoc = doc as AssemblyDocument;
            repsMgr = asmDoc?.ComponentDefinition?.RepresentationsManager;
        }
        else
        {
            message = "Design View Representations are only available in part or assembly documents.";
            return false;
        }

        try
        {
            if (repsMgr == null)
            {
                message = "Could not access Representations Manager.";
                return false;
            }

            var dvReps = repsMgr.DesignViewRepresentations;
            if (dvReps == null)
            {
                message = "Could not access Design View Representations.";
                return false;
            }

            DesignViewRepresentation? target = null;
            try
            {
                target = dvReps[currentName];
            }
            catch
            {
                message = $"Design View Representation '{currentName}' not found.";
                return false;
            }

            if (target == null)
            {
                message = $"Design View Representation '{currentName}' not found.";
                return false;
            }

            // Check if new name already exists
            try
            {
                // A collision with an existing design view stops the rename before Name is
                // assigned.
                var existing = dvReps[newName];
                if (existing != null)
                {
                    message = $"Design View Representation '{newName}' already exists.";
                    return false;
                }
            }
            catch { }

            target.Name = newName;
            message = $"Renamed Design View Representation from '{currentName}' to '{newName}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to rename Design View Representation '{currentName}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Renames a sheet given its full current name with instance index. The index is validated,
    /// removed from newName if repeated there, and left for Inventor to append. The base name is
    /// checked against a set of forbidden characters, which includes the colon, before the sheet is
    /// looked up.
    /// </summary>
    private static bool RenameDrawingSheet(Document doc, string currentName, string newName, out string? message)
    {
        message = null;

        if (doc.DocumentType != DocumentTypeEnum.kDrawingDocumentObject)
        {
            message = "Drawing sheets are only available in drawing documents.";
            return false;
        }

        var dwgDoc = doc as DrawingDocument;
        if (dwgDoc == null)
        {
            message = "Could not access drawing document.";
            return false;
        }

        try
        {
            var sheets = dwgDoc.Sheets;
            if (sheets == null)
            {
                message = "Could not access drawing sheets.";
                return false;
            }

            // Detect instance index: search for last occurrence of ":" pattern (e.g., "Sheet:1")
            var colonIndex = currentName.LastIndexOf(':');
            // colonIndex must leave text on both sides: ':1', with the colon first, and 'Sheet:',
            // with the colon last, are refused. Example: 'Sheet:1' gives colonIndex 5.
            if (colonIndex <= 0 || colonIndex >= currentName.Length - 1)
            {
                message = $"currentName must include the instance index (e.g., 'Sheet:1'). Provided: '{currentName}'";
                return false;
            }

            // Validate instance index is a positive number
            var indexStr = currentName.Substring(colonIndex);
            // indexStr keeps the colon, for example ':1'. The digits after it must parse to an
            // integer above zero, so 'Sheet:0' and 'Sheet:a' fail.
            if (!int.TryParse(indexStr.Substring(1), out int instanceIndex) || instanceIndex <= 0)
            {
                message = $"currentName instance index must be a positive number (e.g., 'Sheet:1'). Provided: '{currentName}'";
                return false;
            }

            // Ensure newName doesn't include the instance index (strip it if present)
            string finalNewName = newName;
            // Example: currentName 'Sheet:1' and newName 'Title:1' give 'Title'. newName 'Title'
            // stays 'Title'. newName 'Title:2' keeps its colon and is refused by the character
            // check.
            if (newName.EndsWith(indexStr))
            {
                finalNewName = newName.Substring(0, newName.LastIndexOf(indexStr));
            }

            // Check for restricted characters: < > " \ : ; ? * | , = `
            if (System.Text.RegularExpressions.Regex.IsMatch(finalNewName, @"[<>""\\:;?*|,=`]"))
            {
                message = $"finalNewName cannot include any restricted characters: <>\"\\:;?*|,=`";
                return false;
            }

            Sheet? target = null;
            foreach (Sheet sheet in sheets)
            {
                // The lookup is case-insensitive and uses the full current name, index included.
                if (string.Equals(sheet.Name, currentName, StringComparison.OrdinalIgnoreCase))
                {
                    target = sheet;
                    break;
                }
            }

            if (target == null)
            {
                message = $"Drawing sheet '{currentName}' not found.";
                return false;
            }

            // Set only base name - Inventor automatically preserves the instance index
            target.Name = finalNewName;
            // The message shows the base name without the index, for example 'Renamed drawing
            // sheet from 'Sheet:1' to 'Title''.
            message = $"Renamed drawing sheet from '{currentName}' to '{finalNewName}'";
            return true;
        }
        catch (Exception ex)
        {
            message = $"Failed to rename drawing sheet '{currentName}': {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Points targetModelState's BOM at the model state named parentName by assigning
    /// DelegateModelState. Checks run in order: the parent exists, the target is not a substitute,
    /// the parent is not a substitute, the target is not the parent by case-insensitive name, and
    /// the parent does not itself delegate, so references stay one level deep. CreateModelState and
    /// the Edit branch both use it. Every exception is caught and reported through message.
    /// </summary>
    private static bool SetModelStateBomDelegation(ModelStates modelStates, ModelState targetModelState, string parentName, out string? message)
    {
        message = null;
        ModelState? parent = null;
        try
        {
            // A throwing lookup is mapped to null, so an unknown parent always gives the same
            // not-found message.
            parent = modelStates[parentName];
        }
        catch
        {
            parent = null;
        }

        if (parent == null)
        {
            message = $"Parent model state '{parentName}' was not found.";
            return false;
        }

        try
        {
            if (targetModelState.ModelStateType == ModelStateTypeEnum.kSubstituteModelStateType)
            {
                message = "BOM references are not supported for substitute model states.";
                return false;
            }

            if (parent.ModelStateType == ModelStateTypeEnum.kSubstituteModelStateType)
            {
                message = $"Cannot set BOM reference to substitute model state '{parentName}'.";
                return false;
            }

            if (string.Equals(targetModelState.Name, parentName, StringComparison.OrdinalIgnoreCase))
            {
                message = "A model state cannot reference its own BOM.";
                return false;
            }

            var parentReferencesBom = false;
            try
            {
                // A true ModelStateDelegationAssociative on the parent is treated as the parent
                // already referencing another BOM. If reading it throws, the parent is treated as
                // free.
                parentReferencesBom = parent.ModelStateDelegationAssociative;
            }
            catch { }

            if (parentReferencesBom)
            {
                message = $"Cannot set BOM reference to '{parentName}' because it already references another model state's BOM.";
                return false;
            }

            // Assigning the parent is the only change made. All the refusals above return before
            // it, leaving the target's reference untouched.
            targetModelState.DelegateModelState = parent;
            message = $"Set Model State '{targetModelState.Name}' with BOM reference to '{parentName}'.";
            return true;
        }
        catch (Exception ex)
        {
            // Only the exception text is returned, and callers add their own context around it.
            message = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Clears a model state's BOM reference by setting ModelStateDelegationAssociative to false on
    /// it. The name must resolve, and the state must not be a substitute. Reading the type or
    /// writing the flag can fail, and each failure returns Error status with the exception text
    /// instead of throwing. The caller has already confirmed the ModelState type and an assembly
    /// document.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) BreakModelStateBomDelegation(
        Document doc, string modelStateName)
    {
        if (!TryGetComponentModelStates(doc, out var ms, out var err))
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = err,
                Data = false
            });
        }

        ModelState? target = null;
        try
        {
            // Lookup failures of any kind become the not-found result below.
            target = ms![modelStateName];
        }
        catch
        {
            target = null;
        }

        if (target == null)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = $"Model State '{modelStateName}' was not found.",
                Data = false
            });
        }

        try
        {
            if (target.ModelStateType == ModelStateTypeEnum.kSubstituteModelStateType)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "BOM references are not supported for substitute model states.",
                    Data = false
                });
            }
        }
        catch (Exception ex)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = $"Failed to evaluate model state type: {ex.Message}",
                Data = false
            });
        }

        try
        {
            // Only the associative flag is changed. Whether a DelegateModelState value remains set
            // afterwards is left to Inventor.
            target.ModelStateDelegationAssociative = false;
            var message = $"Broke BOM reference for Model State '{modelStateName}'.";
            LoggerService.Get(nameof(RepresentationTools)).LogInformation(
                "Edit BOM reference break for {ModelStateName} in {DocumentPath}",
                modelStateName, doc.FullFileName);
            return (ETxnStatus.Commit, new Result<bool>
            {
                Success = true,
                Message = message,
                Data = true
            });
        }
        catch (Exception ex)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = $"Failed to break BOM reference: {ex.Message}",
                Data = false
            });
        }
    }

    /// <summary>
    /// Returns the ModelStates collection of a part or assembly definition, or false with a message
    /// for other document types or a null collection. The create, activate, delete, rename, BOM,
    /// generate-on-save and edit-scope paths call it first, so its messages reach all of them.
    /// </summary>
    private static bool TryGetComponentModelStates(Document doc, out ModelStates? modelStates, out string? errorMessage)
    {
        modelStates = null;
        errorMessage = null;

        if (doc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
        {
            var partDoc = doc as PartDocument;
            // Null-conditional access means a missing definition produces a null collection, which
            // is reported by the check below rather than throwing.
            modelStates = partDoc?.ComponentDefinition?.ModelStates;
        }
        else if (doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
        {
            var asmDoc = doc as AssemblyDocument;
            modelStates = asmDoc?.ComponentDefinition?.ModelStates;
        }
        else
        {
            errorMessage = "Member edit scope is only available in part and assembly documents.";
            return false;
        }

        if (modelStates == null)
        {
            errorMessage = "Could not access Model States. Member edit scope requires a factory document with Model States (e.g. model state factory, iPart, or iAssembly).";
            return false;
        }

        return true;
    }

    /// <summary>Coerces edit-scope values from MCP tools (JsonElement, string, enum) to a nullable C# string without using opaque truthiness checks on JsonElement.</summary>
    private static bool TryGetStringFromObj(object? value, out string? s)
    {
        s = null;
        // Null never yields a usable string.
        if (value == null) return false;
        // Plain strings are trimmed, so ' all ' becomes 'all', and blank text returns false.
        if (value is string str)
        {
            s = str.Trim();
            return !string.IsNullOrEmpty(s);
        }
        // JSON values count only when they are strings. A JSON number, bool or array returns false
        // even though it has text.
        if (value is JsonElement je)
        {
            if (je.ValueKind == JsonValueKind.String)
            {
                s = je.GetString()?.Trim();
                return !string.IsNullOrEmpty(s);
            }
            return false;
        }
        // Other collections are refused so a member list is not flattened into a single name.
        // Edit-scope lists are handled by TryGetEditScopeAsMemberNameList instead.
        if (value is System.Collections.IEnumerable && value is not string)
        {
            return false;
        }
        // Anything else, such as an enum or a number boxed by the binder, is read through its
        // ToString text.
        s = value.ToString()?.Trim();
        return !string.IsNullOrEmpty(s);
    }

    /// <summary>Resolves naked arrays from MCP / JSON (list of strings, JsonElement array, or other IEnumerable elements) into member name keys.</summary>
    private static bool TryGetEditScopeAsMemberNameList(object? value, out List<string> names)
    {
        // names is always assigned, so callers can read Count even when the method returns false.
        names = [];
        if (value == null) return false;
        // A plain string is never treated as a list of characters.
        if (value is string) return false;

        // Example: JSON ['A', 3, ' ', 'B '] yields ['A', '3', 'B']. Non-string elements use their
        // raw text and blanks are dropped. An empty array still returns true with zero names,
        // which the caller refuses.
        if (value is JsonElement je)
        {
            if (je.ValueKind != JsonValueKind.Array) return false;
            foreach (var el in je.EnumerateArray())
            {
                string? name = null;
                if (el.ValueKind == JsonValueKind.String)
                    name = el.GetString();
                else
                    name = el.ToString();
                if (!string.IsNullOrWhiteSpace(name))
                    names.Add(name.Trim());
            }
            return true;
        }

        // Typed string lists are handled before the general IEnumerable branch, which would
        // produce the same names through ToString.
        if (value is IEnumerable<string> strs)
        {
            foreach (var s in strs)
                if (!string.IsNullOrWhiteSpace(s)) names.Add(s.Trim());
            return true;
        }

        // Arrays of objects, for example boxed values from a binder, are converted element by
        // element with ToString, and blank or null elements are skipped.
        if (value is System.Collections.IEnumerable en && value is not string)
        {
            foreach (var o in en)
            {
                var t = o?.ToString();
                if (!string.IsNullOrWhiteSpace(t))
                    names.Add(t.Trim());
            }
            return true;
        }

        // Scalars other than strings, such as numbers, return false.
        return false;
    }

    /// <summary>
    /// Changes which model states edits apply to. With a memberName it adds or removes that one
    /// state from ModelStatesInEdit. Without one it either sets the scope kind to 'active' or
    /// 'all', or replaces ModelStatesInEdit with the active state plus the listed names. Exceptions
    /// from the collection updates are not caught here and reach EditRepresentation, which returns
    /// Rollback.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) UpdateModelStateEditScope(
        Document doc, string memberName, object editScopeObj)
    {
        if (!TryGetComponentModelStates(doc, out var modelStates, out var err))
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = err,
                Data = false
            });
        }

        if (!string.IsNullOrWhiteSpace(memberName))
        {
            // With a name, only 'include' or 'exclude' is accepted, compared case-insensitively.
            // Lists and other words are refused.
            if (!TryGetStringFromObj(editScopeObj, out var includeExcludeStr))
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "The edit scope must be the string 'include' or 'exclude'.",
                    Data = false
                });
            }
            if (!includeExcludeStr!.Equals("include", StringComparison.OrdinalIgnoreCase) &&
                !includeExcludeStr.Equals("exclude", StringComparison.OrdinalIgnoreCase))
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = "The value must be the string 'include' or 'exclude'.",
                    Data = false
                });
            }
            ModelState? modelState = null;
            try
            {
                // A lookup failure is swallowed so the null check below can report the name as not
                // found.
                modelState = modelStates![memberName];
            }
            catch
            {
            }

            if (modelState == null)
            {
                return (ETxnStatus.Error, new Result<bool>
                {
                    Success = false,
                    Message = $"Member / Model State '{memberName}' not found.",
                    Data = false
                });
            }

            if (includeExcludeStr.Equals("include", StringComparison.OrdinalIgnoreCase))
            {
                // A new object collection is seeded from the current in-edit states, the named
                // state is appended, and the whole collection is assigned back.
                var objCol = InventorContext.InventorApplication.TransientObjects.CreateObjectCollection(modelStates!.ModelStatesInEdit);
                objCol.Add(modelState);
                modelStates.ModelStatesInEdit = objCol;
                return (ETxnStatus.Commit, new Result<bool>
                {
                    Success = true,
                    Message = $"Included member '{memberName}' in edit scope.",
                    Data = true
                });
            }
            else
            {
                // Exclude builds an empty collection and copies into it the current in-edit
                // states, leaving out any whose name matches memberName case-insensitively.
                var objCol = InventorContext.InventorApplication.TransientObjects.CreateObjectCollection(Type.Missing);
                foreach (ModelState ms in modelStates!.ModelStatesInEdit)
                {
                    if (!memberName.Equals(ms.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        objCol.Add(ms);
                    }
                }

                modelStates.ModelStatesInEdit = objCol;
                return (ETxnStatus.Commit, new Result<bool>
                {
                    Success = true,
                    Message = $"Excluded member '{memberName}' from edit scope.",
                    Data = true
                });
            }
        }
        else
        {
            MemberEditScopeEnum? scopeType = null;
            // A string that is neither 'active' nor 'all' leaves scopeType null and is then tried
            // as a member list below, which a plain string does not pass.
            if (TryGetStringFromObj(editScopeObj, out var scopeStr))
            {
                if (scopeStr!.Equals("active", StringComparison.OrdinalIgnoreCase))
                {
                    scopeType = MemberEditScopeEnum.kEditActiveMember;
                }
                else if (scopeStr.Equals("all", StringComparison.OrdinalIgnoreCase))
                {
                    scopeType = MemberEditScopeEnum.kEditAllMembers;
                }
            }

            if (scopeType != null)
            {
                // Only the scope kind changes. ModelStatesInEdit is not touched by this branch.
                modelStates!.MemberEditScope = scopeType.Value;
                return (ETxnStatus.Commit, new Result<bool>
                {
                    Success = true,
                    Message = $"Set Model States member edit scope to {scopeStr}.",
                    Data = true
                });
            }
            else
            {
                // Example: ['Small', 'Missing'] with active 'Primary' builds {Primary, Small} and
                // reports 'Missing' as skipped. ['Missing'] on its own is refused because every
                // name failed.
                if (!TryGetEditScopeAsMemberNameList(editScopeObj, out var namesInScope) || namesInScope.Count == 0)
                {
                    return (ETxnStatus.Error, new Result<bool>
                    {
                        Success = false,
                        Message = "Invalid member list.",
                        Data = false
                    });
                }

                var invalidModelStateNames = new List<string>();
                var objCol = InventorContext.InventorApplication.TransientObjects.CreateObjectCollection(Type.Missing);
                // The active state is always added first, so it stays in scope whether or not it
                // is listed.
                objCol.Add(modelStates!.ActiveModelState);
                foreach (var name in namesInScope)
                {
                    try
                    {
                        // Names that make the indexer throw are recorded as invalid and left out
                        // of the collection.
                        var ms = modelStates[name];
                        objCol.Add(ms);
                    }
                    catch
                    {
                        invalidModelStateNames.Add(name);
                    }
                }

                // check if all names were invalid
                if (invalidModelStateNames.Count == namesInScope.Count)
                {
                    return (ETxnStatus.Error, new Result<bool>
                    {
                        Success = false,
                        Message = $"None of the provided member names were found: {string.Join(", ", invalidModelStateNames)}.",
                        Data = false
                    });
                }

                // The whole list is replaced in one assignment, so states in scope before this
                // call and not listed now drop out.
                modelStates.ModelStatesInEdit = objCol;
                var msg = invalidModelStateNames.Count > 0
                    ? $" Skipped following invalid model states: {string.Join(", ", invalidModelStateNames)}."
                    : string.Empty;
                return (ETxnStatus.Commit, new Result<bool>
                {
                    Success = true,
                    Message = $"Set Model States member edit scope as multiple members scope. {msg}",
                    Data = true
                });
            }
        }
    }

    /// <summary>
    /// Sets the member edit scope of an iPart or iAssembly factory to active-member or all-members.
    /// Lists and include or exclude are not accepted for these factories. The string is checked
    /// before the document, so a bad value is refused even on the wrong document type. The document
    /// must match the representation type and be a factory, and exceptions from the assignment are
    /// returned as Error with their message instead of being rethrown.
    /// </summary>
    private static (ETxnStatus Status, Result<bool> Result) UpdateiComponentEditScope(
        Document doc, RepresentationType representationType, object editScopeObj)
    {
        MemberEditScopeEnum? scopeType = null;
        if (TryGetStringFromObj(editScopeObj, out var scopeStr))
        {
            if (scopeStr!.Equals("active", StringComparison.OrdinalIgnoreCase))
            {
                scopeType = MemberEditScopeEnum.kEditActiveMember;
            }
            else if (scopeStr.Equals("all", StringComparison.OrdinalIgnoreCase))
            {
                scopeType = MemberEditScopeEnum.kEditAllMembers;
            }
        }

        if (scopeType == null)
        {
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = "Edit scope must be 'active' or 'all'.",
                Data = false
            });
        }

        try
        {
            switch (representationType)
            {
                case RepresentationType.iPartMember:
                    if (doc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
                    {
                        return (ETxnStatus.Error, new Result<bool>
                        {
                            Success = false,
                            Message = "iPart factory member edit scope requires a part document.",
                            Data = false
                        });
                    }
                    var partDoc = doc as PartDocument;
                    var partCompDef = partDoc?.ComponentDefinition;
                    // A missing definition and a non-factory part share one message.
                    if (partCompDef == null || !partCompDef.IsiPartFactory)
                    {
                        return (ETxnStatus.Error, new Result<bool>
                        {
                            Success = false,
                            Message = "Document is not an iPart factory.",
                            Data = false
                        });
                    }
                    // The factory exists, because IsiPartFactory was just confirmed, so the
                    // null-forgiving access is backed by the check above.
                    partCompDef.iPartFactory!.MemberEditScope = scopeType.Value;
                    return (ETxnStatus.Commit, new Result<bool>
                    {
                        Success = true,
                        Message = $"Set iPart factory member edit scope to {scopeStr}.",
                        Data = true
                    });

                case RepresentationType.iAssemblyMember:
                    if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                    {
                        return (ETxnStatus.Error, new Result<bool>
                        {
                            Success = false,
                            Message = "iAssembly factory member edit scope requires an assembly document.",
                            Data = false
                        });
                    }
                    var asmDoc = doc as AssemblyDocument;
                    var asmCompDef = asmDoc?.ComponentDefinition;
                    // Same guard as the iPart case, using the assembly's iAssembly flags.
                    if (asmCompDef == null || !asmCompDef.IsiAssemblyFactory)
                    {
                        return (ETxnStatus.Error, new Result<bool>
                        {
                            Success = false,
                            Message = "Document is not an iAssembly factory.",
                            Data = false
                        });
                    }
                    asmCompDef.iAssemblyFactory!.MemberEditScope = scopeType.Value;
                    return (ETxnStatus.Commit, new Result<bool>
                    {
                        Success = true,
                        Message = $"Set iAssembly factory member edit scope to {scopeStr}.",
                        Data = true
                    });

                default:
                    return (ETxnStatus.Error, new Result<bool>
                    {
                        Success = false,
                        Message = $"UpdateEditScope is not supported for representationType {representationType}. Use ModelState, iPartMember, or iAssemblyMember.",
                        Data = false
                    });
            }
        }
        catch (Exception ex)
        {
            // Unlike the model state scope helper, failures here are caught and returned as Error
            // status instead of reaching the caller's Rollback path.
            return (ETxnStatus.Error, new Result<bool>
            {
                Success = false,
                Message = $"Failed to set member edit scope to {scopeStr}: {ex.Message}",
                Data = false
            });
        }
    }
}
