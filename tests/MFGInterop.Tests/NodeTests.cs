/*
 * Exercises the nodes an add-in publishes into a document. Each test opens a document with
 * AddIn.Open, and most publish nodes with AddIn.Publish. The tests then act on those nodes through
 * button commands, hand-written attribute sets or raised UI events, and check the browser and
 * attribute state afterwards. The delete, how-to and context-menu paths act on whatever
 * document.SelectSet holds, so a test clears the set before selecting its next target.
 * CaptureError exists because the waypoint and help output checked here goes to standard error.
 */
using System;
using System.IO;
using System.Linq;
using Inventor.InMemory;
using Xunit;

namespace MFGInterop.Tests;

/// <summary>The published nodes of a document: their stored data, delete, how-to, highlight and menu.</summary>
public sealed class NodeTests
{
    /// <summary>
    /// Returns everything written to Console.Error while action runs. The previous writer is
    /// restored in finally, so a throwing action does not leave later code writing into this
    /// StringWriter. The text captured before the throw is then lost with the exception.
    /// </summary>
    private static string CaptureError(System.Action action)
    {
        var error = Console.Error;
        var captured = new StringWriter();
        Console.SetError(captured);
        try
        {
            action();
        }
        finally
        {
            Console.SetError(error);
        }
        return captured.ToString();
    }

    [Fact]
    public void TheDataOfANodeIsSavedWithTheDocumentAndReadBack()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("frame.iam");
        var node = AddIn.Publish(document, FusionWorkspace.eSimulationStaticStress, "[\"key\"]");
        // The save comes before the second Open so that the reopened document carries the
        // attribute set Publish wrote.
        document.Save();

        var reopened = addIn.Open("frame.iam");
        // The reader is keyed by the node's InternalName, not its display name, and holds nothing
        // until Load runs.
        var data = new IFINodePersistData(reopened, node.InternalName);
        data.Load();

