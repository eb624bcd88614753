using System;
using System.IO;
using Inventor.InMemory;
using Microsoft.Win32;
using Xunit;

// The add-in keeps one instance in a static, as the host loads it once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MFGInterop.Tests;

/// <summary>
/// The add-in as the host loads it: activated on the in-memory host with the settings key of an
/// installation, deactivated at the end; documents are JSON files in a folder of the test.
/// </summary>
public sealed class AddIn : IDisposable
{
    public const string RegistryVersion = "MFGInteropTests";

    public Application App { get; } = new Application();
    public MFGInteropAddInServer Server { get; } = new MFGInteropAddInServer();
    public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

    public AddIn()
    {
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Autodesk\Inventor\Current Version"))
            key.SetValue("RegistryVersion", RegistryVersion);
        Server.Activate(new ApplicationAddInSite(App), true);
    }

    public Document Open(string fileName, string json = "{}")
    {
        var path = Path.Combine(Folder, fileName);
        if (!File.Exists(path))
            File.WriteAllText(path, json);
        return (Document)App.Documents.Open(path);
    }

    public ButtonDefinition Button(string internalName) => (ButtonDefinition)App.CommandManager.ControlDefinitions[internalName];

    /// <summary>A published node, made as the upload request makes it: browser folder and stored data.</summary>
    public static Inventor.BrowserFolder Publish(Document document, FusionWorkspace workspace, string selectedOccsKeys = "")
    {
        string nodeName = null;
        DocModelBrowser.MakeBrowser(document, DocModelBrowser.MakeNodeDisplayName(document, document.FullFileName, (int)workspace), "", ref nodeName);
        new IFINodePersistData(document, nodeName)
        {
            TargetWorkspace = (int)workspace,
            SelectedOccsKeys = selectedOccsKeys,
            LineageUrn = "urn:lineage:1",
            VersionUrn = "urn:version:1",
            HubId = "hub",
        }.Save();
        return DocModelBrowser.FindIFINode(document, nodeName);
    }

    public void Dispose()
    {
        Server.Deactivate();
        Directory.Delete(Folder, true);
        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Autodesk\Inventor\" + RegistryVersion, false);
    }
}
