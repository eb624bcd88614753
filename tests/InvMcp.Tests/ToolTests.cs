/*
 * Runs the MCP tools end to end against an in-memory Application. Each test writes JSON files into
 * its own temporary folder, opens some of them, and sends a tools/call request through
 * InvMcpServer. It then checks both the parsed tool result and the state the application is left
 * in. The constructor binds the framework to the Application, starts the server and sends
 * initialize once, so every later Call runs on an initialised session. The last tests call the
 * utility classes and InventorContext directly, to check the rules the editing tools rely on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Inventor.InMemory;
using JalbeMex.Mcp;
using JalbeMex.Mcp.Tools;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Xunit;

namespace InvMcp.Tests;

/// <summary>
/// The tools on files, projects, documents, properties, parameters and materials, each called
/// through the running server (tools/call) on documents that the test writes, and the rules they
/// rest on.
/// </summary>
[Collection("InventorContext")]
public sealed partial class ToolTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for every fact, so each test gets its own
    /// Application, server, folder and id counter.
    /// </summary>
    private readonly Application app = new Application();
    private readonly InvMcpServer server = new InvMcpServer(Consts.InventorToolsCollection);
    /// <summary>
    /// The folder is named by a new GUID under the temp path, so the files of one test never meet
    /// the same-named files of another.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    /// <summary>
    /// The JSON-RPC id is raised before each request, so tool calls use ids from 1 upwards and 0
    /// stays with the initialize sent in the constructor.
    /// </summary>
    private int id;

    /// <summary>
    /// Stock Number is an expression over two other properties and Width depends on d0, so tests
    /// can see worked-out values. Stock Number comes out as BR-1-B, and Width, at twice the 10 mm
    /// of d0, is 20 mm, reported as 2.
    /// </summary>
    private const string Bracket = """
        { "PropertySets": { "Design Tracking Properties": { "Part Number": "BR-1", "Revision Number": "B", "Stock Number": "=<Part Number>-<Revision Number>" },
                            "Inventor User Defined Properties": { "Supplier": "Acme" } },
          "ComponentDefinition": { "Parameters": { "Model": [ { "Name": "d0", "Expression": "10 mm", "Units": "mm" } ],
                                                   "User": [ { "Name": "Width", "Expression": "d0 * 2", "Units": "mm" } ] } },
          "MaterialAssets": [ { "DisplayName": "Bronze", "CategoryName": "Metal" } ] }
        """;

    public ToolTests()
    {
        // The framework is bound to this Application before the server starts, so tools resolve
        // their documents against it.
        InvMcpFramework.Initialize(app, _ => "");
        server.Start();
        // MCP expects initialize before any other request, so it is sent here once, with id 0, and
        // its reply is dropped.
        server.HandleMessageAsync("0", "{\"jsonrpc\":\"2.0\",\"id\":0,\"method\":\"initialize\",\"params\":{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}}", out _);
    }

    public void Dispose()
    {
        // The server stops taking calls first, and only then is the framework it uses released,
        // which reverses the constructor's order.
        server.Stop();
        InvMcpFramework.Uninitialize();
    }

    private string Write(string name, string json)
    {
        // The file holds nothing but the JSON. The tests on .ipt, .iam and .idw show that the
        // extension decides what kind of document it opens as.
        var path = Path.Combine(folder, name);
        File.WriteAllText(path, json);
        return path;
    }

    /// <summary>
    /// Opens through the application's Documents rather than a tool, so a test can set up state
    /// before the tool under test runs.
    /// </summary>
    private Document Open(string name, string json) => (Document)app.Documents.Open(Write(name, json));

    /// <summary>Calls the tool through the server and gives the result it returns (its JSON text).</summary>
    private JsonNode Call(string tool, object arguments)
    {
        var request = new JsonObject
        {
            ["jsonrpc"] = "2.0",
            ["id"] = ++id,
            ["method"] = "tools/call",
            ["params"] = new JsonObject { ["name"] = tool, ["arguments"] = JsonSerializer.SerializeToNode(arguments) },
        };
        // The reply comes back synchronously through the out parameter, keyed by the same id the
        // JSON carries.
        server.HandleMessageAsync(id.ToString(), request.ToJsonString(), out string reply);
        // A tool's result travels as JSON text inside the first content item of the MCP result. It
        // is therefore parsed twice: once as the JSON-RPC reply and again as the text inside it.
        return JsonNode.Parse((string)JsonNode.Parse(reply)!["result"]!["content"]![0]!["text"]!)!;
    }

    /// <summary>
    /// Tool results carry a success flag next to data and message, and failure cases are checked
    /// through it.
    /// </summary>
    private static bool Success(JsonNode result) => (bool)result["success"]!;

    [Fact]
    public void OpenFileOpensADocumentVisiblyAndActiveAndFailsForAMissingFile()
    {
        var path = Write("Bracket.ipt", Bracket);

        // A missing file comes back as a tool result with success false, not as a JSON-RPC error.
        Assert.True((bool)Call("open_file", new { filePath = path })["data"]!);
        var missing = Call("open_file", new { filePath = Path.Combine(folder, "Missing.ipt") });

        Assert.Equal(path, app.ActiveDocument.FullFileName);
        Assert.IsType<PartDocument>(app.ActiveDocument);
        // A single visible document after both calls shows that the failed open added nothing.
        Assert.Single(app.Documents.VisibleDocuments.Cast<object>());
        Assert.False(Success(missing));
    }

    [Fact]
    public void GetFileInformationTellsOfAFileWithoutOpeningIt()
    {
        // The empty-object file is reported as an Assembly from its .iam name. A Documents count
        // of zero afterwards shows the tool never opened it.
        var info = Call("get_file_information", new { filePath = Write("Frame.iam", "{}") });

        Assert.Equal(("Frame.iam", "Assembly", true), ((string)info["fileName"]!, (string)info["fileType"]!, (bool)info["exists"]!));
        Assert.Equal(0, app.Documents.Count);
    }

    [Fact]
    public void GetProjectInfoTellsOfTheActiveProjectAndActivatesAProjectFileOnlyWhenNoDocumentIsOpen()
    {
        // An empty file is enough for the tool to treat it as a project, named Plant after the
        // file.
        var projectFile = Write("Plant.ipj", "");
        Open("Bracket.ipt", "{}");

        var active = Call("get_project_info", new { });
        // Activation is refused while a document is open: the project is described, but isActive
        // stays false.
        var whileOpen = Call("get_project_info", new { projectFilePath = projectFile, activate = true });
        // Closing every document meets the condition the next activation needs.
        app.Documents.CloseAll();
        var activated = Call("get_project_info", new { projectFilePath = projectFile, activate = true });
        var missing = Call("get_project_info", new { projectFilePath = Path.Combine(folder, "Missing.ipj") });

        Assert.Equal(("Default", true), ((string)active["data"]!["name"]!, (bool)active["data"]!["isActive"]!));
        Assert.Equal(("Plant", false), ((string)whileOpen["data"]!["name"]!, (bool)whileOpen["data"]!["isActive"]!));
        Assert.True((bool)activated["data"]!["isActive"]!);
        Assert.Equal("Plant", app.DesignProjectManager.ActiveDesignProject.Name);
        // A missing project is reported with the full path that was looked for.
        Assert.Equal("Project not found: " + Path.Combine(folder, "Missing.ipj"), (string)missing["message"]!);
    }

    [Fact]
    public void CloseDocumentsClosesTheListedOpenDocumentsAndReportsAFileThatIsNotOpen()
    {
        var bracket = Open("Bracket.ipt", "{}").FullFileName;
        Open("Frame.iam", "{}");
        var closedFile = Write("Plate.ipt", "{}");

        // The first path is upper-cased, so matching against open documents ignores case. The
        // second file exists on disk but is not open, which counts as one error without stopping
        // the other close.
        var listed = Call("close_documents", new { filePaths = new[] { bracket.ToUpperInvariant(), closedFile } });

        Assert.Equal($"Closed 1 of 2 document(s). Errors: {closedFile}: document not found or not open", (string)listed["message"]!);
        Assert.Equal(new[] { "Frame.iam" }, app.Documents.Cast<Document>().Select(document => Path.GetFileName(document.FullFileName)));
        // closeAll closes what is left, here the one remaining Frame.iam.
        Assert.Equal("Closed all open documents (1).", (string)Call("close_documents", new { closeAll = true })["message"]!);
        Assert.Equal(0, app.Documents.Count);
    }

    [Fact]
    public void GetDocumentInfoTellsOfTheActiveDocumentAndOfAClosedFileWithoutOpeningIt()
    {
        // ModelStateName in the JSON becomes the document's model state. Dirty is set by hand so
        // that isDirty has something to report.
        var bracket = Open("Bracket.ipt", "{ \"ModelStateName\": \"[Primary]\" }");
        bracket.Dirty = true;
        var closedFile = Write("Frame.iam", "{}");

        var active = Call("get_document_info", new { })["data"]!;
        var closed = Call("get_document_info", new { filePath = closedFile })["data"]!;

        Assert.Equal(("kPartDocumentObject", true, true, "[Primary]"),
            ((string)active["documentType"]!, (bool)active["isActive"]!, (bool)active["isDirty"]!, (string)active["modelStateName"]!));
        // An open document's type comes back as the enum name, but a closed file's type as a plain
        // word.
        Assert.Equal(("Assembly", false), ((string)closed["documentType"]!, (bool)closed["isOpen"]!));
        // Still one document: the closed file was described without being opened.
        Assert.Equal(1, app.Documents.Count);
    }

    [Fact]
    public void GetAllOpenDocumentsListsTheVisibleDocumentsAndSeesOnesOpenedSinceTheLastCall()
    {
        Open("Frame.iam", "{ \"ComponentDefinition\": { \"Occurrences\": [ { \"Name\": \"Bolt:1\", \"File\": \"Bolt.ipt\" } ] } }");
        Write("Bolt.ipt", "{}");
        // Bolt.ipt is written after Frame.iam opens, and reading Definition then resolves it. That
        // makes Bolt.ipt an open but invisible document, which is why visibleOnly false counts
        // two.
        Assert.NotNull(((Inventor.AssemblyDocument)app.ActiveDocument).ComponentDefinition.Occurrences.Cast<Inventor.ComponentOccurrence>().Single().Definition);

        var visible = Call("get_all_open_documents", new { });
        var all = Call("get_all_open_documents", new { visibleOnly = false });
        Open("Drawing.idw", "{}");
        // A document opened between two calls must appear in the second listing, and the message
        // must not say it came from cache.
        var again = Call("get_all_open_documents", new { });

        Assert.Equal(new[] { "Frame.iam" }, visible["data"]!["documents"]!.AsArray().Select(document => (string)document!["name"]!));
        Assert.Equal(2, (int)all["pagination"]!["totalCount"]!);
        Assert.Equal(new[] { "Frame.iam", "Drawing.idw" }, again["data"]!["documents"]!.AsArray().Select(document => (string)document!["name"]!));
        Assert.DoesNotContain("(from cache)", (string)again["message"]!);
    }

    /// <summary>
    /// Two occurrences of one part, only one suppressed and only one with instance properties, plus
    /// a subassembly that holds the part again with its own instance property. This gives searches
    /// and property reads a nested path, Arm:1/Pin:1, to reach.
    /// </summary>
    private const string Frame = """
        { "ComponentDefinition": { "Occurrences": [
            { "Name": "Bolt:1", "File": "Bolt.ipt", "InstanceProperties": { "Torque": "12 Nm" } },
            { "Name": "Bolt:2", "File": "Bolt.ipt", "Suppressed": true },
            { "Name": "Arm:1", "File": "Arm.iam" } ] } }
        """;

    private Document OpenFrame()
    {
        // The referenced files are written before the assembly opens so its occurrences resolve.
        // Bolt.ipt has two sketches, so a pattern can pick out just one.
        Write("Bolt.ipt", "{ \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Profile\" }, { \"Name\": \"Thread\" } ] } }");
        Write("Arm.iam", "{ \"ComponentDefinition\": { \"Occurrences\": [ { \"Name\": \"Pin:1\", \"File\": \"Bolt.ipt\", \"InstanceProperties\": { \"Fit\": \"H7\" } } ] } }");
        return Open("Frame.iam", Frame);
    }

    [Fact]
    public void FindDocumentObjectsFindsObjectsByNamePatternAndOccurrencePathAndSelectsThem()
    {
        var frame = OpenFrame();

        // The lower-case pattern still matches both bolts, and the suppressed Bolt:2 is found,
        // reported with its suppressed flag set.
        var parts = Call("find_document_objects", new { objectType = "PartOccurrence", objectNames = new[] { "bolt:.*" } });
        var assemblies = Call("find_document_objects", new { objectType = "AssemblyOccurrence" });
        // The slash splits the name into occurrence path and object name, so the search stays
        // inside Bolt:1 and finds one sketch though Bolt:2 holds the same one. The Select action
        // with replace makes that sketch the whole selection.
        var selected = Call("find_document_objects", new { objectType = "PlanarSketch", objectNames = new[] { "Bolt:1/Prof.*" },
            objectAction = new { actionType = "Select", value = "replace" } });
        var selections = Call("get_document_selections", new { })["data"]!.AsArray();

        Assert.Equal(new[] { ("Bolt:1", false), ("Bolt:2", true) },
            parts["data"]!["objects"]!.AsArray().Select(found => ((string)found!["name"]!, (bool)found["suppressed"]!)));
        Assert.Equal("Arm:1", (string)assemblies["data"]!["objects"]![0]!["occurrencePath"]!);
        Assert.Equal(1, (int)selected["pagination"]!["totalCount"]!);
        Assert.Equal(("PlanarSketch", "Profile"), ((string)selections.Single()!["objectType"]!, (string)selections.Single()!["name"]!));
        // Selecting leaves the frame as the active document.
        Assert.Same(app.ActiveDocument, frame);
    }

    [Fact]
    public void UpdateDocumentUpdatesAnOpenDocumentAndReportsAMissingOne()
    {
        var bracket = Open("Bracket.ipt", "{}");

        Assert.True((bool)Call("update_document", new { filePath = bracket.FullFileName })["data"]!);
        Assert.False(Success(Call("update_document", new { filePath = Path.Combine(folder, "Missing.ipt") })));
    }

    [Fact]
    public void ExportDocumentAsPdfWritesTheSheetsAskedForAndClosesADocumentItOpened()
    {
        // The drawing has three sheets, and the options pick sheets 2 to 3, so the PDF must hold
        // two pages.
        var drawing = Write("Layout.idw", "{ \"Sheets\": [ { \"Name\": \"Sheet:1\" }, { \"Name\": \"Sheet:2\" }, { \"Name\": \"Sheet:3\" } ] }");
        var output = Path.Combine(folder, "Layout sheets.pdf");

        // The drawing is not open beforehand, so the tool opens it to export and must close it
        // again, as the final zero count checks.
        var result = Call("export_document_as_pdf", new { filePath = drawing, outputPdfPath = output, openAfterExport = false,
            optionsDict = new Dictionary<string, string> { ["Sheet_Range"] = "Select", ["Custom_Begin_Sheet"] = "2", ["Custom_End_Sheet"] = "3" } });
        // ISO-8859-1 maps each byte of the PDF to one char, so the plain-text markers in it can be
        // searched.
        var pdf = File.ReadAllText(output, Encoding.GetEncoding("ISO-8859-1"));

        Assert.Equal(output, (string)result["data"]!);
        // /Count in the PDF page tree gives the number of pages.
        Assert.Contains("/Count 2", pdf);
        Assert.Contains("(Sheet:2)", pdf);
        Assert.DoesNotContain("(Sheet:1)", pdf);
        Assert.Equal(0, app.Documents.Count);
    }

    [Fact]
    public void ExportDocumentAsImageWritesAPictureOfTheSizeAndFormatAskedFor()
    {
        Open("Bracket.ipt", "{}");

        // A .jpg is asked for, but the path returned ends in .png. The top background colour is
        // given as an RGB string.
        var result = Call("export_document_as_image", new { outputImagePath = Path.Combine(folder, "picture.jpg"), width = 64, height = 32,
            topBackgroundColor = "RGB(255,0,0)", openAfterExport = false });

        Assert.Equal(Path.Combine(folder, "picture.png"), (string)result["data"]!);
        using var image = Image.FromFile((string)result["data"]!);
        Assert.Equal((64, 32), (image.Width, image.Height));
        // The pixel at (10,10) must be pure red, the top background colour asked for.
        Assert.Equal(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), ((Bitmap)image).GetPixel(10, 10).ToArgb());
        // The part was opened by the test, so exporting leaves it open.
        Assert.Equal(1, app.Documents.Count);
    }

    [Fact]
    public void GetDocumentPropertiesReadsTheSetsAndNamesAskedForWithExpressionsWorkedOut()
    {
        var bracket = Open("Bracket.ipt", Bracket);
        var frame = Write("Frame.iam", "{ \"PropertySets\": { \"Design Tracking Properties\": { \"Part Number\": \"FR-1\" } } }");

        // One open document and one closed file are read. Names are matched case-insensitively and
        // as patterns, so Stock.* finds Stock Number, and only the Design Tracking set is read.
        var result = Call("get_document_properties", new { documents = new object[] { new { filePath = bracket.FullFileName }, new { filePath = frame } },
            propertyNames = new[] { "part number", "Stock.*" }, propertySetNames = new[] { "Design Tracking Properties" } })["data"]!;

        Assert.Equal((2, 2), ((int)result["successCount"]!, (int)result["totalDocuments"]!));
        // Stock Number reports both its worked-out value and its expression: Part Number BR-1 and
        // Revision Number B, joined by a dash, give BR-1-B.
        var stock = result["results"]![0]!["properties"]!.AsArray().Single(property => (string)property!["property_name"]! == "Stock Number")!;
        Assert.Equal(("BR-1-B", "=<Part Number>-<Revision Number>", 3), ((string)stock["property_value"]!, (string)stock["Expression"]!, (int)stock["property_id"]!));
        // The closed Frame.iam declares only Part Number, so it yields that one value.
        Assert.Equal(new[] { "FR-1" }, result["results"]![1]!["properties"]!.AsArray().Select(property => (string)property!["property_value"]!));
    }

    [Fact]
    public void GetDocumentPropertySetsListsEverySetWithTheCustomOne()
    {
        Open("Bracket.ipt", "{ \"PropertySets\": { \"Design Tracking Properties\": { } } }");

        var sets = Call("get_document_property_sets", new { })["data"]!.AsArray();

        // The JSON declares only the tracking set, yet the user-defined set appears too, under the
        // internal name given here.
        Assert.Equal(new[] { "Design Tracking Properties", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}" }, sets.Select(set => (string)set!["internalName"]!));
    }

    [Fact]
    public void GetOccurrencePropertiesReadsTheInstancePropertiesOfAnOccurrenceAtAnyDepth()
    {
        OpenFrame();

        var bolt = Call("get_occurrence_properties", new { occurrencePath = "Bolt:1" });
        // Path segments are matched in any case and at any depth, so arm:1/pin:1 reaches the pin
        // inside the subassembly.
        var pin = Call("get_occurrence_properties", new { occurrencePath = "arm:1/pin:1" });
        // Bolt:2 declares no InstanceProperties, so the tool reports the sets as not enabled
        // instead of returning an empty list.
        var none = Call("get_occurrence_properties", new { occurrencePath = "Bolt:2" });

        Assert.Equal(("Torque", "12 Nm"), ((string)bolt["data"]![0]!["display_name"]!, (string)bolt["data"]![0]!["property_value"]!));
        Assert.Equal("H7", (string)pin["data"]![0]!["property_value"]!);
        Assert.Equal("Occurrence property sets are not enabled for: Bolt:2", (string)none["message"]!);
    }

    [Fact]
    public void GetDocumentParametersListsTheParametersByNameWithTheirValuesInDatabaseUnits()
    {
        Open("Bracket.ipt", Bracket);

        var all = Call("get_document_parameters", new { })["data"]!.AsArray();
        var width = Call("get_document_parameters", new { paramName = "Width" })["data"]!.AsArray().Single()!;

        // The model parameter d0 is listed before the user parameter Width.
        Assert.Equal(new[] { "d0", "Width" }, all.Select(parameter => (string)parameter!["name"]!));
        // Width is d0 * 2 = 20 mm, reported as the value 2 together with its type and its
        // unevaluated expression.
        Assert.Equal(("2", "User", "d0 * 2"), ((string)width["value"]!, (string)width["parameterType"]!, (string)width["expression"]!));
    }

    [Fact]
    public void CreateUserParameterNamesAndConvertsItsValueAndRefusesWhatCannotBeMade()
    {
        Open("Bracket.ipt", Bracket);

        // With no name given, the tool picks the name UserParam3. The 25.4 mm is kept as the
        // expression, and the value comes back as 2.54.
        var named = Call("create_user_parameter", new { value = "25.4", units = "mm" })["data"]!;
        // The text true with unitless ul becomes a Boolean parameter whose value reads True.
        var flag = Call("create_user_parameter", new { value = "true", units = "ul", parameterName = "Flag" })["data"]!;
        // Width is 20 mm, or 2, and 1 in adds 2.54, so the value is 4.54 whatever units the
        // parameter displays.
        var expression = Call("create_user_parameter", new { value = "Width + 1", units = "in", parameterName = "Length" })["data"]!;
        // Units made of only a space count as empty.
        var noUnits = Call("create_user_parameter", new { value = "3", units = " " });
        var taken = Call("create_user_parameter", new { value = "3", units = "mm", parameterName = "d0" });
        // An expression naming an unknown parameter fails, and the message begins with the reason
        // the expression was refused.
        var unknown = Call("create_user_parameter", new { value = "Depth * 2", units = "mm", parameterName = "Twice" });

        Assert.Equal(("UserParam3", "25.4 mm", "2.54"), ((string)named["name"]!, (string)named["expression"]!, (string)named["value"]!));
        Assert.Equal(("True", "Boolean"), ((string)flag["value"]!, (string)flag["units"]!));
        Assert.Equal("4.54", (string)expression["value"]!);
        Assert.Equal("Units parameter cannot be empty", (string)noUnits["message"]!);
        Assert.Equal("Parameter with name already exists: d0", (string)taken["message"]!);
        Assert.StartsWith("Failed to add user parameter: No parameter is named 'Depth'", (string)unknown["message"]!);
    }

    [Fact]
    public void EditParameterRenamesInTheExpressionsThatUseItAndChangesUnitsOfUserParametersOnly()
    {
        Open("Bracket.ipt", Bracket);

        // d0 is a model parameter, so the rename, expression and comment apply but the change to
        // inches is skipped. The skip is noted in the message, and the edited parameter is still
        // returned.
        var renamed = Call("edit_parameter", new { parameterName = "d0", newName = "Thickness", expression = "12 mm", units = "in", comment = "plate" });
        // Width is read again to see the rename carried into the expression that uses it.
        var width = Call("get_document_parameters", new { paramName = "Width" })["data"]![0]!;
        // Renaming onto a name that already exists is refused.
        var taken = Call("edit_parameter", new { parameterName = "Width", newName = "Thickness" });

        Assert.StartsWith("Units update skipped: only UserParameters support unit changes", (string)renamed["message"]!);
        Assert.Equal(("Thickness", "12 mm", "mm", "plate"), ((string)renamed["data"]!["name"]!, (string)renamed["data"]!["expression"]!,
            (string)renamed["data"]!["units"]!, (string)renamed["data"]!["comment"]!));
        // 12 mm * 2 = 24 mm, reported as 2.4.
        Assert.Equal(("Thickness * 2", "2.4"), ((string)width["expression"]!, (string)width["value"]!));
        Assert.Equal("Parameter with new name already exists: Thickness", (string)taken["message"]!);
    }

    [Fact]
    public void FindMaterialsFindsTheDocumentsAndTheLibrarysAssetsThatMatchEveryFilter()
    {
        Open("Bracket.ipt", Bracket);

        // Filters are regular expressions matched in any case, so ^metal$ finds category Metal.
        // The document's Bronze comes before the library's metals.
        var metals = Call("find_materials", new { filter = new Dictionary<string, string> { ["categoryName"] = "^metal$" } })["data"]!.AsArray();
        var inDocument = Call("find_materials", new { searchLocation = "Document" })["data"]!.AsArray();
        // Only appearance assets from the named library, filtered on display name by an
        // alternation.
        var appearances = Call("find_materials", new { assetType = "kAssetTypeAppearance", searchLocation = "Stand-in Library",
            filter = new Dictionary<string, string> { ["displayName"] = "^(Red|Blue)$" } })["data"]!.AsArray();

        Assert.Equal(new[] { "Bronze", "Steel", "Aluminum" }, metals.Select(asset => (string)asset!["displayName"]!));
        Assert.Equal(new[] { "Bronze" }, inDocument.Select(asset => (string)asset!["displayName"]!));
        Assert.Equal(new[] { ("Red", "kAssetTypeAppearance"), ("Blue", "kAssetTypeAppearance") },
            appearances.Select(asset => ((string)asset!["displayName"]!, (string)asset["assetType"]!)));
    }

    // The editing tools (edit_properties, delete_properties, delete_parameters,
    // edit_document_settings, the editing actions of find_document_objects) read their undo name
    // through WPF, which does not run here: the rules below are what they rest on.

    private static PropertyRequest Request(PropertyRequestType type, string filePath, params PropertyItem[] properties) =>
        new() { PropertyType = type, FilePath = filePath, Properties = properties.ToList() };

    [Fact]
    public void PropertyUpdatesAddCustomAndInstancePropertiesButSetOnlyStandardOnesThatExist()
    {
        var bracket = Open("Bracket.ipt", Bracket).FullFileName;
        var frame = OpenFrame().FullFileName;

        // Supplier already exists in the custom set and is overwritten. Finish does not, so it is
        // added with the next id, 2.
        var custom = PropertyUtil.HandleUpdatePropertiesRequest(app, Request(PropertyRequestType.CustomDocumentProperty, bracket,
            new PropertyItem { DisplayName = "Supplier", Value = "Globex" }, new PropertyItem { DisplayName = "Finish", Value = "Zinc" }))!;
        // A standard property is picked by set name, matched in any case, and by id. Id 2 here is
        // Revision Number, and its new expression sets it to the value of Part Number, BR-1.
        var standard = PropertyUtil.HandleUpdatePropertiesRequest(app, Request(PropertyRequestType.StandardDocumentProperty, bracket,
            new PropertyItem { SetInternalName = "design tracking properties", ID = 2, Expression = "=<Part Number>" }))!;
        // Cost is not in the tracking set, and a standard set takes no new names, so the request
        // returns null.
        var newStandard = PropertyUtil.HandleUpdatePropertiesRequest(app, Request(PropertyRequestType.StandardDocumentProperty, bracket,
            new PropertyItem { SetInternalName = "Design Tracking Properties", DisplayName = "Cost", Value = "3" }));
        // An instance property is reached through an occurrence path into the subassembly and then
        // overwritten.
        var pin = PropertyUtil.HandleUpdatePropertiesRequest(app, new PropertyRequest { PropertyType = PropertyRequestType.InstanceProperty,
            FilePath = frame, OccurrencePath = "Arm:1/Pin:1", Properties = [new PropertyItem { DisplayName = "Fit", Value = "H8" }] })!;
        // Opening the already open part returns it again. An occurrence path has nothing to
        // resolve against in a part, so no property set comes back.
        var onPart = PropertyUtil.GetPropertySetForRequest(new PropertyRequest { PropertyType = PropertyRequestType.InstanceProperty, OccurrencePath = "Bolt:1" },
            (Inventor.Document)app.Documents.Open(bracket), null, out _);

        Assert.Equal(new[] { ("Supplier", "Globex", 1), ("Finish", "Zinc", 2) }, custom.Select(item => (item.DisplayName, item.Value, item.ID!.Value)));
        // The custom set is identified by the same internal name the property-set listing shows.
        Assert.Equal(("Revision Number", "BR-1", "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}"), (standard[0].DisplayName, standard[0].Value, custom[0].SetInternalName));
        Assert.Null(newStandard);
        Assert.Equal("H8", pin.Single().Value);
        Assert.Null(onPart);
    }

    [Fact]
    public void ATransactionCommitsWithAStatusOfZeroOrMoreAndUndoesTheEditOtherwise()
    {
        var bracket = Open("Bracket.ipt", Bracket);
        var parameters = ((Inventor.PartDocument)bracket).ComponentDefinition.Parameters;

        // A callback returning Ok commits, and the second value of its tuple is what
        // InvokeTransaction returns.
        var committed = InventorContext.InvokeTransaction(_ => (ETxnStatus.Ok, parameters.UserParameters.AddByExpression("Depth", "4 mm", "mm").Name), "Add");
        // Returning Rollback undoes the delete, so Width survives.
        InventorContext.InvokeTransaction(_ => { parameters.UserParameters["Width"].Delete(); return (ETxnStatus.Rollback, 0); }, "Delete");
        // The property add and the rename made before the throw must both be undone, and the
        // exception must reach the caller.
        Assert.Throws<InvalidOperationException>(() => InventorContext.InvokeTransaction<int>(_ =>
        {
            bracket.PropertySets.Cast<Inventor.PropertySet>().Last().Add("x", "Note");
            parameters["d0"].Name = "Thickness";
            throw new InvalidOperationException();
        }, "Rename"));

        Assert.Equal("Depth", committed);
        // Depth from the committed transaction is present, Width is back, and d0 keeps its name.
        Assert.Equal(new[] { "d0", "Width", "Depth" }, ((Inventor.PartDocument)bracket).ComponentDefinition.Parameters.Cast<Inventor.Parameter>().Select(parameter => parameter.Name));
        Assert.Equal(new[] { "Supplier" }, bracket.PropertySets.Cast<Inventor.PropertySet>().Last().Cast<Inventor.Property>().Select(property => property.Name));
    }

    [Fact]
    public void NamePatternsMatchWholeNamesInAnyCaseAndAnInvalidOneIsTakenLiterally()
    {
        // Part(1 is not a valid regular expression, so it is compiled to match its own text
        // literally.
        var patterns = ObjectFinderUtil.CompileNamePatterns(["sketch[0-9]+", "Part(1"]);

        // Patterns must match the whole name and ignore case: Sketch12a has an extra trailing
        // character and MySketch1 a leading prefix.
        Assert.Equal(new[] { true, false, false }, new[] { "Sketch12", "Sketch12a", "MySketch1" }.Select(name => patterns[0].IsMatch(name)));
        Assert.True(patterns[1].IsMatch("part(1"));
        // The last slash splits the occurrence path from the object name. With no slash, the path
        // is empty.
        Assert.Equal(("top/sub:1", "solid1"), ObjectFinderUtil.ExtractOccurrencePathFromName("top/sub:1/solid1"));
        Assert.Equal(("", "Sketch1"), ObjectFinderUtil.ExtractOccurrencePathFromName("Sketch1"));
    }

    [Fact]
    public void FoundObjectsAreRenamedSuppressedHiddenAndGivenALibrarysAppearanceCopiedIntoTheDocument()
    {
        var frame = OpenFrame();
        // FindObjects gives back plain objects, so the single Bolt:1 is cast to an occurrence to
        // be edited.
        var bolt = (ComponentOccurrence)ObjectFinderUtil.FindObjects(frame, DocumentObjectType.PartOccurrence, ObjectFinderUtil.CompileNamePatterns(["Bolt:1"])).Single();

        // Each Put method returns true when its change was applied.
        Assert.True(ObjectInfoUtil.PutObjectName(bolt, "Stud:1") && ObjectInfoUtil.PutObjectSuppression(bolt, true) && ObjectInfoUtil.PutObjectVisibility(bolt, false));
        // chrome is found in the library whatever its case and copied into the document. No
        // appearance named Gold is found, so that call reports false.
        Assert.True(MaterialUtil.ApplyAppearanceToObject(app, frame, bolt, "chrome"));
        Assert.False(MaterialUtil.ApplyAppearanceToObject(app, frame, bolt, "Gold"));
        // An assembly's component definition cannot be suppressed, and the setter reports false
        // instead of throwing.
        Assert.False(ObjectInfoUtil.PutObjectSuppression(((Inventor.AssemblyDocument)frame).ComponentDefinition, true));

        var info = ObjectInfoUtil.GetObjectInfo(bolt)!;
        Assert.Equal(("Stud:1", true, false), (info.Name, info.Suppressed, info.Visible));
        // The occurrence holds the document's single appearance asset, the copy, not the library's
        // asset.
        Assert.Same(frame.AppearanceAssets.Cast<Inventor.Asset>().Single(), bolt.Appearance);
    }
}
