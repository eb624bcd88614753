/*
 * Tests the add-in's jobs that call the tutorial service, each sent through the bridge as a page
 * sends it: sharing and unsharing, the shared-with list, listing my tutorials, search, progress,
 * download, delete, and the answers given when the service cannot be reached. ServiceStandIn, a
 * class fixture, starts a TutorialService on a free loopback port with a store in a fresh
 * temporary folder, and points the add-in at it through a process-wide environment variable that
 * Dispose clears. Each test connects a page to the TutorialHost shared by the "host" collection,
 * sends commands and reads the next event of a given name. Tests that change the gallery's
 * settings or search restore them in finally, because the host outlives the test.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using GuidedTutorialsService;
using Xunit;
using static InteractiveTutorial.Tests.TutorialHost;

namespace InteractiveTutorial.Tests;

/// <summary>The tutorial service's stand-in on a free port of 127.0.0.1, and the setting that points the add-in at it.</summary>
public sealed class ServiceStandIn : IDisposable
{
    public ServiceStandIn()
    {
        // A new GUID folder per fixture keeps each service store apart; the tests look up uploaded
        // packages in it by cloud id.
        Store = Path.Combine(Path.GetTempPath(), "InteractiveTutorial.Tests", Guid.NewGuid().ToString("N"), "service");
        Service = new TutorialService(Store, FreePort());
        Service.Start();
        // The add-in's jobs read the service address from this variable; because it is
        // process-wide, one test here swaps it and restores Service.Address afterwards.
        System.Environment.SetEnvironmentVariable("_GUIDEDTUTORIALS_SERVICE", Service.Address);
    }

    public TutorialService Service { get; }
    public string Store { get; }

    public static int FreePort()
    {
        // Port 0 lets the OS pick an unused port; the listener binds it long enough to read the
        // number back, then stops so the service can bind the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Cleared before the service stops, so later code in the process is not pointed at a
        // closed port.
        System.Environment.SetEnvironmentVariable("_GUIDEDTUTORIALS_SERVICE", null);
        Service.Stop();
    }
}

/// <summary>
/// The jobs that call the tutorial service, through the bridge as a page sends them, against the
/// service's stand-in, with a user signed in through the sign-in stand-in.
/// </summary>
[Collection("host")]
public class ServiceTests : IClassFixture<ServiceStandIn>
{
    private readonly TutorialHost host;
    private readonly ServiceStandIn service;

    public ServiceTests(TutorialHost host, ServiceStandIn service)
    {
        this.host = host;
        this.service = service;
        // The jobs run for a signed-in user, so each test signs in before it sends anything.
        host.Server.AutodeskUser.LoginMgr.SignIn("access token of the test user");
    }

    /// <summary>
    /// Payload of ShareTutorial and UnShareTutorial: an empty cloud id marks a tutorial not yet
    /// published, and clientId is the local id.
    /// </summary>
    private static string Share(string cloudId, string clientId, string privacy, params string[] emails) =>
        Json(new { id = cloudId, clientId, privacy, SharedList = emails });

    private static string Download(string cloudId) =>
        Json(new { Id = cloudId, ProductLine = "INVNTOR", Release = "2025", LangCode = "ENU" });

    /// <summary>
    /// Reads the local manifest, Tutorials/&lt;id&gt;.json, so assertions see what the add-in wrote
    /// to disk rather than what it sent the page.
    /// </summary>
    private JsonElement Manifest(string id) => JsonDocument.Parse(File.ReadAllText(Path.Combine(host.Tutorials, id + ".json"))).RootElement;

    /// <summary>Creates a tutorial and shares it, which publishes it; returns its id and cloud id.</summary>
    private (string Id, string CloudId) Published(Page page, string privacy = "Private", params string[] emails)
    {
        var id = page.CreateTutorial();
        page.Command("ShareTutorial", Share("", id, privacy, emails));
        // The share must succeed, or the manifest read next would have no cloud id to return.
        Assert.True(page.Next("OnShareTutorialChange").GetProperty("status").GetBoolean());
        return (id, Manifest(id).GetProperty("CloudId").GetString());
    }

    /// <summary>Saves the gallery's settings with these changes; returns the settings as they were.</summary>
    private static string SaveSettings(Page page, string settings, params string[] changes)
    {
        // The changes come in pairs of old and new text, each pair replaced in turn in the raw
        // settings JSON, for example "\"type\":[]" becoming "\"type\":[1]".
        var changed = settings;
        for (var i = 0; i < changes.Length; i += 2)
            changed = changed.Replace(changes[i], changes[i + 1]);
        page.Command("SaveUserSettings", changed);
        // Waiting for the settings event keeps the save ahead of the next command.
        page.Next("OnUserSettingsChange");
        return settings;
    }

    [Fact]
    public void SharingPublishesTheTutorialInChunksAndSharesItWithTheList()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();
        // a video of 700 KiB: the package goes up in two chunks
        var video = new byte[700 * 1024];
        // A fixed seed gives the same incompressible bytes on every run, so the zip stays close to
        // the video's size.
        new Random(7).NextBytes(video);
        File.WriteAllBytes(Path.Combine(host.Tutorials, id, "Video", "step1.mp4"), video);

        page.Command("ShareTutorial", Share("", id, "Private", "ann@example.com", "bob@example.com"));

        // The events arrive in this order: publishing starts, then the share change reports its
        // result.
        Assert.Equal(id, page.Next("OnPublishTutorialStarted").GetProperty("Id").GetString());
        var shared = page.Next("OnShareTutorialChange");
        Assert.Equal(id, shared.GetProperty("clientId").GetString());
        Assert.True(shared.GetProperty("isShare").GetBoolean());
        Assert.True(shared.GetProperty("isProcessing").GetBoolean());
        Assert.True(shared.GetProperty("status").GetBoolean());
        var tutorial = Manifest(id);
        var cloudId = tutorial.GetProperty("CloudId").GetString();
        Assert.NotEmpty(cloudId);
        // set only once the service lists the upload as pending
        Assert.Equal("Processing", tutorial.GetProperty("Status").GetString());
        Assert.Equal("Private", tutorial.GetProperty("Privacy").GetString());
        Assert.Equal(new[] { "ann@example.com", "bob@example.com" }, tutorial.GetProperty("SharedWith").EnumerateArray().Select(e => e.GetString()));
        // The package the host built in DocStore must reach the service byte for byte, stored
        // under the cloud id.
        Assert.Equal(File.ReadAllBytes(Path.Combine(host.DocStore, id + ".zip")), File.ReadAllBytes(Path.Combine(service.Store, cloudId + ".zip")));
    }

    [Fact]
    public void APackageOfExactlyTwoChunksIsPublished()
    {
        using var page = host.Connect();
        // On connecting, the page first receives the current settings; their raw text is kept to
        // be restored in finally.
        var settings = page.Next("OnUserSettingsChange").GetRawText();
        var id = page.CreateTutorial();
        // a video that does not compress and one that does, which together keep the tutorial's
        // size (and so its manifest): moving bytes from one to the other brings the package to 1 MiB
        var video = new byte[1026 * 1024];
        new Random(1).NextBytes(video);
        // blank is the count of bytes moved from step1 into step2 as zeros. The two files always
        // total 1026 KiB, but zeros compress away, so each moved byte shrinks the package by about
        // one byte.
        var blank = 0L;
        // listing my tutorials after each share lets the service finish processing the upload
        SaveSettings(page, settings, "\"type\":[]", "\"type\":[1]");
        try
        {
            // The search stops after 10 tries, or when blank leaves the video's range, as it can
            // if a correction goes too far either way.
            for (var tries = 0; tries < 10 && blank >= 0 && blank < video.Length; tries++)
            {
                File.WriteAllBytes(Path.Combine(host.Tutorials, id, "Video", "step1.mp4"), video.Skip((int)blank).ToArray());
                File.WriteAllBytes(Path.Combine(host.Tutorials, id, "Video", "step2.mp4"), new byte[blank]);
                // edited: sharing publishes it again, under its cloud id
                page.Command("UpdateTutorial", File.ReadAllText(Path.Combine(host.Tutorials, id + ".json")));
                page.Command("ShareTutorial", Share("", id, "Public"));
                var status = page.Next("OnShareTutorialChange").GetProperty("status").GetBoolean();
                var size = new FileInfo(Path.Combine(host.DocStore, id + ".zip")).Length;
                // 1 MiB exactly is the case under test, and the share must still report success
                // there.
                if (size == 1024 * 1024)
                {
                    Assert.True(status);
                    return;
                }
                // Moves the excess out of the random data. If the package came to 1,049,600 bytes,
                // blank grows by 1,024 and the next try should land near 1 MiB.
                blank += size - 1024 * 1024;
            }
            Assert.Fail("the package never came to 1 MiB");
        }
        finally
        {
            page.Command("SaveUserSettings", settings);
        }
    }

    [Fact]
    public void TheSharedWithListIsReadFromTheServiceAndKeptInTheLocalTutorial()
    {
        using var page = host.Connect();
        var (id, cloudId) = Published(page, "Private", "ann@example.com");
        var file = Path.Combine(host.Tutorials, id + ".json");
        // Empties SharedWith in the local manifest, so a list seen afterwards can only come from
        // the service. The text match relies on the manifest's compact JSON.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"SharedWith\":[\"ann@example.com\"]", "\"SharedWith\":[]"));

        page.Command("GetSharedList", Json(cloudId));

        var list = page.Next("OnGetSharedListFinished");
        Assert.Equal(cloudId, list.GetProperty("id").GetString());
        Assert.Equal("ann@example.com", list.GetProperty("sharedList").EnumerateArray().Single().GetString());
        // The job also writes the list it read back into the local manifest.
        Assert.Equal("ann@example.com", Manifest(id).GetProperty("SharedWith").EnumerateArray().Single().GetString());

        // the privacy as the page may send it, in lower case
        var (_, lowerCaseCloudId) = Published(page, "private", "bob@example.com");
        page.Command("GetSharedList", Json(lowerCaseCloudId));
        Assert.Equal("bob@example.com", page.Next("OnGetSharedListFinished").GetProperty("sharedList").EnumerateArray().Single().GetString());
    }

    [Fact]
    public void MyTutorialsListsThePageOfPublishedOnesWithTheOwnLocalOnesMerged()
    {
        using var page = host.Connect();
        var settings = page.Next("OnUserSettingsChange").GetRawText();
        var unpublished = page.CreateTutorial();
        var (id, cloudId) = Published(page, "Private", "ann@example.com");
        try
        {
            // one a page, the most recent first
            SaveSettings(page, settings, "\"type\":[]", "\"type\":[1]", "\"resultsPerPage\":90", "\"resultsPerPage\":1", "\"sortBy\":\"Title\"", "\"sortBy\":\"Most Recent\"");

            // Saving the settings triggers a fetch, answered with OnFetchTutorialsChange.
            var listed = page.Next("OnFetchTutorialsChange");
            Assert.Equal("true", listed.GetProperty("requiresProcessing").GetString());
            // The list arrives as a JSON string inside the event, so it is parsed a second time.
            var metadata = JsonDocument.Parse(listed.GetProperty("metadata").GetString()).RootElement.GetProperty("GTShortMetadataList").EnumerateArray().ToList();
            var cloud = metadata[0];
            Assert.Equal(cloudId, cloud.GetProperty("Id").GetString());
            Assert.Equal(id, cloud.GetProperty("ClientID").GetString());
            Assert.Equal("Published", cloud.GetProperty("Status").GetString());
            Assert.Equal("Downloaded", cloud.GetProperty("Installed").GetString());
            Assert.Equal(1, cloud.GetProperty("SharedWith").GetInt32());
            // The unpublished local tutorial is merged in with an empty cloud Id.
            Assert.Contains(metadata, t => t.GetProperty("ClientID").GetString() == unpublished && t.GetProperty("Id").GetString() == "");
            // The published tutorial appears once, as the cloud entry, and not again as a local
            // one.
            Assert.DoesNotContain(metadata.Skip(1), t => t.GetProperty("ClientID").GetString() == id);
            Assert.Equal("Published", Manifest(id).GetProperty("Status").GetString());
        }
        finally
        {
            page.Command("SaveUserSettings", settings);
        }
    }

    [Fact]
    public void ASearchListsTheCommunityTutorialsThatHoldItsWords()
    {
        using var page = host.Connect();
        var settings = page.Next("OnUserSettingsChange").GetRawText();
        var (_, cloudId) = Published(page, "Public");
        JsonElement[] Search(string text)
        {
            // Changing the search text, with page 1, triggers a fetch whose result the local
            // function returns.
            page.Command("SaveUserParams", Json(new { SearchText = text, Page = 1 }));
            var metadata = page.Next("OnFetchTutorialsChange").GetProperty("metadata").GetString();
            return JsonDocument.Parse(metadata).RootElement.GetProperty("GTShortMetadataList").EnumerateArray().ToArray();
        }
        SaveSettings(page, settings, "\"type\":[]", "\"type\":[2]");
        // Takes the fetch that the settings save triggers, so each search reads its own result.
        page.Next("OnFetchTutorialsChange");
        try
        {
            Assert.Contains(Search("tutorial name"), t => t.GetProperty("Id").GetString() == cloudId);
            // a character that the query reserves: "R" alone would match
            Assert.DoesNotContain(Search("R&D"), t => t.GetProperty("Id").GetString() == cloudId);
        }
        finally
        {
            // The search text is cleared before the settings are restored, so the shared host is
            // left with no search.
            page.Command("SaveUserParams", Json(new { SearchText = "", Page = 1 }));
            page.Command("SaveUserSettings", settings);
        }
    }

    [Fact]
    public void ACloudTutorialsProgressIsTheShareOfItsStepsDone()
    {
        using var page = host.Connect();
        var settings = page.Next("OnUserSettingsChange").GetRawText();
        var (id, cloudId) = Published(page);
        var tutorial = JsonSerializer.Deserialize<DataContracts.Tutorial>(Manifest(id).GetRawText());
        // With step 0 listed twice the tutorial has two steps, so completing step 1 gives 1 of 2,
        // a progress of 0.5.
        tutorial.Steps = new[] { tutorial.Steps[0], tutorial.Steps[0] };
        page.Command("UpdateTutorial", Json(tutorial));
        SaveSettings(page, settings, "\"type\":[]", "\"type\":[1]");
        try
        {
            // Takes the fetch triggered by the settings save, so the fetch read below follows the
            // completed step.
            page.Next("OnFetchTutorialsChange");
            page.Command("CompleteTutorialStep", Json(new { TutorialId = id, ProductLine = "INVNTOR", Release = "2025", LangCode = "ENU", StepNumber = 1 }));

            page.Command("FetchTutorials");

            var metadata = JsonDocument.Parse(page.Next("OnFetchTutorialsChange").GetProperty("metadata").GetString()).RootElement.GetProperty("GTShortMetadataList");
            Assert.Equal(0.5, metadata.EnumerateArray().Single(t => t.GetProperty("Id").GetString() == cloudId).GetProperty("TutorialProgress").GetDouble());
        }
        finally
        {
            page.Command("SaveUserSettings", settings);
        }
    }

    [Fact]
    public void DownloadUnpacksThePublishedTutorialUnderItsOwnId()
    {
        using var page = host.Connect();
        var (id, cloudId) = Published(page, "Public");
        // Removing only the local copy means the download must rebuild it.
        page.Command("DeleteTutorial", Json(new { Upi_line = "INVNTOR", Upi_release = "2025", Language = "ENU", ClientId = id, Type = "local" }));
        Assert.False(File.Exists(Path.Combine(host.Tutorials, id + ".json")));

        page.Command("DownloadTutorial", Download(cloudId));

        Assert.Equal("True", page.Next("OnDownloadTutorialFinished").GetProperty("metadata").GetString());
        var tutorial = Manifest(id);
        Assert.Equal(cloudId, tutorial.GetProperty("CloudId").GetString());
        Assert.Equal("Enter tutorial name", tutorial.GetProperty("Name").GetString());
        Assert.True(File.Exists(Path.Combine(host.Tutorials, id, "Thumbnail.png")));
        // The package is unpacked under the local id: no loose manifest.json stays in the folder,
        // and no folder is made under the cloud id.
        Assert.False(File.Exists(Path.Combine(host.Tutorials, id, "manifest.json")));
        Assert.False(Directory.Exists(Path.Combine(host.Tutorials, cloudId)));
    }

    [Fact]
    public void DeleteFromTheServiceRemovesThePublishedCopyAndKeepsTheLocalOne()
    {
        using var page = host.Connect();
        var (id, cloudId) = Published(page);

        // Type "cloud" removes the service's copy by its cloud id; the local manifest must
        // survive.
        page.Command("DeleteTutorial", Json(new { Upi_line = "INVNTOR", Upi_release = "2025", Language = "ENU", Id = cloudId, ClientId = id, Type = "cloud" }));

        Assert.Equal("True", page.Next("OnDeleteTutorialChange").GetProperty("metadata").GetString());
        Assert.False(File.Exists(Path.Combine(service.Store, cloudId + ".zip")));
        Assert.True(File.Exists(Path.Combine(host.Tutorials, id + ".json")));
        // With the service's copy gone, a download of the same cloud id answers "False".
        page.Command("DownloadTutorial", Download(cloudId));
        Assert.Equal("False", page.Next("OnDownloadTutorialFinished").GetProperty("metadata").GetString());
    }

    [Fact]
    public void UnsharingDeletesThePublishedCopyAndLeavesTheLocalOneUnpublished()
    {
        using var page = host.Connect();
        var (id, cloudId) = Published(page, "Private", "ann@example.com");

        page.Command("UnShareTutorial", Share(cloudId, id, "Private"));

        var unshared = page.Next("OnShareTutorialChange");
        Assert.False(unshared.GetProperty("isShare").GetBoolean());
        Assert.True(unshared.GetProperty("status").GetBoolean());
        Assert.False(File.Exists(Path.Combine(service.Store, cloudId + ".zip")));
        var tutorial = Manifest(id);
        // Unsharing turns the manifest back into an unpublished one: empty cloud id, "Not
        // Published" status and an empty shared-with list.
        Assert.Equal("", tutorial.GetProperty("CloudId").GetString());
        Assert.Equal("Not Published", tutorial.GetProperty("Status").GetString());
        Assert.Equal(0, tutorial.GetProperty("SharedWith").GetArrayLength());
    }

    [Fact]
    public void WhenTheServiceIsDownTheJobsAnswerWithoutIt()
    {
        using var page = host.Connect();
        var settings = page.Next("OnUserSettingsChange").GetRawText();
        var own = page.CreateTutorial();
        // FreePort stops its listener before returning, so nothing listens at this address and
        // every call to the service fails.
        System.Environment.SetEnvironmentVariable("_GUIDEDTUTORIALS_SERVICE", $"http://127.0.0.1:{ServiceStandIn.FreePort()}");
        try
        {
            SaveSettings(page, settings, "\"type\":[]", "\"type\":[1]");
            var metadata = JsonDocument.Parse(page.Next("OnFetchTutorialsChange").GetProperty("metadata").GetString()).RootElement;
            // Without the service the list still holds the user's own local tutorial.
            Assert.Contains(metadata.GetProperty("GTShortMetadataList").EnumerateArray(), t => t.GetProperty("ClientID").GetString() == own);

            page.Command("DownloadTutorial", Download("0123456789abcdef"));
            Assert.Equal("False", page.Next("OnDownloadTutorialFinished").GetProperty("metadata").GetString());

            page.Command("ShareTutorial", Share("", own, "Public"));
            // A share that cannot reach the service reports status false.
            Assert.False(page.Next("OnShareTutorialChange").GetProperty("status").GetBoolean());

            page.Command("GetSharedList", Json("0123456789abcdef"));
            // An unreachable service gives an empty shared-with list.
            Assert.Equal(0, page.Next("OnGetSharedListFinished").GetProperty("sharedList").GetArrayLength());
        }
        finally
        {
            // The address is restored before the settings, so the fetch that the settings save
            // triggers reaches the running service.
            System.Environment.SetEnvironmentVariable("_GUIDEDTUTORIALS_SERVICE", service.Service.Address);
            page.Command("SaveUserSettings", settings);
        }
    }
}
