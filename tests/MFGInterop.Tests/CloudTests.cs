using System;
using System.IO;
using System.Linq;
using Inventor.InMemory;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MFGInterop.Tests;

/// <summary>The cloud jobs: send, update, download, open, and the out-of-sync check, on the data services' stand-in.</summary>
public sealed class CloudTests
{
    private const string Views = "\"DesignViewRepresentations\": [ { \"Name\": \"Default\" } ]";

    /// <summary>An assembly of a bracket and a plate, both parts there.</summary>
    private static Document Frame(AddIn addIn)
    {
        addIn.Open("bracket.ipt");
        addIn.Open("plate.ipt");
        return addIn.Open("frame.iam", "{ " + Views + ", \"ComponentDefinition\": { \"Occurrences\": [ " +
            "{ \"Name\": \"Bracket:1\", \"File\": \"bracket.ipt\" }, { \"Name\": \"Plate:1\", \"File\": \"plate.ipt\" } ] } }");
    }

    private static UploadRequestData SendFrame(Cloud cloud, Document frame, params string[] selected)
    {
        var occurrences = cloud.AddIn.App.TransientObjects.CreateObjectCollection();
        foreach (var occurrence in ((Inventor.AssemblyDocument)frame).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().Where(o => selected.Contains(o.Name)))
            occurrences.Add(occurrence);
        var file = cloud.NewFile(CommandUtil.CreateTempIptFileName(), "frame.ipt");
        var deriveInfo = new UploadRequestData.DeriveInfo { FullDocumentName = frame.FullFileName, SelectedOccs = (Inventor.ObjectsEnumerator)occurrences };
        var data = new UploadRequestData(frame, file, deriveInfo, new InvFileSnapshot { ModelStateName = "[Primary]", DesignViewName = "Default", PositionalRepName = "[Primary]" })
        {
            TargetFusionWorkspace = (int)FusionWorkspace.eManufactureAdditive,
        };
        cloud.Upload(UploadRequest.UPLOAD_REQUEST_ID, data);
        return data;
    }

    private static IFINodePersistData Node(Document document, string name)
    {
        var node = new IFINodePersistData(document, name);
        node.Load();
        return node;
    }

    [Fact]
    public void SendingAPartUploadsItAsANewFileAndRecordsTheFileOnItsNode()
    {
        using var cloud = new Cloud();
        var document = cloud.AddIn.Open("bracket.ipt", "{ " + Views + " }");
        var data = new UploadRequestData(document, cloud.NewFile(document.FullFileName, "bracket.ipt"), null,
            new InvFileSnapshot { ModelStateName = "[Primary]", DesignViewName = "Default", PositionalRepName = "" })
        {
            TargetFusionWorkspace = (int)FusionWorkspace.eSimulationStaticStress,
        };

        var uploaded = cloud.Upload(UploadRequest.UPLOAD_REQUEST_ID, data);

        var node = Node(document, data.IFINodeInternalName);
        Assert.Equal((uploaded.UploadedFileMetaData.LineageUrn, uploaded.UploadedFileMetaData.VersionUrn), (node.LineageUrn, node.VersionUrn));
        Assert.Equal((cloud.Hub.Id, cloud.Project.RootFolderUrn, "bracket"), (node.HubId, node.ParentFolderUrn, node.FileName));
        var listed = (VersionedFileItem)CloudService.Instance().GetFolderContent(cloud.Project.RootFolderUrn, 0, default).Result.Item1.Single();
        Assert.Equal(("bracket.ipt", node.VersionUrn), (listed.Text, listed.VersionUrn));
        var downloaded = Cloud.Download(node.LineageUrn, node.VersionUrn).FullFilePath;
        Assert.Equal(File.ReadAllText(document.FullFileName), File.ReadAllText(downloaded));
    }

    [Fact]
    public void SendingAnAssemblyUploadsAPartDerivedFromTheSelectedOccurrences()
    {
        using var cloud = new Cloud();
        var frame = Frame(cloud.AddIn);

        var data = SendFrame(cloud, frame, "Bracket:1");

        var node = Node(frame, data.IFINodeInternalName);
        Assert.Equal(DocumentUtils.CreateRefKeys(frame, data._deriveInfo.SelectedOccs), node.SelectedOccsKeys);
        var listed = CloudService.Instance().GetFolderContent(cloud.Project.RootFolderUrn, 0, default).Result.Item1.Single();
        Assert.Equal("frame.ipt", listed.Text);
        var derived = JObject.Parse(File.ReadAllText(Cloud.Download(node.LineageUrn, node.VersionUrn).FullFilePath))
            ["ComponentDefinition"]["ReferenceComponents"]["DerivedAssemblyComponents"].Single();
        Assert.Equal(frame.FullFileName, (string)derived["Definition"]["File"]);
        Assert.Equal("kDeriveAsMultipleBodies", (string)derived["Definition"]["DeriveStyle"]);
        Assert.Equal(new JObject { ["Bracket:1"] = "kDerivedIncludeAll", ["Plate:1"] = "kDerivedExcludeAll" }, derived["Definition"]["Occurrences"]);
        Assert.True((bool)derived["SuppressLinkToFile"]);
    }

    [Fact]
    public void UpdatingANodeUploadsTheDerivedPartAgainAsANewVersionOfItsFile()
    {
        using var cloud = new Cloud();
        var frame = Frame(cloud.AddIn);
        var sent = Node(frame, SendFrame(cloud, frame, "Bracket:1").IFINodeInternalName);
        var first = sent.VersionUrn;
        sent.SelectedOccsKeys = DocumentUtils.CreateRefKeys(frame, ((Inventor.AssemblyDocument)frame).ComponentDefinition.Occurrences.Cast<object>());

        // as the update's command support: the node's version downloaded for the file to update, a new version of its file
        var stored = Cloud.Download(sent.LineageUrn, sent.VersionUrn);
        var data = new UpdateRequestData(frame, true, sent)
        {
            FileInfo = new FileToUploadInfo
            {
                _lineage = sent.LineageUrn, _update = true, _fullFileName = stored.FullFilePath, _filename = stored.FileItem.Text,
                _destination = new UploadDestinationInfo { _folderUrn = stored.FileItem.ParentUrn, _hubId = sent.HubId },
            },
        };
        var updated = cloud.Upload(UpdateRequest.UPDATE_REQUEST_ID, data);

        var node = Node(frame, sent.IFINodeInternalName);
        Assert.Equal((sent.LineageUrn, updated.UploadedFileMetaData.VersionUrn), (node.LineageUrn, node.VersionUrn));
        Assert.NotEqual(first, node.VersionUrn);
        Assert.False(File.Exists(stored.FullFilePath));
        var tip = CloudService.Instance().QueryFileTipVersion(node.LineageUrn, (result, error) => throw error).Result;
        Assert.Equal(node.VersionUrn, tip.VersionUrn);
        Assert.Single(CloudService.Instance().GetFolderContent(cloud.Project.RootFolderUrn, 0, default).Result.Item1);
        var derived = JObject.Parse(File.ReadAllText(Cloud.Download(node.LineageUrn, node.VersionUrn).FullFilePath));
        Assert.Equal(new JObject { ["Bracket:1"] = "kDerivedIncludeAll", ["Plate:1"] = "kDerivedIncludeAll" },
            derived["ComponentDefinition"]["ReferenceComponents"]["DerivedAssemblyComponents"][0]["Definition"]["Occurrences"]);
        Assert.Equal(first, Cloud.Download(node.LineageUrn, first).FileItem.VersionUrn);
    }
}
