/*
 * Checks the representation and member-table tools against three in-memory documents described as
 * JSON: Bar, a sheet-metal part whose model states form a table; Bolt, an iPart factory; and
 * Drawer, an assembly with positional representations, an iAssembly table and a model state that
 * takes its BOM from another. Reads go through Call on the server. Edits reach the tools' private
 * static handlers by reflection and run inside InventorContext.InvokeTransaction under the tool's
 * name. Each edit test chains operations on one document, so later steps depend on the state that
 * earlier ones left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using InvMcpDefinition.Models;
using JalbeMex.Mcp;
using JalbeMex.Mcp.Tools;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Xunit;

namespace InvMcp.Tests;

/// <summary>
/// The tools on representations and member tables. get_representations and get_member_table run
/// through the server; edit_representation and edit_member_table read their undo name through WPF,
/// so their edits are made here as the tools make them, in the transaction that they open.
/// </summary>
public sealed partial class ToolTests
{
    /// <summary>
    /// Short is the active state and Long is marked in edit. Under kEditMultipleMembers both count
    /// as in the edit scope, while the substitute state Envelope never appears among the table's
    /// rows.
    /// </summary>
    private const string Bar = """
        { "ComponentDefinition": { "SheetMetal": true, "HasFlatPattern": true,
            "ModelStateTable": { "MemberEditScope": "kEditMultipleMembers", "Columns": [ "Length", "Hole" ] },
            "ModelStates": [ { "Name": "[Primary]", "Cells": { "Length": "20 mm", "Hole": "Compute" } },
                             { "Name": "Short", "Active": true, "Cells": { "Length": "10 mm", "Hole": "Suppress" } },
                             { "Name": "Long", "InEdit": true, "Cells": { "Length": "40 mm", "Hole": "Compute" } },
                             { "Name": "Envelope", "ModelStateType": "kSubstituteModelStateType" } ] },
          "DesignViewRepresentations": [ { "Name": "Master" }, { "Name": "Front", "Active": true } ] }
        """;

    /// <summary>
    /// DefaultRow M4 is what the tools report as the active member.
    /// </summary>
    private const string Bolt = """
        { "ComponentDefinition": { "iPartFactory": { "Columns": [ "Thread", "Length" ], "DefaultRow": "M4",
            "Rows": [ { "MemberName": "M3", "Cells": { "Thread": "M3", "Length": "10 mm" } },
                      { "MemberName": "M4", "Cells": { "Thread": "M4", "Length": "12 mm" } } ] } } }
        """;

    /// <summary>
    /// Lite names [Primary] as the model state whose BOM it references.
    /// </summary>
    private const string Drawer = """
        { "PositionalRepresentations": [ { "Name": "Master" }, { "Name": "Open", "Active": true } ],
          "ComponentDefinition": { "iAssemblyFactory": { "Columns": [ "Handle" ], "Rows": [ { "MemberName": "Basic", "Cells": { "Handle": "Knob" } } ] },
            "ModelStates": [ { "Name": "[Primary]" }, { "Name": "Lite", "BomReference": "[Primary]" } ] } }
        """;

    /// <summary>
    /// Looks up a non-public static method of RepresentationTools by name and calls it without an
    /// instance. The arguments must match its parameters in number and type, and a name that is not
    /// found ends in a NullReferenceException.
    /// </summary>
    private static object? Invoke(string method, params object?[] arguments) =>
        typeof(RepresentationTools).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, arguments);

    /// <summary>edit_representation's operation on the active document, in the tool's transaction.</summary>
    private static Result<bool> Edit(RepresentationOperation operation, RepresentationType type, string name, object? parameters = null)
    {
        // The handler's name is built from the operation, so Create calls HandleCreateOperation.
        var handler = typeof(RepresentationTools).GetMethod($"Handle{operation}Operation", BindingFlags.NonPublic | BindingFlags.Static)!;
        // as the server hands them on: JSON values
        var operationParameters = JsonSerializer.Deserialize<Dictionary<string, object?>>(JsonSerializer.Serialize(parameters ?? new { }));
        // Take cuts the list to the handler's parameter count, so a handler without a parameters
        // dictionary receives only the leading arguments.
        var arguments = new object?[] { DocumentUtil.FileName2Doc(""), type, name, operationParameters }.Take(handler.GetParameters().Length).ToArray();
        // The handler returns the transaction status together with its result. The cast needs
        // exactly that tuple, and InvokeTransaction hands back the result part.
        return InventorContext.InvokeTransaction(_ => ((ETxnStatus, Result<bool>))handler.Invoke(null, arguments)!, "edit_representation");
    }

    /// <summary>edit_member_table's update of a factory's table, in the tool's transaction.</summary>
    private static UpdateMemberTableResult EditMemberTable(string update, params object?[] arguments)
    {
        // The update method fills this result through its last parameter, which is appended after
        // the caller's arguments. The lambda's own value is not used, and the status is always
        // Commit.
        var result = new UpdateMemberTableResult();
        InventorContext.InvokeTransaction(_ => (ETxnStatus.Commit, Invoke(update, [.. arguments, result])), "edit_member_table");
        return result;
    }

    /// <summary>
    /// Pairs each representation's name with its active flag, in the order the tool lists them.
    /// </summary>
    private static IEnumerable<(string, bool)> Active(JsonNode representations) =>
        representations.AsArray().Select(r => ((string)r!["name"]!, (bool)r["isActive"]!));

    /// <summary>
    /// Builds triples of member name, active flag and edit-scope flag, in row order.
    /// </summary>
    private static IEnumerable<(string, bool, bool)> Rows(JsonNode table) =>
        table["rows"]!.AsArray().Select(row => ((string)row!["memberName"]!, (bool)row["isActive"]!, (bool)row["isInEditScope"]!));

    [Fact]
    public void GetRepresentationsTellsTheStatesViewsPositionsFactoryAndSheetMetalViewOfAPartAndAnAssembly()
    {
        var drawer = Open("Drawer.iam", Drawer).FullFileName;
        var bar = (Inventor.PartDocument)Open("Bar.ipt", Bar);

        // Without filePath the tool reads Bar, the document opened last. Editing its flat pattern
        // then switches sheetMetalActiveState from Folded to FlatPattern.
        var part = Call("get_representations", new { })["data"]!;
        ((Inventor.SheetMetalComponentDefinition)bar.ComponentDefinition).FlatPattern.Edit();
        var flat = Call("get_representations", new { })["data"]!;
        var assembly = Call("get_representations", new { filePath = drawer })["data"]!;

        Assert.Equal(new[] { ("[Primary]", false), ("Short", true), ("Long", false), ("Envelope", false) }, Active(part["modelStates"]!));
        Assert.Equal(new[] { ("Master", false), ("Front", true) }, Active(part["designViewRepresentations"]!));
        // The model state table makes the part a factory of type ModelState.
        Assert.Equal((true, "ModelState", true, true, "Folded"), ((bool)part["isFactory"]!, (string)part["factoryType"]!,
            (bool)part["isSheetMetal"]!, (bool)part["hasFlatPattern"]!, (string)part["sheetMetalActiveState"]!));
        Assert.Equal("FlatPattern", (string)flat["sheetMetalActiveState"]!);
        Assert.Equal(new[] { ("Master", false), ("Open", true) }, Active(assembly["positionalRepresentations"]!));
        // modelStates[1] is Lite, whose BOM reference parent is reported by name.
        Assert.Equal(("iAssembly", "[Primary]"), ((string)assembly["factoryType"]!, (string)assembly["modelStates"]![1]!["bomReferenceParentName"]!));
    }

    [Fact]
    public void GetMemberTableListsTheMembersWithTheDefaultRowActiveAndTheRowsInTheEditScope()
    {
        var bolt = Write("Bolt.ipt", Bolt);
        Open("Bar.ipt", Bar);

        // Bolt is only written, not opened, so this read without filePath gives Bar's model state
        // table, and the next read names Bolt's file.
        var states = Call("get_member_table", new { })["data"]!;
        var bolts = Call("get_member_table", new { filePath = bolt })["data"]!;
        var member = Call("get_member_table", new { filePath = Write("M3.ipt", "{ \"ComponentDefinition\": { \"IsiPartMember\": true } }") });
        var plain = Call("get_member_table", new { filePath = Write("Plain.ipt", "{}") });

        Assert.Equal(("ModelState", "kEditMultipleMembers"), ((string)states["tableType"]!, (string)states["memberEditScope"]!));
        // There are three rows because the substitute Envelope is left out. Short is active and in
        // scope, and Long is in scope through its in-edit flag.
        Assert.Equal(new[] { ("[Primary]", false, false), ("Short", true, true), ("Long", false, true) }, Rows(states));
        Assert.Equal("10 mm", (string)states["rows"]![1]!["columnValues"]!["Length"]!);
        Assert.Equal(new[] { ("M3", false, false), ("M4", true, true) }, Rows(bolts));
        // The default row M4 is the active member and is marked as such in the summary.
        Assert.Equal("iPart factory with 2 members: M3, M4 (active).", (string)bolts["summary"]!);
        Assert.Equal(("iPart", "This is an iPart member. Use the factory document to view all members."),
            ((string)member["data"]!["tableType"]!, (string)member["message"]!));
        Assert.Equal("Document is not an iPart or ModelState factory or member.", (string)plain["message"]!);
    }

    [Fact]
    public void MemberTableEditsSetCellsByRowIndexOrMemberNameSkipUnknownOnesAndSetTheDefaultRow()
    {
        var bolt = (Inventor.PartDocument)Open("Bolt.ipt", Bolt);

        // Of the four updates, RowIndex 1 is the first row (M3), and m4 matches M4 regardless of
        // case. The unknown member M9 and the unknown column Pitch are skipped, which leaves 2
        // cells updated. The trailing "m3" makes M3 the default row.
        var edited = EditMemberTable("UpdateiPartTable", bolt.ComponentDefinition, new List<MemberTableCellUpdate>
        {
            new() { RowIndex = 1, ColumnName = "Length", Value = "11 mm" },
            new() { MemberName = "m4", ColumnName = "Thread", Value = "M4x0.7" },
            new() { MemberName = "M9", ColumnName = "Length", Value = "1 mm" },
            new() { RowIndex = 2, ColumnName = "Pitch", Value = "0.7" },
        }, null, "m3");
        var bolts = Call("get_member_table", new { })["data"]!;
        var bar = (Inventor.PartDocument)Open("Bar.ipt", Bar);
        // Row index 3, counted from 1 over [Primary], Short and Long, makes Long the default row.
        // With it, Long becomes the active model state and the document's model state name.
        var states = EditMemberTable("UpdateModelStateTable", bar.ComponentDefinition, bar, null, 3, null);

        Assert.Equal((2, true, "M3"), (edited.CellsUpdated, edited.DefaultRowSet, edited.DefaultRowName));
        // With M3 now the default row, M3 alone is active and in the edit scope.
        Assert.Equal(new[] { ("M3", true, true), ("M4", false, false) }, Rows(bolts));
        Assert.Equal(("11 mm", "M4x0.7"), ((string)bolts["rows"]![0]!["columnValues"]!["Length"]!, (string)bolts["rows"]![1]!["columnValues"]!["Thread"]!));
        Assert.Equal(("Long", "Long"), (states.DefaultRowName, bar.ComponentDefinition.ModelStates.ActiveModelState.Name));
        Assert.Equal("Long", ((Inventor.Document)bar).ModelStateName);
    }

    [Fact]
    public void EditRepresentationCreatesActivatesRenamesAndDeletesAPartsModelStatesViewsAndFlatPattern()
    {
        Open("Bar.ipt", Bar);

        // The steps share state: Compact is created while Short is active and is then activated.
        // Deleting Compact is therefore refused, while Short can be deleted once it is no longer
        // active.
        var created = Edit(RepresentationOperation.Create, RepresentationType.ModelState, "Compact");
        var twice = Edit(RepresentationOperation.Create, RepresentationType.ModelState, "Compact");
        var activated = Edit(RepresentationOperation.Activate, RepresentationType.ModelState, "Compact");
        var primary = Edit(RepresentationOperation.Delete, RepresentationType.ModelState, "[Primary]");
        var active = Edit(RepresentationOperation.Delete, RepresentationType.ModelState, "Compact");
        // Renaming Long to Longer keeps its place in the list.
        Edit(RepresentationOperation.Rename, RepresentationType.ModelState, "Long", new { newName = "Longer" });
        Edit(RepresentationOperation.Delete, RepresentationType.ModelState, "Short");
        Edit(RepresentationOperation.Activate, RepresentationType.DesignViewRepresentation, "Master");
        Edit(RepresentationOperation.Delete, RepresentationType.DesignViewRepresentation, "Front");
        var flat = Edit(RepresentationOperation.Activate, RepresentationType.SheetMetalFlatPattern, "flat");
        var part = Call("get_representations", new { })["data"]!;
        var table = Call("get_member_table", new { })["data"]!;

        Assert.Equal((true, "Created Model State 'Compact'"), (created.Success, created.Message));
        Assert.Equal("Model State 'Compact' already exists.", twice.Message);
        Assert.Equal("Switched Model State from 'Short' to 'Compact'", activated.Message);
        Assert.Equal("Cannot delete the primary Model State '[Primary]'.", primary.Message);
        Assert.Equal("Cannot delete the active Model State 'Compact'. Activate a different Model State first.", active.Message);
        Assert.Equal("Switched sheet metal view from Folded to FlatPattern", flat.Message);
        // Compact comes last, after the substitute Envelope, and Short is gone.
        Assert.Equal(new[] { ("[Primary]", false), ("Longer", false), ("Envelope", false), ("Compact", true) }, Active(part["modelStates"]!));
        Assert.Equal(new[] { ("Master", true) }, Active(part["designViewRepresentations"]!));
        Assert.Equal("FlatPattern", (string)part["sheetMetalActiveState"]!);
        // The table skips Envelope, so row 2 is Compact. It holds Short's 10 mm, the cells of the
        // state that was active when Compact was created.
        Assert.Equal("10 mm", (string)table["rows"]![2]!["columnValues"]!["Length"]!);
    }

    [Fact]
    public void EditRepresentationWorksOnAnAssemblysPositionsMembersAndBomReferences()
    {
        Open("Drawer.iam", Drawer);

        Edit(RepresentationOperation.Create, RepresentationType.PositionalRepresentation, "Closed");
        Edit(RepresentationOperation.Activate, RepresentationType.PositionalRepresentation, "Closed");
        // Closed is active after the previous step, so deleting it is refused. Open, no longer
        // active, is deleted next.
        var activePosition = Edit(RepresentationOperation.Delete, RepresentationType.PositionalRepresentation, "Closed");
        Edit(RepresentationOperation.Delete, RepresentationType.PositionalRepresentation, "Open");
        // Deluxe is added as a row after Basic and carries Basic's Handle value, Knob.
        var member = Edit(RepresentationOperation.Create, RepresentationType.iAssemblyMember, "Deluxe");
        // The lower-case basic still matches the active member Basic, and the message repeats the
        // name as given.
        var defaultMember = Edit(RepresentationOperation.Delete, RepresentationType.iAssemblyMember, "basic");
        // breakBomReference false is not an edit the tool performs, so it answers Unsupported edit
        // operation. Lite still takes its BOM from [Primary], which the next line reads straight
        // from the document.
        var kept = Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "Lite", new { breakBomReference = false });
        var parent = ((Inventor.AssemblyDocument)app.ActiveDocument).ComponentDefinition.ModelStates["Lite"].DelegateModelState?.Name;
        var broken = Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "Lite", new { breakBomReference = true });
        // lite matches Lite itself regardless of case, and a state referencing its own BOM is
        // refused.
        var self = Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "Lite", new { setBomReferenceToModelState = "lite" });
        var assembly = Call("get_representations", new { })["data"]!;
        var members = Call("get_member_table", new { })["data"]!;

        Assert.Equal("Cannot delete the active Positional Representation 'Closed'. Activate a different representation first.", activePosition.Message);
        Assert.Equal(new[] { ("Master", false), ("Closed", true) }, Active(assembly["positionalRepresentations"]!));
        Assert.Equal("Created iAssembly member 'Deluxe'", member.Message);
        Assert.Equal("Cannot delete the active iAssembly member 'basic'. Activate a different member first.", defaultMember.Message);
        Assert.Equal(new[] { ("Basic", true, true), ("Deluxe", false, false) }, Rows(members));
        Assert.Equal("Knob", (string)members["rows"]![1]!["columnValues"]!["Handle"]!);
        Assert.Equal(("Unsupported edit operation", "[Primary]"), (kept.Message, parent));
        Assert.Equal("Broke BOM reference for Model State 'Lite'.", broken.Message);
        Assert.Equal("A model state cannot reference its own BOM.", self.Message);
        // After the break, Lite has no bomReferenceParentName at all.
        Assert.Null(assembly["modelStates"]![1]!["bomReferenceParentName"]);
    }

    [Fact]
    public void TheMemberEditScopeTakesMembersInAndOutOrAListOrAllAndAFactoryOnlyActiveOrAll()
    {
        Open("Bar.ipt", Bar);

        // include adds [Primary] to the scope that Short and Long form, and exclude then removes
        // Long.
        Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "[Primary]", new { editScope = "include" });
        Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "Long", new { editScope = "exclude" });
        var includedExcluded = Call("get_member_table", new { })["data"]!;
        // A list replaces the scope. Names are trimmed, unknown ones are skipped and reported, and
        // the active Short stays in. As a result [Primary] falls out and Long comes back.
        var listed = Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "", new { editScope = new[] { " Long ", "Missing" } });
        var fromList = Call("get_member_table", new { })["data"]!;
        // all switches the table to kEditAllMembers, with each of the three rows in scope.
        Edit(RepresentationOperation.Edit, RepresentationType.ModelState, "", new { editScope = "all" });
        var all = Call("get_member_table", new { })["data"]!;
        Open("Bolt.ipt", Bolt);
        // An iPart factory takes only 'active' or 'all', so a list is refused, while All is
        // accepted despite its capital letter.
        var list = Edit(RepresentationOperation.Edit, RepresentationType.iPartMember, "", new { editScope = new[] { "M3" } });
        Edit(RepresentationOperation.Edit, RepresentationType.iPartMember, "", new { editScope = "All" });
        var bolts = Call("get_member_table", new { })["data"]!;

        Assert.Equal(new[] { ("[Primary]", false, true), ("Short", true, true), ("Long", false, false) }, Rows(includedExcluded));
        Assert.Equal("Set Model States member edit scope as multiple members scope.  Skipped following invalid model states: Missing.", listed.Message);
        Assert.Equal(new[] { ("[Primary]", false, false), ("Short", true, true), ("Long", false, true) }, Rows(fromList));
        Assert.Equal(("kEditAllMembers", 3), ((string)all["memberEditScope"]!, Rows(all).Count(row => row.Item3)));
        Assert.Equal("Edit scope must be 'active' or 'all'.", list.Message);
        Assert.Equal(("kEditAllMembers", 2), ((string)bolts["memberEditScope"]!, Rows(bolts).Count(row => row.Item3)));
    }

    [Fact]
    public void ASheetKeepsItsInstanceIndexWhenNamedAndANameWithAnotherIndexUndoesTheSheetsCreation()
    {
        var layout = (Inventor.DrawingDocument)Open("Layout.idw", "{ \"Sheets\": [ { \"Name\": \"Sheet:1\" } ] }");

        // Renaming keeps the :1 instance index, so Sheet:1 named Title becomes Title:1.
        var renamed = Edit(RepresentationOperation.Rename, RepresentationType.DrawingSheet, "Sheet:1", new { newName = "Title:1" });
        var created = Edit(RepresentationOperation.Create, RepresentationType.DrawingSheet, "Sheet:2");
        // A name whose index differs from the one the new sheet gets, here 7, fails. The created
        // sheet is removed again, as the final sheet list shows.
        var otherIndex = Edit(RepresentationOperation.Create, RepresentationType.DrawingSheet, "Sheet:7");
        // currentName must carry the instance index, so Title alone is refused.
        var noIndex = Edit(RepresentationOperation.Rename, RepresentationType.DrawingSheet, "Title", new { newName = "Cover" });
        var restricted = Edit(RepresentationOperation.Rename, RepresentationType.DrawingSheet, "Title:1", new { newName = "A;B" });
        // sheet:2 matches Sheet:2 regardless of case, and the renamed sheet keeps index 2.
        Edit(RepresentationOperation.Rename, RepresentationType.DrawingSheet, "sheet:2", new { newName = "Details" });
        var activated = Edit(RepresentationOperation.Activate, RepresentationType.DrawingSheet, "Details:2");

        Assert.Equal("Renamed drawing sheet from 'Sheet:1' to 'Title'", renamed.Message);
        Assert.True(created.Success);
        Assert.StartsWith("Failed to create drawing sheet 'Sheet:7': ", otherIndex.Message);
        Assert.Equal("currentName must include the instance index (e.g., 'Sheet:1'). Provided: 'Title'", noIndex.Message);
        Assert.False(restricted.Success);
        Assert.Equal("Switched drawing sheet from 'Title:1' to 'Details:2'", activated.Message);
        Assert.Equal(new[] { "Title:1", "Details:2" }, layout.Sheets.Cast<Inventor.Sheet>().Select(sheet => sheet.Name));
    }
}
