/*
 * Runs the add-in's cloud jobs end to end against a folder-backed data service that each Cloud
 * fixture sets up. Parts and assemblies are opened as JSON documents and sent through the upload
 * or update request. Results are checked by reloading the node's persisted data, listing the
 * project folder and downloading the stored file. The helpers chain together: Frame opens an
 * assembly and its two parts, SendFrame and SendBracket build the request data and run
 * Cloud.Upload, and Node reloads a node's saved data by its internal name. Every test builds its
 * own Cloud, so sign-in, environment variable and registry key are set and cleared per test, one
 * test at a time.
 */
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
    /// <summary>
    /// JSON fragment giving a document one design view named Default, the view that the snapshots
    /// below ask for as DesignViewName.
    /// </summary>
    private const string Views = "\"DesignViewRepresentations\": [ { \"Name\": \"Default\" } ]";

    /// <summary>An assembly of a bracket and a plate, both parts there.</summary>
    private static Document Frame(AddIn addIn)
    {
        // Opening the parts first writes bracket.ipt and plate.ipt into the test folder, so the
        // assembly's occurrences name files that exist.
        addIn.Open("bracket.ipt");
        addIn.Open("plate.ipt");
        return addIn.Open("frame.iam", "{ " + Views + ", \"ComponentDefinition\": { \"Occurrences\": [ " +
            "{ \"Name\": \"Bracket:1\", \"File\": \"bracket.ipt\" }, { \"Name\": \"Plate:1\", \"File\": \"plate.ipt\" } ] } }");
    }

    /// <summary>
    /// Only occurrences whose names appear in selected go into the collection, so SendFrame(cloud,
    /// frame, "Bracket:1") derives from Bracket:1 alone. The upload goes to a new temporary .ipt
    /// shown as frame.ipt in the root folder, aimed at the additive workspace. Callers read the
    /// node's internal name from the returned data.
    /// </summary>
    private static UploadRequestData SendFrame(Cloud cloud, Document frame, params string[] selected)
    {
        var occurrences = cloud.AddIn.App.TransientObjects.CreateObjectCollection();
        foreach (var occurrence in ((Inventor.AssemblyDocument)frame).ComponentDefinition.Occurrences.Cast<ComponentOccurrence>().Where(o => selected.Contains(o.Name)))
            occurrences.Add(occurrence);
        var file = cloud.NewFile(CommandUtil.CreateTempIptFileName(), "frame.ipt");
        var deriveInfo = new UploadRequestData.DeriveInfo { FullDocumentName = frame.FullFileName, SelectedOccs = (Inventor.ObjectsEnumerator)occurrences };
        // The snapshot asks for the primary model state and positional representation and the
        // Default view declared by Views.
        var data = new UploadRequestData(frame, file, deriveInfo, new InvFileSnapshot { ModelStateName = "[Primary]", DesignViewName = "Default", PositionalRepName = "[Primary]" })
        {
            TargetFusionWorkspace = (int)FusionWorkspace.eManufactureAdditive,
        };
        cloud.Upload(UploadRequest.UPLOAD_REQUEST_ID, data);
        return data;
    }

    /// <summary>
    /// A new persisted-data object holds nothing of the document until Load, so without it every
    /// field would be a default.
    /// </summary>
    private static IFINodePersistData Node(Document document, string name)
    {
        var node = new IFINodePersistData(document, name);
        node.Load();
        return node;
    }

    /// <summary>
    /// Sends bracket.ipt itself, with no derive info and so no occurrence selection, to the static
    /// stress workspace and with an empty positional representation. It then checks that the node
    /// saved on the document carries the lineage, version and derived design key that the upload
    /// reported.
    /// </summary>
    private static (Document, IFINodePersistData) SendBracket(Cloud cloud)
    {
        var document = cloud.AddIn.Open("bracket.ipt", "{ " + Views + " }");
        var data = new UploadRequestData(document, cloud.NewFile(document.FullFileName, "bracket.ipt"), null,
            new InvFileSnapshot { ModelStateName = "[Primary]", DesignViewName = "Default", PositionalRepName = "" })
        {
            TargetFusionWorkspace = (int)FusionWorkspace.eSimulationStaticStress,
        };
        var uploaded = cloud.Upload(UploadRequest.UPLOAD_REQUEST_ID, data).UploadedFileMetaData;
        var node = Node(document, data.IFINodeInternalName);
        Assert.Equal((uploaded.LineageUrn, uploaded.VersionUrn, uploaded.DerivedF3dGuid), (node.LineageUrn, node.VersionUrn, node.DerivedF3dGuid));
        return (document, node);
    }

    [Fact]
    public void SendingAPartUploadsItAsANewFileAndRecordsTheFileOnItsNode()
    {
        using var cloud = new Cloud();

        var (document, node) = SendBracket(cloud);

        // The node keeps the hub, the root folder and the file name without its extension, while
        // the listing below shows the name with it.
        Assert.Equal((cloud.Hub.Id, cloud.Project.RootFolderUrn, "bracket"), (node.HubId, node.ParentFolderUrn, node.FileName));
        Assert.Equal((int)FusionWorkspace.eSimulationStaticStress, node.TargetWorkspace);
        // GetFolderContent returns a pair whose first item is the list of items; Single asserts
        // that the send added exactly one.
        var listed = (VersionedFileItem)CloudService.Instance().GetFolderContent(cloud.Project.RootFolderUrn, 0, default).Result.Item1.Single();
        Assert.Equal(("bracket.ipt", node.VersionUrn, node.LineageUrn), (listed.Text, listed.VersionUrn, listed.LineageUrn));
        // Downloading the node's version gives back the same text as the sent document.
        Assert.Equal(File.ReadAllText(document.FullFileName), File.ReadAllText(Cloud.Download(node.LineageUrn, node.VersionUrn).FullFilePath));
    }

    [Fact]
    public void SendingAnAssemblyUploadsAPartDerivedFromTheSelectedOccurrences()
    {
        using var cloud = new Cloud();
        var frame = Frame(cloud.AddIn);

        var data = SendFrame(cloud, frame, "Bracket:1");

        var node = Node(frame, data.IFINodeInternalName);
        // The node stores the selection as reference keys, the same string CreateRefKeys builds
        // from the selected occurrences.
        Assert.Equal(DocumentUtils.CreateRefKeys(frame, data._deriveInfo.SelectedOccs), node.SelectedOccsKeys);
        var listed = CloudService.Instance().GetFolderContent(cloud.Project.RootFolderUrn, 0, default).Result.Item1.Single();
        Assert.Equal("frame.ipt", listed.Text);
        // The stored part holds one derived assembly component; Single fails if the send made none
        // or several.
        var derived = JObject.Parse(File.ReadAllText(Cloud.Download(node.LineageUrn, node.VersionUrn).FullFilePath))
            ["ComponentDefinition"]["ReferenceComponents"]["DerivedAssemblyComponents"].Single();
        Assert.Equal(frame.FullFileName, (string)derived["Definition"]["File"]);
        Assert.Equal("kDeriveAsMultipleBodies", (string)derived["Definition"]["DeriveStyle"]);
        // The selection shows in the derived definition: the selected Bracket:1 is included whole
        // and the unselected Plate:1 excluded.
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
        // Widens the selection to every occurrence on the in-memory node only, without saving it;
        // the update gets this object, and the check on Plate:1 below shows that it used these
        // keys.
        sent.SelectedOccsKeys = DocumentUtils.CreateRefKeys(frame, ((Inventor.AssemblyDocument)frame).ComponentDefinition.Occurrences.Cast<object>());

        // as the update's command support: the node's version downloaded for the file to update, a new version of its file
        var stored = Cloud.Download(sent.LineageUrn, sent.VersionUrn);
        // The file info marks an update of the node's lineage and reuses the downloaded copy's
        // path, name and parent folder as the file to upload.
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
        // The downloaded copy that served as the update's file no longer exists once the upload is
        // done.
        Assert.False(File.Exists(stored.FullFilePath));
        // The lineage's tip is now the node's version and the folder still lists one item, so the
        // update added a version, not a second file.
        var tip = CloudService.Instance().QueryFileTipVersion(node.LineageUrn, (result, error) => throw error).Result;
        Assert.Equal(node.VersionUrn, tip.VersionUrn);
        Assert.Single(CloudService.Instance().GetFolderContent(cloud.Project.RootFolderUrn, 0, default).Result.Item1);
        var derived = JObject.Parse(File.ReadAllText(Cloud.Download(node.LineageUrn, node.VersionUrn).FullFilePath));
        Assert.Equal(new JObject { ["Bracket:1"] = "kDerivedIncludeAll", ["Plate:1"] = "kDerivedIncludeAll" },
            derived["ComponentDefinition"]["ReferenceComponents"]["DerivedAssemblyComponents"][0]["Definition"]["Occurrences"]);
        // The first version is still there and downloads by its own URN.
        Assert.Equal(first, Cloud.Download(node.LineageUrn, first).FileItem.VersionUrn);
    }

    [Fact]
    public void ALocationIsChosenAmongTheProjectsFoldersWhereANewFolderCanBeMadeOnceByItsName()
    {
        using var cloud = new Cloud();
        SendBracket(cloud);
        var root = cloud.Project.RootFolderUrn;

        // Folder names clash regardless of case: making "parts" under the same root gives a null
        // result and reports CONTAINER_CHILD_NAME_EXISTS through the error callback.
        var parts = CloudService.Instance().CreateFolder("Parts", root, error => throw error).Result;
        Exception duplicate = null;
        Assert.Null(CloudService.Instance().CreateFolder("parts", root, error => duplicate = error).Result);

        Assert.Equal("CONTAINER_CHILD_NAME_EXISTS", ((Autodesk.WipDm.Client.WipDmException)duplicate).WipDmError.ErrorCode);
        var (items, next) = CloudService.Instance().GetFolderContent(root, 0, default).Result;
        // The listing holds the new folder and the sent file in this order, and its second value
        // comes back as -1 with these two items.
        Assert.Equal(new[] { "Parts", "bracket.ipt" }, items.Select(item => item.Text));
        Assert.Equal((parts, root, -1), (((FolderItem)items[0]).FolderUrn, ((FolderItem)items[0]).ParentUrn, next));
        // GetFolderParents starts at the folder itself and goes up to the root.
        Assert.Equal(new[] { parts, root }, CloudService.Instance().GetFolderParents(parts, default).Result.Select(folder => folder.FolderUrn));
        // Writing to the folder is allowed for the project it belongs to and refused for another
        // project id.
        Assert.True(Utilities.FusionTeam.CanWriteToFolder(cloud.Project.Id, parts));
        Assert.False(Utilities.FusionTeam.CanWriteToFolder("b.another", parts));
    }

    // A version no longer there is reported through a callback that names the location panel's
    // error text (WPF), so the download of the tip in its place runs only where WPF does.
    [Fact]
    public void ARecordedDownloadIsReplayedIntoANewFile()
    {
        using var cloud = new Cloud();
        var (document, node) = SendBracket(cloud);
        var recorded = new DownloadNoTxnRequest
        {
            CmdArgs = new DownloadRequestData(document, new FileToDownloadInfo { LineageUrn = node.LineageUrn, VersionUrn = node.VersionUrn, FullFilePath = "recorded.ipt" }),
        };

        // The request is written to a script and read back into a fresh request. The replay keeps
        // the lineage and version but asks for the tip version and picks a new path instead of the
        // recorded one.
        recorded.OnWriteToScript(document, cloud.AddIn.App.TransientObjects.CreateNameValueMap(), out var script);
        var replayed = new DownloadNoTxnRequest();
        replayed.OnReadFromScript(document, script, cloud.AddIn.App.TransientObjects.CreateNameValueMap());
        var file = ((DownloadRequestData)replayed.CmdArgs).FileToDownload;
        string error = null;

        Assert.Equal((node.LineageUrn, node.VersionUrn, true), (file.LineageUrn, file.VersionUrn, file.IsDownloadTipVersion));
        Assert.NotEqual("recorded.ipt", file.FullFilePath);
        // The replayed path is the one the support class exposes as DownloadedFilePath.
        Assert.Equal(file.FullFilePath, DownloadCommandSupport.DownloadedFilePath);
        var downloaded = DownloadCommandSupport.DownloadedDocument(file, ref error);
        Assert.Equal((file.FullFilePath, node.VersionUrn), (downloaded.FullFilePath, downloaded.FileItem.VersionUrn));
        Assert.True(File.Exists(file.FullFilePath));
    }

    [Fact]
    public void OpeningFindsTheDesignThatTheTargetAppMadeOfTheSentVersionOrElseOpensBySentProperties()
    {
        using var cloud = new Cloud();
        var (document, node) = SendBracket(cloud);

        // With no design made yet, the sent lineage reports F3dMissing and gives a null design,
        // while an unknown lineage reports DerivedPartMissing.
        Assert.Equal(Utilities.FusionTeam.Status.F3dMissing, Utilities.FusionTeam.DestinationStatus(node.LineageUrn, node.DerivedF3dGuid, out var none));
        Assert.Null(none);
        Assert.Equal(Utilities.FusionTeam.Status.DerivedPartMissing,
            Utilities.FusionTeam.DestinationStatus("urn:adsk.wipprod:dm.lineage:gone", node.DerivedF3dGuid, out _));

        // the target app's design of the sent part, beside it: it depends on the sent version and holds the node's key
        var data = Path.Combine(System.Environment.GetEnvironmentVariable("CLOUD_DATA_FOLDER"), "data.json");
        // Adds to the service's data file a design lineage in the node's folder, keyed by the
        // node's derived key in upper case, and a committed f3d version that depends on the sent
        // version. The upper case shows that the key match ignores case.
        var store = JObject.Parse(File.ReadAllText(data));
        ((JArray)store["Lineages"]).Add(new JObject { ["Urn"] = "urn:adsk.wipprod:dm.lineage:design", ["Title"] = "bracket", ["ParentFolderUrn"] = node.ParentFolderUrn,
            ["TipVersionUrn"] = "urn:design?version=1", ["Properties"] = new JObject { ["fusion.NonFusionCAD.Key"] = node.DerivedF3dGuid.ToUpperInvariant() } });
        ((JArray)store["Versions"]).Add(new JObject { ["Urn"] = "urn:design?version=1", ["LineageUrn"] = "urn:adsk.wipprod:dm.lineage:design", ["Number"] = 1,
            ["Title"] = "bracket", ["FileType"] = "f3d", ["Committed"] = true, ["DependsOn"] = new JArray(node.VersionUrn) });
        File.WriteAllText(data, store.ToString());

        // With that design present, the check reports Ok and returns the design's lineage, file
        // type and title.
        Assert.Equal(Utilities.FusionTeam.Status.Ok, Utilities.FusionTeam.DestinationStatus(node.LineageUrn, node.DerivedF3dGuid, out var design));
        Assert.Equal(("urn:adsk.wipprod:dm.lineage:design", "f3d", "bracket"), (design.LineageUrn, design.FileType, design.Text));
        Assert.True(IPC.Fusion.ConstructOpenLink(node.HubId, design.LineageUrn, out var webAddress));
        // The web address ends with the design lineage's UTF-8 bytes in Base64, followed by a
        // slash.
        Assert.Equal("https://team.autodesk360.com/g/data/" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(design.LineageUrn)) + "/", webAddress);

        // The open request survives a script round trip with the node's name, key and hub and the
        // design's lineage, version and type.
        var recorded = new OpenInFusionRequest { RequestData = new OpenInFusionData(document, node, design) };
        recorded.OnWriteToScript(document, cloud.AddIn.App.TransientObjects.CreateNameValueMap(), out var script);
        var replayed = new OpenInFusionRequest();
        replayed.OnReadFromScript(document, script, cloud.AddIn.App.TransientObjects.CreateNameValueMap());
        Assert.Equal((node.IFINodeInternalName, node.DerivedF3dGuid, node.HubId), (replayed.RequestData.IFINodeInternalName,
            replayed.RequestData.PersistData.DerivedF3dGuid, replayed.RequestData.PersistData.HubId));
        Assert.Equal((design.LineageUrn, design.VersionUrn, "f3d"), (replayed.RequestData.FileItem.LineageUrn, replayed.RequestData.FileItem.VersionUrn, replayed.RequestData.FileItem.FileType));
    }

    [Fact]
    public void ASentDocumentKeepsTheNodesTimeAndVersionAndIsOutOfSyncOnceChanged()
    {
        using var cloud = new Cloud();
        var (document, node) = SendBracket(cloud);

        // what the check compares: the file's time with the node's, to the second, and the node's version with the one downloaded
        Assert.Equal(0, (long)(DocumentUtils.GetLastModifiedOfFile(document) - node.LastModifiedTime).TotalSeconds);
        // Downloading with the cache on still yields the node's version.
        Assert.Equal(node.VersionUrn, Cloud.Download(node.LineageUrn, node.VersionUrn, true).FileItem.VersionUrn);
        // Times and versions match here, so marking the document dirty is what makes the check
        // report it out of sync.
        document.Dirty = true;
        Assert.True(DocumentUtils.IsDocumentOutOfSyncWithFusionTeam(document, node));
    }

    [Fact]
    public void SignedOutTheAddInAsksTheCloudNothing()
    {
        using var addIn = new AddIn();

        // No Cloud fixture runs here, so nobody is signed in: Login returns false and the cloud
        // calls yield null results.
        Assert.False(addIn.Server.LoginData.Login());
        Assert.Null(CloudService.Instance().GetHubs().Result);
        Assert.Null(CloudService.Instance().CreateWIPObjects(new FileToUploadInfo()).Result);
    }
}
