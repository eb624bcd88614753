/*
 * Drives the tutorial add-in through the shared TutorialHost. Each test connects a page to the
 * local bridge, sends commands with JSON arguments and waits for packets by event name with Next.
 * New tutorials land in the host's tutorials folder, which the doc store addresses as
 * /INVNTOR/2025/ENU. A settings file named after the current user account holds the user's
 * settings and the progress of each tutorial. All tests are in the "host" collection, so xUnit
 * gives them one host and does not run them in parallel. That makes the settings file and the
 * sketch options shared state between tests.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using Inventor.InMemory;
using Xunit;
using static InteractiveTutorial.Tests.TutorialHost;

namespace InteractiveTutorial.Tests;

/// <summary>
/// The local jobs: a page sends its commands to the bridge, which calls MessageHandler.OnCommand,
/// and reads what the add-in sends back.
/// </summary>
[Collection("host")]
public class MessageHandlerTests
{
    /// <summary>
    /// The collection's single host, injected by xUnit into every test class instance.
    /// </summary>
    private readonly TutorialHost host;

    public MessageHandlerTests(TutorialHost host) => this.host = host;

    /// <summary>
    /// Builds the metadata a gallery page sends to identify a tutorial: client id, product line,
    /// release and the language's display name.
    /// </summary>
    private static string Meta(string id, string language = "English") =>
        Json(new { ClientID = id, Upi_line = "INVNTOR", Upi_release = "2025", Language = language });

    /// <summary>
    /// Builds a progress record for a tutorial, with language code ENU. StepNumber is 0 unless a
    /// step is given.
    /// </summary>
    private static string Progress(string id, int step = 0) =>
        Json(new { TutorialId = id, ProductLine = "INVNTOR", Release = "2025", LangCode = "ENU", StepNumber = step });

    /// <summary>
    /// Reads a tutorial's manifest, the file named after its id in the tutorials folder.
    /// </summary>
    private string Manifest(string id) => File.ReadAllText(Path.Combine(host.Tutorials, id + ".json"));

    [Fact]
    public void ConnectingSendsTheLocaleTheUserSettingsAndTheUserParams()
    {
        // Connecting alone makes the add-in send the locale, the user settings and the user
        // params, without any command.
        using var page = host.Connect();

        Assert.Equal("en-US", page.Next("OnLocaleChange").GetProperty("localeCode").GetString());
        var settings = page.Next("OnUserSettingsChange");
        Assert.Equal(host.Tutorials, settings.GetProperty("DocstorePath").GetString());
        // 90 results per page is the value on connect, and the connection has written the per-user
        // settings file.
        Assert.Equal(90, settings.GetProperty("PersistedSettings").GetProperty("resultsPerPage").GetInt32());
        Assert.True(File.Exists(Path.Combine(host.Tutorials, System.Environment.UserName + ".json")));
        Assert.Equal(1, page.Next("OnUserParamsChange").GetProperty("Page").GetInt32());
    }

    [Fact]
    public void CreateWritesTheTutorialWithThePlaceholderNameAndOpensTheEditor()
    {
        using var page = host.Connect();

        // The argument is a JSON string holding the language code.
        page.Command("CreateTutorial", "\"ENU\"");

        // Creating sends the main pane to the learning page and the side pane to the editor, with
        // the new tutorial's id as the last query parameter.
        var gallery = page.Next("NavigateMainPane").GetProperty("data");
        Assert.Equal($"http://127.0.0.1:{host.Port}/GuidedTutorials/TutorialLearningPage", gallery.GetProperty("dest").GetString());
        var editor = page.Next("NavigateSidePane").GetProperty("data").GetProperty("dest").GetString();
        Assert.StartsWith($"http://127.0.0.1:{host.Port}/GuidedTutorials/TutorialEditor?product=INVNTOR&release=2025&language=English&id=", editor);
        // The id is everything after the four characters of "&id=".
        var id = editor.Substring(editor.IndexOf("&id=") + 4);
        var tutorial = JsonDocument.Parse(Manifest(id)).RootElement;
        Assert.Equal("Enter tutorial name", tutorial.GetProperty("Name").GetString());
        Assert.Equal("ENU", tutorial.GetProperty("Lang").GetString());
        Assert.True(File.Exists(Path.Combine(host.Tutorials, id, "Thumbnail.png")));
        Assert.True(Directory.Exists(Path.Combine(host.Tutorials, id, "TutorialModelPath")));
        // the bridge serves the doc store: the thumbnail's path is its address
        var thumbnail = $"http://127.0.0.1:{host.Port}" + tutorial.GetProperty("Thumbnail").GetString();
        using var client = new WebClient();
        // The bytes served at the thumbnail's address match the file on disk, and the editor
        // address answers the page the host serves.
        Assert.Equal(File.ReadAllBytes(Path.Combine(host.Tutorials, id, "Thumbnail.png")), client.DownloadData(thumbnail));
        Assert.Equal("<html>tutorials</html>", client.DownloadString(editor));
    }

    [Fact]
    public void EditAndGetFindTheTutorialByItsMetadata()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();

        // EditTutorial and GetTutorial both locate the tutorial from the metadata Meta builds:
        // client id, product line, release and language name.
        page.Command("EditTutorial", Meta(id));
        Assert.EndsWith("&language=English&id=" + id, page.Next("NavigateSidePane").GetProperty("data").GetProperty("dest").GetString());

        page.Command("GetTutorial", Meta(id));
        var tutorial = page.Next("OnGetTutorialFinished");
        Assert.Equal(id, tutorial.GetProperty("Id").GetString());
        // A newly created tutorial has exactly one step.
        Assert.Equal(1, tutorial.GetProperty("Steps").GetArrayLength());
    }

    [Fact]
    public void DuplicateCopiesTheTutorialIntoTheNewLanguageUnderANewId()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();

        // tutorialMetaData is sent as a nested JSON object rather than as a string. The new
        // language is given as the code DEU.
        page.Command("DuplicateTutorial", Json(new { tutorialMetaData = JsonDocument.Parse(Meta(id)).RootElement, dupLangCode = "DEU", nameSuffix = " (copy)" }));

        var editor = page.Next("NavigateSidePane").GetProperty("data").GetProperty("dest").GetString();
        // The editor opens on the copy in German. The copy lives in the DEU folder under a new id,
        // its name gets the suffix and its thumbnail path points to its own folder, while the
        // original manifest stays.
        Assert.Contains("&language=German&id=", editor);
        var copyId = editor.Substring(editor.IndexOf("&id=") + 4);
        Assert.NotEqual(id, copyId);
        var german = Path.Combine(host.DocStore, "INVNTOR", "2025", "DEU");
        var copy = JsonDocument.Parse(File.ReadAllText(Path.Combine(german, copyId + ".json"))).RootElement;
        Assert.Equal("Enter tutorial name (copy)", copy.GetProperty("Name").GetString());
        Assert.Equal($"/INVNTOR/2025/DEU/{copyId}/Thumbnail.png", copy.GetProperty("Thumbnail").GetString());
        Assert.True(File.Exists(Path.Combine(german, copyId, "Thumbnail.png")));
        Assert.True(File.Exists(Path.Combine(host.Tutorials, id + ".json")));
    }

    [Fact]
    public void ProgressKeepsCompletedStepsOnceInTheirOrderUntilRestarted()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();

        page.Command("CompleteTutorialStep", Progress(id, 2));
        // Completing a step answers the string "True" in metadata.
        Assert.Equal("True", page.Next("OnCompleteTutorialStepFinished").GetProperty("metadata").GetString());
        page.Command("CompleteTutorialStep", Progress(id, 1));
        page.Command("CompleteTutorialStep", Progress(id, 2));
        page.Command("GetTutorialProgress", Progress(id));
        var steps = page.Next("OnGetTutorialProgressFinished").GetProperty("CompletedSteps");
        // Steps 2, 1 and 2 are completed in that order and give [2, 1]. The repeated step is not
        // added again, and steps keep the order of their first completion.
        Assert.Equal(new[] { 2, 1 }, steps.EnumerateArray().Select(step => step.GetInt32()));

        page.Command("RestartTutorial", Progress(id));
        // A restart answers "True" and clears the completed steps.
        Assert.Equal("True", page.Next("OnRestartTutorialFinished").GetProperty("metadata").GetString());
        page.Command("GetTutorialProgress", Progress(id));
        Assert.Equal(0, page.Next("OnGetTutorialProgressFinished").GetProperty("CompletedSteps").GetArrayLength());

        // a tutorial never started gets no progress from a restart
        page.Command("RestartTutorial", Progress("NEVERSTARTED"));
        // The settings file is read directly. The restarted tutorial appears in it, while a
        // restart of a tutorial with no progress adds nothing.
        var settings = File.ReadAllText(Path.Combine(host.Tutorials, System.Environment.UserName + ".json"));
        Assert.Contains(id, settings);
        Assert.DoesNotContain("NEVERSTARTED", settings);
    }

    [Fact]
    public void FetchListsTheInstalledTutorialsOfOthersWithTheirProgress()
    {
        using var page = host.Connect();
        var own = page.CreateTutorial();
        // Another creator's tutorial with an empty CloudId and two steps is written to the folder.
        // One of its steps is completed before the listing is fetched.
        File.WriteAllText(Path.Combine(host.Tutorials, "INSTALLED1.json"), Json(new
        {
            Id = "INSTALLED1", Name = "Bracket", CloudId = "", CreatorName = "someone else", Product = "INVNTOR", Release = "2025", Lang = "ENU",
            Steps = new[] { new { StepNo = 1, StepProps = new { } }, new { StepNo = 2, StepProps = new { } } },
        }));
        page.Command("CompleteTutorialStep", Progress("INSTALLED1", 1));

        page.Command("FetchTutorials");

        var listed = page.Next("OnFetchTutorialsChange");
        // The listing's metadata is a JSON string that has to be parsed again. It holds
        // GTShortMetadataList.
        var metadata = JsonDocument.Parse(listed.GetProperty("metadata").GetString()).RootElement.GetProperty("GTShortMetadataList");
        var installed = metadata.EnumerateArray().Single(t => t.GetProperty("ClientID").GetString() == "INSTALLED1");
        Assert.Equal("Bracket", installed.GetProperty("Title").GetString());
        Assert.Equal("English", installed.GetProperty("Language").GetString());
        // One of two steps completed gives a progress of 0.5. The language code ENU is listed as
        // English.
        Assert.Equal(0.5, installed.GetProperty("TutorialProgress").GetDouble());
        // The tutorial this test created is left out of the list, while INSTALLED1 of another
        // creator is in it.
        Assert.DoesNotContain(metadata.EnumerateArray(), t => t.GetProperty("ClientID").GetString() == own);
    }

    [Fact]
    public void PlayOpensThePlayerAndReturningShowsTheHomePage()
    {
        using var page = host.Connect();

        // Playing needs only the metadata. The player's address is built from it even for an id
        // with no tutorial file.
        page.Command("PlayTutorial", Meta("T1"));
        var player = page.Next("NavigateSidePane").GetProperty("data");
        Assert.Equal($"http://127.0.0.1:{host.Port}/GuidedTutorials/TutorialPlayer?product=INVNTOR&release=2025&language=English&id=T1", player.GetProperty("dest").GetString());

        // Returning sends the main pane to the home page, with "player" as the source.
        page.Command("ReturnToGallery");
        var home = page.Next("NavigateMainPane").GetProperty("data");
        Assert.Equal("player", home.GetProperty("source").GetString());
        Assert.Equal($"http://127.0.0.1:{host.Port}/GuidedTutorials/Home", home.GetProperty("dest").GetString());
    }

    [Fact]
    public void ActivatingASketchEditsThePlanarOrElseThe3DSketchOfTheActivePart()
    {
        using var page = host.Connect();
        page.CreateTutorial();
        // A part with two planar sketches is opened, and the commands then act on it.
        var part = host.Open("Planar.ipt", "{ \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Sketch1\" }, { \"Name\": \"Sketch2\" } ] } }");

        page.Command("LoadActiveSketch", "\"Sketch2\"");
        // The named planar sketch becomes the application's edit object.
        Assert.Equal("Sketch2", ((Sketch)host.Application.ActiveEditObject).Name);

        var part3D = host.Open("Only3D.ipt", "{ \"ComponentDefinition\": { \"Sketches3D\": [ { \"Name\": \"3D Sketch1\" } ] } }");
        // This part has no planar sketch of that name, so its 3D sketch of that name is edited.
        page.Command("LoadActiveSketch", "\"3D Sketch1\"");
        Assert.IsType<Sketch3D>(host.Application.ActiveEditObject);

        // only a part's sketches are edited
        host.Open("Assembly.iam", "{ }");
        // With an assembly opened last, no sketch is edited. The part stays in edit of Sketch2.
        page.Command("LoadActiveSketch", "\"Sketch1\"");
        Assert.Null(host.Application.ActiveEditObject);
        Assert.Equal("Sketch2", ((Sketch)part.ActiveEditObject).Name);
    }

    [Fact]
    public void A3DSketchIsEditedInAPartThatAlsoHasPlanarSketches()
    {
        using var page = host.Connect();
        page.CreateTutorial();
        host.Open("Mixed.ipt", "{ \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Sketch1\" }, { \"Name\": \"Sketch2\" } ], \"Sketches3D\": [ { \"Name\": \"3D Sketch1\" } ] } }");

        page.Command("LoadActiveSketch", "\"3D Sketch1\"");

        // A 3D sketch name is found even in a part that also has planar sketches.
        Assert.Equal("3D Sketch1", ((Sketch3D)host.Application.ActiveEditObject).Name);
    }

    [Fact]
    public void WithParallelViewTheSketchIsSelectedAndLookedAtOnce()
    {
        using var page = host.Connect();
        page.CreateTutorial();
        host.Open("Parallel.ipt", "{ \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Sketch1\" } ] } }");
        // Executions of the Look At command are counted through its OnExecute event.
        var lookAt = (ButtonDefinition)host.Application.CommandManager.ControlDefinitions["AppLookAtCmd"];
        var lookedAt = 0;
        void OnLookAt(Inventor.NameValueMap context) => lookedAt++;
        lookAt.OnExecute += OnLookAt;
        // The option is set only inside try and reset in finally, since later tests share this
        // host's sketch options.
        host.Application.SketchOptions.ParallelViewOnSketchCreationInPart = true;
        try
        {
            page.Command("LoadActiveSketch", "\"Sketch1\"");
            // The same sketch is loaded twice, yet Look At runs only once. The edited sketch is
            // also the selected object.
            page.Command("LoadActiveSketch", "\"Sketch1\"");
        }
        finally
        {
            host.Application.SketchOptions.ParallelViewOnSketchCreationInPart = false;
            lookAt.OnExecute -= OnLookAt;
        }

        Assert.Same(host.Application.ActiveEditObject, ((CommandManager)host.Application.CommandManager).SelectedObject);
        Assert.Equal(1, lookedAt);
    }

    [Fact]
    public void CapturedActiveDocumentBecomesTheStepModelThatPlayingLoads()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();
        host.Open("Captured.ipt", "{ \"ModelStateName\": \"[Primary]\", \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Sketch1\" } ] } }");

        // Capturing the active document for step 1 stores the model under folder 0.
        page.Command("CopyActiveDocument", Json(new { TutorialId = id, StepNo = 1 }));

        // The path is a doc-store address. The file is renamed TutorialFile with its extension
        // kept, and the model state name is appended in angle brackets.
        var modelPath = $"/INVNTOR/2025/ENU/{id}/TutorialModelPath/0/TutorialFile.ipt<[Primary]>";
        Assert.Equal(modelPath, page.Next("OnCaptureModelDataEvent").GetProperty("TutorialModelPath").GetString());
        var copied = Path.Combine(host.Tutorials, id, "TutorialModelPath", "0", "TutorialFile.ipt");
        Assert.True(File.Exists(copied));
        // The same path is written into the first step's StepProps in the manifest.
        Assert.Equal(modelPath, JsonDocument.Parse(Manifest(id)).RootElement.GetProperty("Steps")[0].GetProperty("StepProps").GetProperty("TutorialModelPath").GetString());

        // playing: the step's model is opened, and its sketch is edited even when another part is active
        page.Command("PlayTutorial", Meta(id));
        // Loading the step with that path opens the copied file, which becomes the active
        // document.
        page.Command("LoadTutorialStep", Json(new { propVal = modelPath, isImport = false }));
        var stepDocument = (Document)host.Application.ActiveDocument;
        Assert.Equal(copied, stepDocument.FullFileName);
        // Another part is opened after the step document. The sketch of the step document is
        // edited all the same, and the other part, now active, has no edit object.
        host.Open("Other.ipt", "{ \"ComponentDefinition\": { \"Sketches\": [ { \"Name\": \"Sketch1\" } ] } }");
        page.Command("LoadActiveSketch", "\"Sketch1\"");
        Assert.Equal("Sketch1", ((Sketch)stepDocument.ActiveEditObject).Name);
        Assert.Null(host.Application.ActiveEditObject);
    }

    [Fact]
    public void ACapturedAssemblyTakesItsPartsIntoTheSharedFiles()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();
        // Pin.ipt is written to the documents folder, and the assembly's occurrence refers to it
        // by file name.
        File.WriteAllText(Path.Combine(host.Documents, "Pin.ipt"), "{ }");
        host.Open("Hinge.iam", "{ \"ComponentDefinition\": { \"Occurrences\": [ { \"Name\": \"Pin:1\", \"File\": \"Pin.ipt\" } ] } }");

        page.Command("CopyActiveDocument", Json(new { TutorialId = id, StepNo = 1 }));

        page.Next("OnCaptureModelDataEvent");
        // The referenced part is copied into SharedFiles beside the numbered step folders.
        Assert.True(File.Exists(Path.Combine(host.Tutorials, id, "TutorialModelPath", "SharedFiles", "Pin.ipt")));
    }

    [Fact]
    public void DeleteRemovesALocalTutorialAndRefusesAnIdOutsideItsFolder()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();
        // A zip named after the id in the doc store's root is removed by the delete as well.
        File.WriteAllText(Path.Combine(host.DocStore, id + ".zip"), "");

        page.Command("DeleteTutorial", Json(new { Upi_line = "INVNTOR", Upi_release = "2025", Language = "ENU", ClientId = id, Type = "local" }));

        // The delete answers "True" and then sends a fresh listing.
        Assert.Equal("True", page.Next("OnDeleteTutorialChange").GetProperty("metadata").GetString());
        page.Next("OnFetchTutorialsChange");
        Assert.False(File.Exists(Path.Combine(host.Tutorials, id + ".json")));
        Assert.False(Directory.Exists(Path.Combine(host.Tutorials, id)));
        Assert.False(File.Exists(Path.Combine(host.DocStore, id + ".zip")));

        // "../ENU" from the tutorials folder points back to that folder itself. The delete answers
        // "False" and the folder remains.
        page.Command("DeleteTutorial", Json(new { Upi_line = "INVNTOR", Upi_release = "2025", Language = "ENU", ClientId = "../ENU", Type = "local" }));
        Assert.Equal("False", page.Next("OnDeleteTutorialChange").GetProperty("metadata").GetString());
        Assert.True(Directory.Exists(host.Tutorials));
    }

    [Fact]
    public void DeleteFindsTheTutorialByTheGallerysLanguageName()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();

        // The language is given as the gallery's display name "English" rather than the code ENU.
        page.Command("DeleteTutorial", Json(new { Upi_line = "INVNTOR", Upi_release = "2025", Language = "English", ClientId = id, Type = "local" }));

        Assert.Equal("True", page.Next("OnDeleteTutorialChange").GetProperty("metadata").GetString());
        Assert.False(File.Exists(Path.Combine(host.Tutorials, id + ".json")));
        Assert.False(Directory.Exists(Path.Combine(host.Tutorials, id)));
    }

    [Fact]
    public void UpdateRewritesTheTutorialAndEchoesIt()
    {
        using var page = host.Connect();
        var id = page.CreateTutorial();
        page.Command("GetTutorial", Meta(id));
        // The tutorial from the GetTutorial packet is read into the data contract, renamed, and
        // sent back whole.
        var tutorial = JsonSerializer.Deserialize<DataContracts.Tutorial>(page.Next("OnGetTutorialFinished").GetRawText());
        tutorial.Name = "Extrude a plate";

        page.Command("UpdateTutorial", Json(tutorial));

        // The handler echoes the updated tutorial and rewrites its manifest.
        Assert.Equal("Extrude a plate", page.Next("OnUpdateTutorialChange").GetProperty("Name").GetString());
        Assert.Equal("Extrude a plate", JsonDocument.Parse(Manifest(id)).RootElement.GetProperty("Name").GetString());
    }

    [Fact]
    public void SavedUserSettingsAndParamsAreSentBackWithTheListing()
    {
        using var page = host.Connect();
        // The raw settings packet from the connection, with resultsPerPage changed to 30, is sent
        // back as it is.
        var settings = page.Next("OnUserSettingsChange").GetRawText().Replace("\"resultsPerPage\":90", "\"resultsPerPage\":30");

        page.Command("SaveUserSettings", settings);

        // Saving settings answers the new settings, then a listing, and writes the value to the
        // per-user file.
        Assert.Equal(30, page.Next("OnUserSettingsChange").GetProperty("PersistedSettings").GetProperty("resultsPerPage").GetInt32());
        page.Next("OnFetchTutorialsChange");
        Assert.Contains("\"resultsPerPage\":30", File.ReadAllText(Path.Combine(host.Tutorials, System.Environment.UserName + ".json")));

        page.Command("SaveUserParams", Json(new { SearchText = "plate", Page = 1 }));
        Assert.Equal("plate", page.Next("OnUserParamsChange").GetProperty("SearchText").GetString());
        page.Next("OnFetchTutorialsChange");
        // resultsPerPage is put back to 90, the value the connect test expects, because the
        // settings file is shared by every test using the host.
        page.Command("SaveUserSettings", settings.Replace("\"resultsPerPage\":30", "\"resultsPerPage\":90"));
    }

    [Theory]
    [InlineData("ShowMarkers", "{\"data\":[{\"title\":\"h\",\"val\":\"Extrude\"}]}", "ShowMarkers", "Extrude")]
    [InlineData("ClearMarkers", "", "HideMarkers", null)]
    [InlineData("NavigateDialog", "{\"Destination\":\"http://127.0.0.1/help\"}", "NavigateDialog", "http://127.0.0.1/help")]
    [InlineData("BrowseForFile", "{\"TutorialId\":\"T1\",\"StepNo\":2}", "DatasetSelect", "\"StepNo\":2")]
    [InlineData("SaveTaskDocument", "{\"TutorialId\":\"T1\",\"StepNo\":2}", "SaveTaskDocument", "\"StepNo\":2")]
    [InlineData("StartHighlightCapture", "", "StartHighlightCapture", null)]
    [InlineData("CancelHighlightCapture", "", "CancelHighlightCapture", null)]
    [InlineData("LoadTaskForEdit", "\"T1\"", "LoadTaskForEdit", "T1")]
    [InlineData("CloseStep", "", "CloseStep", null)]
    public void EventsGoToTheHandlerUnderTheirEventNames(string commandId, string args, string lwsEvent, string data)
    {
        using var page = host.Connect();

        // Each command reaches the page as a packet whose LwsEvent names it. ClearMarkers arrives
        // as HideMarkers and BrowseForFile as DatasetSelect.
        page.Command(commandId, args);

        var packet = page.Next(lwsEvent);
        Assert.Equal(lwsEvent, packet.GetProperty("LwsEvent").GetString());
        // A null data value means that only the event name is checked.
        if (data != null)
            Assert.Contains(data, packet.GetProperty("data").GetRawText());
    }

    [Fact]
    public void TheActiveDocumentIsValidWhenASavedPartOrAssemblyAndSavingItAnswersItsName()
    {
        using var page = host.Connect();
        // An open drawing (.idw) is not a valid active document.
        host.Open("Sheet.idw", "{ }");
        page.Command("IsActiveDocumentValid");
        Assert.False(page.Next("OnActiveDocumentValid").GetProperty("IsValid").GetBoolean());
        var part = host.Open("Unsaved.ipt", "{ }");
        // A part with unsaved changes is not valid either.
        part.Dirty = true;
        page.Command("IsActiveDocumentValid");
        Assert.False(page.Next("OnActiveDocumentValid").GetProperty("IsValid").GetBoolean());

        page.Command("SaveActiveDocument");

        Assert.Equal(part.FullFileName, page.Next("OnActiveDocumentSaved").GetProperty("FullFileName").GetString());
        // Saving rewrites the part's file, so its text is no longer the "{ }" it was opened from.
        Assert.NotEqual("{ }", File.ReadAllText(part.FullFileName));
        page.Command("IsActiveDocumentValid");
        Assert.True(page.Next("OnActiveDocumentValid").GetProperty("IsValid").GetBoolean());
    }

    [Fact]
    public void AnAppDialogGetsTheAppsAddressAndClosingTheDialogIsAnnounced()
    {
        using var page = host.Connect();

        // The destination "Home" is turned into the full address of the home page on the bridge.
        page.Command("NavigateAppDialog", Json(new { Destination = "Home" }));
        Assert.Equal($"http://127.0.0.1:{host.Port}/GuidedTutorials/Home", page.Next("NavigateDialog").GetProperty("data").GetProperty("Destination").GetString());

        page.Command("CloseWebDialog");
        // Closing the web dialog is announced to the page as OnWebDialogClosed.
        page.Next("OnWebDialogClosed");
    }
}