        Assert.True(data.IsValid());
        Assert.Equal((int)FusionWorkspace.eSimulationStaticStress, data.TargetWorkspace);
        Assert.Equal("urn:version:1", data.VersionUrn);
        Assert.Equal("[\"key\"]", data.SelectedOccsKeys);
        // Publish records no modification time, so the value read back stays at DateTime.MinValue.
        Assert.Equal(DateTime.MinValue, data.LastModifiedTime);
    }

    [Fact]
    public void DataOfAnOlderVersionIsReadWithTheKeysThatVersionHad()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("frame.iam");
        // Each set gets one hand-written ifi_node_value. Folder1 declares version 0, Folder2
        // declares version 2 with a hub id, and Folder3 has no ifi_version at all. The sets are
        // fetched with true and dereferenced with !, so the test relies on getting a set back.
        var set = DocumentUtils.FindAttributeSet(document, "Folder1", true)!;
        set.Add("ifi_node_value", Inventor.ValueTypeEnum.kStringType, "{\"ifi_version\":\"0\",\"ifi_version_urn\":\"v\",\"ifi_target_workspace\":\"206\"}");
        var version2 = DocumentUtils.FindAttributeSet(document, "Folder2", true)!;
        version2.Add("ifi_node_value", Inventor.ValueTypeEnum.kStringType, "{\"ifi_version\":\"2\",\"ifi_hub_id\":\"h\",\"ifi_target_workspace\":\"206\"}");
        var missing = DocumentUtils.FindAttributeSet(document, "Folder3", true)!;
        missing.Add("ifi_node_value", Inventor.ValueTypeEnum.kStringType, "{\"ifi_version_urn\":\"v\"}");

        var data = new IFINodePersistData(document, "Folder1");
        data.Load();
        var data2 = new IFINodePersistData(document, "Folder2");
        data2.Load();
        var data3 = new IFINodePersistData(document, "Folder3");
        data3.Load();

        // The same stored target workspace number comes back as a different workspace depending on
        // ifi_version, so at least one version is not read by a plain cast.
        Assert.Equal((int)FusionWorkspace.eDesignModeling, data.TargetWorkspace);
        Assert.Equal("v", data.VersionUrn);
        Assert.Equal((int)FusionWorkspace.eSimulationStaticStress, data2.TargetWorkspace);
        Assert.Equal("h", data2.HubId);
        // Without ifi_version the data is rejected, even though a version URN is present.
        Assert.False(data3.IsValid());
    }

    [Fact]
    public void DeletingTheSelectedNodesTakesTheirDataAndTheEmptyRootFolderAwayAndSendsAWaypoint()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("frame.iam");
        var first = AddIn.Publish(document, FusionWorkspace.eDesignModeling);
        var second = AddIn.Publish(document, FusionWorkspace.eDesignModeling);
        // Publishing twice in one document gives the second node the first one's name with a _1
        // suffix.
        Assert.Equal(first.Name + "_1", second.Name);

        document.SelectSet.Select(first);
        // Only first is selected, so the delete acts on it alone. Its waypoint record goes to
        // standard error, hence the capture.
        var error = CaptureError(() => addIn.Button("Autodesk:MFGInterop:DeleteIFIBrowserNode").Execute());

        Assert.Contains("[waypoint] WMFGIDeleteIFINodeCmd SMFGInterop", error);
        Assert.Null(DocModelBrowser.FindIFINode(document, first.InternalName));
        Assert.Null(DocumentUtils.FindAttributeSet(document, first.InternalName));
        // The root folder stays because second still lives in it.
        Assert.NotNull(DocModelBrowser.FindIFIRootFolder(document));

        document.SelectSet.Clear();
        document.SelectSet.Select(second);
        addIn.Button("Autodesk:MFGInterop:DeleteIFIBrowserNode").Execute();

        Assert.Null(DocModelBrowser.FindIFIRootFolder(document));
        // Once its last node is gone the root folder goes too, and no attribute set is left on the
        // assembly definition.
        Assert.Equal(0, ((Inventor.AssemblyDocument)document).ComponentDefinition.AttributeSets.Count);
    }

    [Fact]
    public void ADeleteRecordedToAScriptIsReplayedOnTheNodesOfTheSameNames()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("frame.iam");
        var node = AddIn.Publish(document, FusionWorkspace.eManufactureAdditive);
        AddIn.Publish(document, FusionWorkspace.eManufactureAdditive);
        // The recorded arguments mix a node with a plain string, and only the node's name reaches
        // the script.
        var recorded = new DeleteIFINodeRequest { CmdArgs = new DeleteIFINodeData(document, new object[] { node, "not a node" }) };

        // The script is a JSON object whose CmdArgs entry is itself a JSON array of node names.
        // That is why a fresh request replaying it finds its node by name.
        recorded.OnWriteToScript(document, addIn.App.TransientObjects.CreateNameValueMap(), out var script);
        var replayed = new DeleteIFINodeRequest();
        replayed.OnReadFromScript(document, script, addIn.App.TransientObjects.CreateNameValueMap());
        replayed.OnExecute(document, addIn.App.TransientObjects.CreateNameValueMap());

        Assert.Equal(new[] { node.Name }, System.Text.Json.JsonSerializer.Deserialize<string[]>(
            System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>>(script)!["CmdArgs"]));
        Assert.Null(DocModelBrowser.FindIFINode(document, node.InternalName));
        // The other published node is untouched and remains the root folder's only child folder.
        Assert.Single(DocModelBrowser.FindIFIRootFolder(document).BrowserNode.BrowserFolders.Cast<object>());
    }

    [Fact]
    public void HowToShowsTheHelpOfTheNodeOrOfTheRootFolder()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("bracket.ipt");
        var node = AddIn.Publish(document, FusionWorkspace.eGenerativeFluidPath);

        document.SelectSet.Select(node);
        // The trailing newline keeps this from also matching the root folder's topic, whose name
        // begins with this topic's text.
        Assert.Contains("[help] ADMMain_29_0.chm: BROWSER_F360_EXPORT" + System.Environment.NewLine,
            CaptureError(() => addIn.Button("Autodesk:MFGInterop:HowToCmd").Execute()));

        document.SelectSet.Clear();
        document.SelectSet.Select(DocModelBrowser.FindIFIRootFolder(document));
        Assert.Contains("[help] ADMMain_29_0.chm: BROWSER_F360_EXPORTS_FOLDER",
            CaptureError(() => addIn.Button("Autodesk:MFGInterop:HowToCmd").Execute()));
    }

    // The highlight of a node's occurrences (HighlightSetIFI) reads the node through a method that
    // names the WPF message box, so it runs only where WPF does; here the keys it rests on.
    [Fact]
    public void TheOccurrencesANodeWasSentWithAreFoundAgainByTheirKeysAndAGoneOneIsDropped()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("frame.iam", "{ \"ComponentDefinition\": { \"Occurrences\": [ { \"Name\": \"Bracket:1\" }, { \"Name\": \"Plate:1\" } ] } }");
        var occurrences = ((Inventor.AssemblyDocument)document).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().ToList();
        // The null is skipped, and the keys keep the order the objects were given in, not the
        // order of the occurrences in the assembly.
        var keys = DocumentUtils.CreateRefKeys(document, new object[] { occurrences[1], null!, occurrences[0] });

        Assert.Equal(new object[] { occurrences[1], occurrences[0] }, DocumentUtils.GetObjectsFromRefKeys(document, keys)!.Cast<object>());
        // Renaming an occurrence breaks its key, so the lookup drops it and still returns the
        // rest.
        occurrences[0].Name = "Bracket:2";
        Assert.Equal(new object[] { occurrences[1] }, DocumentUtils.GetObjectsFromRefKeys(document, keys)!.Cast<object>());
        occurrences[1].Name = "Plate:2";
        // When no key resolves, the lookup returns null rather than an empty collection. No
        // objects at all give an empty key string.
        Assert.Null(DocumentUtils.GetObjectsFromRefKeys(document, keys));
        Assert.Equal(string.Empty, DocumentUtils.CreateRefKeys(document, new object[0]));
    }

    [Fact]
    public void TheContextMenuOfANodeHoldsItsCommandsInPlaceOfTheHostsDeleteAndHowTo()
    {
        using var addIn = new AddIn();
        var document = addIn.Open("frame.iam");
        var node = AddIn.Publish(document, FusionWorkspace.eDesignModeling);
        // The concrete type is needed for RaiseOnContextMenu, which fires the context-menu event
        // with the given host command names and returns the menu as the add-in left it.
        var input = (UserInputEvents)addIn.App.CommandManager.UserInputEvents;

        document.SelectSet.Select(node);
        var menu = input.RaiseOnContextMenu(Inventor.SelectionDeviceEnum.kBrowserSelection, "AppCopyCmd", "AppDeleteCmd", "AppHowToCmd");
        document.SelectSet.Clear();
        document.SelectSet.Select(DocModelBrowser.FindIFIRootFolder(document));
        var rootMenu = input.RaiseOnContextMenu(Inventor.SelectionDeviceEnum.kBrowserSelection, "AppDeleteCmd", "AppHowToCmd");

        // On a node, the host's copy is kept, and the edit, update and open commands come before
        // the add-in's delete. The host's delete and how-to give way to the add-in's own. On the
        // root folder only how-to is replaced, and the host's delete stays.
        Assert.Equal(new[] { "AppCopyCmd", "Autodesk:MFGInterop:EditFusionBrowserNode", "Autodesk:MFGInterop:UpdateIFIBrowserNode",
            "Autodesk:MFGInterop:UpdateOpenInFusionCmd", "Autodesk:MFGInterop:OpenInFusionCmd", "Autodesk:MFGInterop:OpenInWebBrowserCmd",
            "Autodesk:MFGInterop:DeleteIFIBrowserNode", "Autodesk:MFGInterop:HowToCmd" },
            menu.Controls.Cast<CommandControl>().Select(control => control.InternalName));
        Assert.Equal(new[] { "AppDeleteCmd", "Autodesk:MFGInterop:HowToCmd" }, rootMenu.Controls.Cast<CommandControl>().Select(c => c.InternalName));
    }

    [Fact]
    public void WhileAnUploadRunsTheDocumentCannotBeSwitched()
    {
        using var addIn = new AddIn();
        var frame = addIn.Open("frame.iam");
        var bracket = addIn.Open("bracket.ipt");

        // Between the upload start and end calls, activating frame is refused, so bracket stays
        // active as the document opened last.
        addIn.Server.OnUploadStared();
        frame.Activate();
        Assert.Same(bracket, addIn.App.ActiveDocument);

        addIn.Server.OnUploadEnded();
        frame.Activate();
        Assert.Same(frame, addIn.App.ActiveDocument);
    }
}
