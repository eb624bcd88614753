using System;
using System.IO;
using System.Linq;
using Autodesk.InventorAddins.Common;
using Xunit;

namespace MFGInterop.Tests;

/// <summary>
/// The add-in with the user signed in (the test's own call) and the data services' stand-in on a
/// folder of the test. The command supports run each job's steps in turn; their methods that ask
/// through a WPF message box, and their progress form, don't run here, so the steps are run as
/// the supports run them: the cloud objects, the request, the upload.
/// </summary>
public sealed class Cloud : IDisposable
{
    public Cloud()
    {
        Environment.SetEnvironmentVariable("CLOUD_DATA_FOLDER", Path.Combine(AddIn.Folder, "cloud"));
        UserDataImpl.SetSignedIn(true);
        Hub = CloudService.Instance().GetHubs().Result.Single();
        Project = CloudService.Instance().GetProjects(Hub.Id).Result.Single();
    }

    public AddIn AddIn { get; } = new AddIn();
    public HubItem Hub { get; }
    public ProjectItem Project { get; }

    /// <summary>A new file of the project's root folder, as the location panel gives it.</summary>
    public FileToUploadInfo NewFile(string fullFileName, string fileName) => new FileToUploadInfo
    {
        _destination = new UploadDestinationInfo { _hubId = Hub.Id, _projectId = Project.Id, _folderUrn = Project.RootFolderUrn },
        _fullFileName = fullFileName,
        _filename = fileName,
    };

    public FwRequestResult Execute(string request, object data) => AddIn.Server.RequestManager.Execute(request, data, false);

    /// <summary>Sends or updates as the upload's command support does it: cloud objects, the request, then the upload.</summary>
    public UploadedFileInfo Upload(string request, UploadRequestDataBase data)
    {
        data.FileInfo._invFileMetaData = CloudService.Instance().CreateWIPObjects(data.FileInfo).Result;
        Assert.Null(Execute(request, data).ErrorResult);
        return CloudService.Instance().UploadFileWithMeta(data.FileInfo, (category, progress) => { }, (message, error) => throw error).Result;
    }

    /// <summary>
    /// Downloads as the download request does (the request's own method names the location panel's
    /// error text, a WPF control, so it runs here without it).
    /// </summary>
    public static DownloadedFileInfo Download(string lineageUrn, string versionUrn, bool useCache = false)
    {
        string error = null;
        var downloaded = DownloadCommandSupport.DownloadedDocument(new FileToDownloadInfo
        {
            LineageUrn = lineageUrn,
            VersionUrn = versionUrn,
            IsDownloadTipVersion = false,
            FullFilePath = CommandUtil.CreateTempIptFileName(),
            IsUseCache = useCache,
        }, ref error);
        Assert.Null(error);
        return downloaded;
    }

    public void Dispose()
    {
        UserDataImpl.SetSignedIn(false);
        Environment.SetEnvironmentVariable("CLOUD_DATA_FOLDER", null);
        AddIn.Dispose();
    }
}
