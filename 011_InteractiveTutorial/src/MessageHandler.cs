/*
 * Routes requests from the tutorial web UI into the add-in and replies through the app bridge.
 * OnCommand switches on a command id, deserializes the JSON args into a contract type, and then
 * takes one of two paths. Either it calls the document store or a command object and answers with
 * a payload through AppBridgeManager.SendMessage, or it wraps the data in a packet tagged with an
 * LwsEvent string and passes it to the TutorialEventsHandler. Most state is read from and written
 * to the InteractiveTutorialServer.Instance singleton, mainly UserParams and DocStore.
 * SendTutorialMetadata rebuilds its query from that state, so the save cases store new values
 * before they call it.
 */
using AddinNETFramework;
using Inventor;
using InteractiveTutorial.Commands;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.EventPayloads;
using InteractiveTutorial.Utility;
using System.Linq;
using WebAppBridge.Messaging;

namespace InteractiveTutorial
{
    /// <summary>
    /// Implements the three IMessageHandler callbacks: connection ready, raw message and command.
    /// Only OnConnectionReady and OnCommand do work beyond logging.
    /// </summary>
    internal class MessageHandler : IMessageHandler
    {
        /// <summary>
        /// Values for NavigatePaneData.Source. kGallery tags the navigations from the create, edit,
        /// duplicate and play cases, and kPlayer is used only by ReturnToGallery.
        /// </summary>
        public const string kGallery = "gallery";
        public const string kPlayer = "player";

        /// <summary>
        /// Receives every packet built in OnCommand. It also supplies the server used for GetAppUrl
        /// lookups, and the play-mode flag and playback helper that LoadActiveSketch uses to choose
        /// its document.
        /// </summary>
        internal readonly TutorialEventsHandler eventsHandler;

        /// <summary>
        /// The handler is stored without a null check, and almost every case dereferences it
        /// directly; only LoadTaskForEdit uses a null-conditional call.
        /// </summary>
        internal MessageHandler(TutorialEventsHandler eventsHandler)
        {
            this.eventsHandler = eventsHandler;
        }

        /// <summary>
        /// Sessions have been established and our UI is open.  This is our cue to reach out and send specific 
        /// context from our side of the api.
        /// </summary>
        public void OnConnectionReady() 
        {
            // The log line is the only output before the three preload messages are sent in order:
            // locale, then user settings, then user params.
            System.Console.WriteLine("Connection ready.");

            // Send the local and user settings on connection ready.  These are essentially our "preloads".  
            // We want them at our disposal before the UI requests them.
            SendLocale(InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetLanguage(false));
            // The user settings sent here come from a DocStore lookup keyed by product, version
            // and GetLanguage(true), whereas the locale above uses GetLanguage(false).
            SendUserSettings(InteractiveTutorialServer.Instance.AutodeskUser.UserName);
            // Sends whatever UserParams the singleton holds at connect time, which a later
            // SaveUserParams command replaces.
            SendUserParams();
        }

        /// <summary>
        /// Builds a new packet on every call. The create, edit and duplicate cases reuse the
        /// returned object: they handle it once as a main-pane navigation, then overwrite LwsEvent
        /// and DestUrl and handle it again, while Source stays kGallery.
        /// </summary>
        private NavigatePane CreateNavigationPane(string navEvent, string source, string url)
        {
            return new NavigatePane()
            {
                LwsEvent = navEvent,
                Data = new NavigatePaneData()
                {
                    Source = source,
                    DestUrl = url
                }
            };
        }

        /// <summary>
        /// Incoming messages are only logged; all routed work arrives through OnCommand.
        /// </summary>
        public void OnMessageReceived(WebAppBridge.Data.IMessage message)
        {
            System.Console.WriteLine($"Message received {message}");
        }

        /// <summary>
        /// Processes and routes messages coming from the UI framework to the appropriate commands
        /// </summary>
        /// <param name="commandId">Id of the command to process</param>
        /// <param name="args">JSON payload containing the data for the command to execute</param>
        public void OnCommand(string commandId, string args) 
        {
            System.Console.WriteLine("Command requested " + commandId);
            // Matching is on exact, case-sensitive command strings. An id with no case falls
            // through without any reply, so the console line above is the only trace.
            switch (commandId)
            {
                case "FetchTutorials":
                    // The args are ignored; the query is rebuilt from the stored UserParams and
                    // the persisted user settings.
                    SendTutorialMetadata();
                    break;
                case "DownloadTutorial":
                    // No download happens in the add-in. The parsed args are echoed back in the
                    // payload so the client performs the download itself.
                    DownloadTutorialParams downloadTutorialArgs = Json.Deserialize<DownloadTutorialParams>(args);
                    
                    // send payload to UI to trigger the download directly from the client
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnDownloadTutorialFinishedPayload(downloadTutorialArgs));
                    break;
                case "CreateTutorial":
                    // Navigate the main view back to gallery
                    string destinationHome = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialLearningPage");

                    NavigatePane navToHomePane = CreateNavigationPane("NavigateMainPane", kGallery, destinationHome);

                    eventsHandler.HandleEvent(navToHomePane);

                    // Call command to process args and create tutorial
                    string lang = Json.Deserialize<string>(args);

                    // A command constructed with null is used here only for CreateTutorialData.
                    // It gets no name, so the new tutorial is named with the placeholder.
                    CreateTutorial createCommand = new(null);
                    // A null result means only the gallery navigation above takes place and no
                    // editor is opened.
                    Tutorial createdTutorial = createCommand.CreateTutorialData(null);

                    if (createdTutorial != null)
                    {
                        // Load the tutorial editor for the new tutorial
                        string langString = LanguageDescriptions.GetDescription(createdTutorial.Lang);
                        // Fields are interpolated as-is. For example, Product P, Release 2, a
                        // language description D and Id 7 give
                        // "?product=P&release=2&language=D&id=7".
                        string urlParams = $"?product={createdTutorial.Product}&release={createdTutorial.Release}&language={langString}&id={createdTutorial.Id}";

                        // Retagging the same packet as a side-pane navigation leaves the main pane
                        // on the gallery and opens the editor beside it.
                        navToHomePane.LwsEvent = "NavigateSidePane";
                        navToHomePane.Data.DestUrl = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialEditor") + urlParams;

                        eventsHandler.HandleEvent(navToHomePane);
                    }

                    break;
                case "EditTutorial":
                    // Navigate the main view back to gallery
                    string destinationHomeForEdit = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialLearningPage");

                    NavigatePane navToHomePaneForEdit = CreateNavigationPane("NavigateMainPane", kGallery, destinationHomeForEdit);

                    eventsHandler.HandleEvent(navToHomePaneForEdit);

                    // Load the tutorial to edit
                    TutorialMetadata metadata = Json.Deserialize<TutorialMetadata>(args);
                    // The stored tutorial is looked up by the metadata the UI sent; if it is not
                    // found, the case ends after the gallery navigation.
                    Tutorial editableTutorial = InteractiveTutorialServer.Instance.DocStore.GetTutorial(metadata);

                    if ( editableTutorial != null)
                    {
                        // Load the tutorial editor for the tutorial
                        string langString = LanguageDescriptions.GetDescription(editableTutorial.Lang);
                        string urlParams = $"?product={editableTutorial.Product}&release={editableTutorial.Release}&language={langString}&id={editableTutorial.Id}";

                        navToHomePaneForEdit.LwsEvent = "NavigateSidePane";
                        navToHomePaneForEdit.Data.DestUrl = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialEditor") + urlParams;

                        eventsHandler.HandleEvent(navToHomePaneForEdit);
                    }

                    break;
                case "DuplicateTutorial":
                    // Navigate the main view back to gallery
                    string destinationHomeForDuplicate = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialLearningPage");

                    NavigatePane navToHomePaneForDuplicate = CreateNavigationPane("NavigateMainPane", kGallery, destinationHomeForDuplicate);

                    eventsHandler.HandleEvent(navToHomePaneForDuplicate);

                    // Call command to process args and duplicate tutorial
                    DuplicateTutorialMetaData dupMetadata = Json.Deserialize<DuplicateTutorialMetaData>(args);
                    // The duplicate request carries the source metadata together with the target
                    // language code and the suffix appended to the copy's name.
                    TutorialMetadata oldTutorialData = dupMetadata.TutorialMetadata;
                    string dupLangCode = dupMetadata.DupLangCode;
                    string nameSuffix = dupMetadata.NameSuffix;
                    // Without source metadata, or without a stored source tutorial, nothing is
                    // duplicated and only the gallery navigation has happened.
                    if (oldTutorialData != null)
                    {
                        Tutorial sourceTutorial = InteractiveTutorialServer.Instance.DocStore.GetTutorial(oldTutorialData);

                        if (sourceTutorial != null)
                        {
                           // The returned tutorial's fields build the editor URL in the same way
                           // as in the create and edit cases.
                           Tutorial duplicateTutorial = DuplicateTutorial.DuplicateTutorialData(sourceTutorial, dupLangCode, nameSuffix);

                            // Load the tutorial editor for the new tutorial
                            string langString = LanguageDescriptions.GetDescription(duplicateTutorial.Lang);
                            string urlParams = $"?product={duplicateTutorial.Product}&release={duplicateTutorial.Release}&language={langString}&id={duplicateTutorial.Id}";

                            navToHomePaneForDuplicate.LwsEvent = "NavigateSidePane";
                            navToHomePaneForDuplicate.Data.DestUrl = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialEditor") + urlParams;

                            eventsHandler.HandleEvent(navToHomePaneForDuplicate);
                        }
                    }

                    break;
                case "GetTutorial":
                    TutorialMetadata metaData = Json.Deserialize<TutorialMetadata>(args);
                    // The lookup result is sent back unchecked, so a tutorial that is not found
                    // reaches the UI as the payload's content.
                    Tutorial getTutorialData = InteractiveTutorialServer.Instance.DocStore.GetTutorial(metaData);

                    // send payload to UI with the requested tutorial
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnGetTutorialFinishedPayload(getTutorialData));
                    break;
                case "GetTutorialProgress":
                    GetTutorialProgressParams progressParams = Json.Deserialize<GetTutorialProgressParams>(args);
                    // Progress is keyed by the four values tutorial id, product line, release and
                    // language code; CompleteTutorialStep and RestartTutorial use the same four.
                    TutorialProgress getTutorialProgressData = InteractiveTutorialServer.Instance.DocStore.GetTutorialProgress(progressParams.TutorialId, progressParams.ProductLine, progressParams.Release, progressParams.LangCode);
                    
                    // Send payload to UI to provide tutorial progress data
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnGetTutorialProgressFinishedPayload( getTutorialProgressData ));
                    break;
                case "PlayTutorial":
                    TutorialMetadata playableTutorial = Json.Deserialize<TutorialMetadata>(args);
                   
                    // Load the tutorial player for the specified tutorial
                    string playerUrlParams = $"?product={playableTutorial.Upi_line}&release={playableTutorial.Upi_release}&language={playableTutorial.Language}&id={playableTutorial.ClientID}";

                    // Unlike create and edit, the player URL is built straight from the incoming
                    // metadata fields without a DocStore lookup. Only the side pane navigates; the
                    // main pane is left as it is.
                    string destinationPlayer = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("TutorialPlayer") + playerUrlParams; 

                    NavigatePane navToPlayerSidePane = CreateNavigationPane("NavigateSidePane", kGallery, destinationPlayer);

                    eventsHandler.HandleEvent(navToPlayerSidePane);

                    break;
                case "LoadTutorialStep":
                    // The non-generic overload returns object, hence the cast to LoadStepData
                    // before it becomes the packet's data.
                    LoadStepData stepToLoadData = (LoadStepData) Json.Deserialize( typeof(LoadStepData), args);
                    
                    LoadStep stepToLoad = new()
                    {
                        LwsEvent = "LoadStep",
                        Data = stepToLoadData
                    };

                    eventsHandler.HandleEvent(stepToLoad);

                    break;
                case "LoadActiveSketch":
                    {
                        // The extra braces scope these locals. Each break below leaves the switch
                        // silently when no suitable part or sketch is available, and a blank name
                        // skips everything.
                        string sketchToActivate = Json.Deserialize<string>(args);
                        if (!string.IsNullOrWhiteSpace(sketchToActivate))
                        {
                            // In play mode the sketch is looked for in the tutorial's own
                            // document; otherwise it is looked for in whatever document is active.
                            Document targetDocument = (eventsHandler.SidePanelModeIsPlay) ? eventsHandler.PlaybackApiHelper.GetTutorialDocument() : InteractiveTutorialServer.Instance.InventorApplication.ActiveDocument;

                            // The document type is checked before the cast, so assemblies and
                            // drawings exit here and the cast below only guards against an
                            // unexpected type.
                            if (targetDocument == null || targetDocument.DocumentType != DocumentTypeEnum.kPartDocumentObject )
                            {
                                break;
                            }

                            PartDocument part = targetDocument as PartDocument;

                            if (part == null)
                            {
                                break;
                            }

                            PartComponentDefinition componentDefinition = part.ComponentDefinition;

                            if (componentDefinition == null)
                            {
                                break;
                            }

                            ActivateSketch(componentDefinition, sketchToActivate);
                        }
                    }

                    break;
                case "CompleteTutorialStep":
                    CompleteTutorialStepParams completeStepParams = Json.Deserialize<CompleteTutorialStepParams>(args);
                    
                    // Save (persist) the step completion
                    InteractiveTutorialServer.Instance.DocStore.CompleteTutorialStep(completeStepParams.TutorialId, completeStepParams.ProductLine, completeStepParams.Release, completeStepParams.LangCode, completeStepParams.StepNumber);
                    
                    // send payload to UI to indicate saving the step is done so the UI state can update
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnCompleteTutorialStepFinishedPayload(true));
                    break;
                case "DeleteTutorial":
                    TutorialIdentifierMetaData meta = Json.Deserialize<TutorialIdentifierMetaData>(args);

                    // The identifier is echoed back to the UI in the payload, and the metadata
                    // refresh that follows sends the gallery a new listing.
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnDeleteTutorialFinishedPayload(meta));
                    SendTutorialMetadata();
                    break;
                case "UpdateTutorial":
                    Tutorial updatedTutorial = Json.Deserialize<Tutorial>(args);
                    // Without a body or an id there is nothing to update, and returning here skips
                    // the reply entirely.
                    if (updatedTutorial == null || updatedTutorial.Id == null )
                    {
                        return;
                    }

                    UpdateTutorial updateTutorial = new (updatedTutorial);
                    // The command persists the change; the deserialized object itself, not a
                    // reread copy, is what is sent back to the UI.
                    updateTutorial.UpdateTutorialData();

                    // send payload to UI with the updated tutorial
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnUpdateTutorialChangePayload(updatedTutorial));
                    break;
                case "SaveUserSettings":
                    UserSettings userSettings = Json.Deserialize<UserSettings>(args);

                    // Persist user settings
                    InteractiveTutorialServer.Instance.DocStore.SaveUserSettings(userSettings);
                    SendUserSettings(userSettings.Id);

                    // Send refreshed tutorial metadata based on new user settings
                    SendTutorialMetadata();
                    break;
                case "SaveUserParams":
                    UserParams userParams = Json.Deserialize<UserParams>(args);

                    // Keep user params
                    InteractiveTutorialServer.Instance.UserParams = userParams;
                    SendUserParams();

                    // Send refreshed tutorial metadata based on new user params
                    SendTutorialMetadata();
                    break;
                case "GetSharedList":
                    string getSharedListTId = Json.Deserialize<string>(args);
                    // A new permissions client is created for each request. The tutorial id is
                    // echoed in the payload so the UI can tell which tutorial the list belongs to.
                    GetTutorialPermissionsClient getTutorialPermissionsClient = new GetTutorialPermissionsClient();
                    SharedWithList getSharedListData = new SharedWithList()
                    {
                        Id = getSharedListTId,
                        SharedList = getTutorialPermissionsClient.GetSharedWith(getSharedListTId)
                    };

                    // send get shared list payload to set what a tutorial is shared with
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnGetSharedListPayload(getSharedListData));
                    break;
                case "ShareTutorial":
                    ShareTutorialMetaData shareMetaData = Json.Deserialize<ShareTutorialMetaData>(args);

                    // send share tutorial payload to share a tutorial
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnShareTutorialChangePayload(shareMetaData,"Authorize"));
                    SendTutorialMetadata();
                    break;
                case "UnShareTutorial":
                    ShareTutorialMetaData unShareMetaData = Json.Deserialize<ShareTutorialMetaData>(args);

                    // send share tutorial payload to un-share a tutorial
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnShareTutorialChangePayload(unShareMetaData,"Delete"));
                    SendTutorialMetadata();
                    break;
                case "ReturnToGallery":

                    // Unlike the other navigations, the target key is "Home" and the source is
                    // kPlayer.
                    string destinationGalleryUrl = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl("Home");

                    NavigatePane navToGalleryPane = CreateNavigationPane("NavigateMainPane", kPlayer, destinationGalleryUrl);

                    eventsHandler.HandleEvent(navToGalleryPane);

                    break;
                case "RestartTutorial":
                    RestartTutorialParams restartParams = Json.Deserialize<RestartTutorialParams>(args);

                    // Delete Progress file
                    InteractiveTutorialServer.Instance.DocStore.RestartTutorial(restartParams.TutorialId, restartParams.ProductLine, restartParams.Release, restartParams.LangCode);
                    
                    // send payload to UI to indicate removing the progress is done so the UI state can update
                    InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnRestartTutorialFinishedPayload(true));
                    break;
                case "ShowMarkers":
                    // The whole packet is deserialized from args, and LwsEvent is then forced to
                    // "ShowMarkers", so any event name in the JSON is overwritten.
                    ShowMarkers showMarkerData = (ShowMarkers) Json.Deserialize( typeof(ShowMarkers), args);
                    showMarkerData.LwsEvent = "ShowMarkers";
                    eventsHandler.HandleEvent(showMarkerData);
                    break;
                case "ClearMarkers":
                    PacketBase hideMarkerData = new()
                    {
                        LwsEvent = "HideMarkers"
                    };
                    // Hiding needs no data; the bare packet with its event name is enough for the
                    // handler.
                    eventsHandler.HandleEvent(hideMarkerData);
                    break;
                case "NavigateDialog":
                    NavigateDialogData dialogParams = Json.Deserialize<NavigateDialogData>(args);
                    NavigateDialog navigateDialog = new()
                    {
                        LwsEvent = "NavigateDialog",
                        Data = dialogParams
                    };
                    // Here Destination is passed through as received, whereas NavigateAppDialog
                    // first resolves it.
                    eventsHandler.HandleEvent(navigateDialog);
                    break;
                case "NavigateAppDialog":
                    NavigateDialogData appDialogParams = Json.Deserialize<NavigateDialogData>(args);

                    // In this case Destination arrives as an app key and is replaced in place by
                    // its resolved URL before the packet is built.
                    appDialogParams.Destination = eventsHandler.InteractiveTutorialServer.AppBridgeManager.GetAppUrl(appDialogParams.Destination);

                    NavigateDialog navigateAppDialog = new()
                    {
                        LwsEvent = "NavigateDialog",
                        Data = appDialogParams
                    };
                    eventsHandler.HandleEvent(navigateAppDialog);
                    break;
                case "IsActiveDocumentValid":
                    PacketBase packet = new()
                    {
                        LwsEvent = "IsActiveDocumentValid"
                    };
                    // No reply is sent from here; any answer about the active document has to come
                    // from the events handler.
                    eventsHandler.HandleEvent(packet);
                    break;
                case "CopyActiveDocument":
                    // Three cases share TutorialModelData and differ only in event name:
                    // CopyActiveDocument maps to "CaptureData", BrowseForFile to "DatasetSelect"
                    // and SaveTaskDocument keeps its own name.
                    TutorialModelData modelData = Json.Deserialize<TutorialModelData>(args);
                    TutorialPacketBase captureData = new()
                    {
                        LwsEvent = "CaptureData",
                        Data = modelData
                    };

                    eventsHandler.HandleEvent(captureData);
                    break;
                case "BrowseForFile":
                    TutorialModelData modelBrowseData = Json.Deserialize<TutorialModelData>(args);
                    TutorialPacketBase modelSelectData = new()
                    {
                        LwsEvent = "DatasetSelect",
                        Data = modelBrowseData
                    };

                    eventsHandler.HandleEvent(modelSelectData);                    
                    break;
                case "SaveTaskDocument":
                    TutorialModelData addModelData = Json.Deserialize<TutorialModelData>(args);
                    TutorialPacketBase addModelToTutorial = new()
                    {
                        LwsEvent = "SaveTaskDocument",
                        Data = addModelData
                    };

                    eventsHandler.HandleEvent(addModelToTutorial);
                    break;
                case "StartHighlightCapture":
                    PacketBase startHighlight = new()
                    {
                        LwsEvent = "StartHighlightCapture"
                    };

                    // The start and cancel cases carry no data; the event name alone tells the
                    // handler whether to begin or abandon capture.
                    eventsHandler.HandleEvent(startHighlight);
                    break;
                case "CancelHighlightCapture":
                    PacketBase cancelHighlight = new()
                    {
                        LwsEvent = "CancelHighlightCapture"
                    };

                    eventsHandler.HandleEvent(cancelHighlight);
                    break;
                case "CloseWebDialog":
                    // The dialog is closed directly on the server, without a packet going to the
                    // events handler.
                    InteractiveTutorialServer.Instance.WebDialog.CloseWebDialog();
                    break;
                case "LoadTaskForEdit":
                    // The args are passed on as the raw JSON string without being deserialized;
                    // parsing is left to the events handler.
                    StringData payload = new()
                    {
                        LwsEvent = "LoadTaskForEdit",
                        Data = args
                    };
                    eventsHandler?.HandleEvent(payload);
                    break;
                case "CloseStep":
                    PacketBase close = new()
                    {
                        LwsEvent = "CloseStep"
                        // no data
                    };

                    eventsHandler.HandleEvent(close);
                    break;
                case "SaveActiveDocument":
                    // The command id and the event name differ: "SaveActiveDocument" becomes
                    // "SaveActiveDocumentCommand".
                    PacketBase save = new()
                    {
                        LwsEvent = "SaveActiveDocumentCommand"
                        // no data
                    };

                    eventsHandler.HandleEvent(save);
                    break;
            }
        }

        /// <summary>
        /// Activate sketch for step to work on.
        /// </summary>
        /// <param name="compDef">part component definition holding the sketch</param>
        /// <param name="sketchToActivate">sketch name</param>
        private void ActivateSketch(PartComponentDefinition compDef, string sketchToActivate)
        {
            // The outer catch swallows every exception, so a failed activation sends nothing back
            // to the UI.
            try
            {
                Application app = InteractiveTutorialServer.Instance.InventorApplication;

                // Check if there is a PlanarSketch.
                if (compDef.Sketches.Count > 0)
                {
                    // A name that matches no planar sketch may throw rather than return null; it
                    // is then looked up among the 3D sketches.
                    PlanarSketch sketch = null;
                    try { sketch = compDef.Sketches[sketchToActivate]; } catch { }

                    if (sketch != null)
                    {
                        // The cast yields null when nothing or a non-planar object is being
                        // edited, which also leads to Edit being called.
                        var editObject = app.ActiveEditObject as PlanarSketch;


                        // if not already in edit sketch, put in edit sketch and ensure parallel view.
                        if (editObject == null || editObject != sketch)
                        {
                            // This command activates the in-canvas version of a sketch to work on in the session.
                            sketch.Edit();

                            // The sketch is selected first so that the look-at command, which runs
                            // only when the parallel-view option is set, has a target to orient
                            // to.
                            if (InteractiveTutorialServer.Instance.InventorApplication.SketchOptions.ParallelViewOnSketchCreationInPart == true)
                            {
                                InteractiveTutorialServer.Instance.InventorApplication.CommandManager.DoSelect(sketch);
                                ControlDefinition lookAtCommand = InteractiveTutorialServer.Instance.InventorApplication.CommandManager.ControlDefinitions["AppLookAtCmd"];
                                lookAtCommand?.Execute();
                            }
                        }
                        // Returning after a planar match keeps a same-named 3D sketch from being
                        // activated as well.
                        return;
                    }
                }

                // Check if there is a 3d sketch.
                if (compDef.Sketches3D.Count > 0)
                {
                    // This lookup has no inner try, so a missing name ends the method through the
                    // outer catch.
                    Sketch3D sketch = compDef.Sketches3D[sketchToActivate];

                    if (sketch != null)
                    {
                        var editObject = app.ActiveEditObject as Sketch3D;

                        // if not already in edit sketch, put in edit sketch.
                        if (editObject == null || editObject != sketch)
                        {
                            // Unlike planar sketches, no selection or look-at step follows for 3D
                            // sketches.
                            sketch.Edit();
                        }
                    }
                }
            }
            catch
            {
                // Couldn't locate or use sketch
            }
        }

        private void SendLocale(string code)
        {
            Locale payload = new()
            {
                localeCode = code
            };

            // The code is wrapped in a Locale object before sending.
            InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnLocaleChangePayload(payload));
        }

        private void SendUserSettings(string userName)
        {
            // The settings are read from the store using the product, version and language of the
            // running session.
            UserSettings data = InteractiveTutorialServer.Instance.DocStore.GetUserSettings(InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetProduct(), InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetVersion(), InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetLanguage(true));

            InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnUserSettingsChangePayload(data));
        }

        private void SendUserParams()
        {
            // Sends the current singleton value, which SaveUserParams has already replaced when
            // called from there.
            UserParams data = InteractiveTutorialServer.Instance.UserParams;

            InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnUserParamsChangePayload(data));
        }

        private void SendTutorialMetadata()
        {
            // A null search text becomes empty so that the Split below has a string to work on.
            string rawKeywords = InteractiveTutorialServer.Instance.UserParams.SearchText ?? "";

            UserSettings userSettings = InteractiveTutorialServer.Instance.DocStore.GetUserSettings(InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetProduct(), InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetVersion(), InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetLanguage(true));

            // For example, Page 1 becomes PageNumber 0, and the search text "hole pattern" becomes
            // the keywords "hole,pattern". Double spaces yield empty entries, so "a  b" becomes
            // "a,,b". Only the first persisted Type is used as Location, and it is the default
            // value when the list is empty.
            FetchTutorialsData data = new()
            {
                PageNumber = InteractiveTutorialServer.Instance.UserParams.Page - 1, // 0-based
                PaginationSize = userSettings.PersistedSettings.ResultsPerPage,
                SortBy = userSettings.PersistedSettings.SortBy,
                Location = userSettings.PersistedSettings.Type.FirstOrDefault(),
                SkillLevel = userSettings.PersistedSettings.SkillLevel,
                Langauges = userSettings.PersistedSettings.Language.Select(l => l.Val).ToArray(),
                Keywords = string.Join(",", rawKeywords.Split(' ')),
            };

            // Each call sends a new query payload; the tutorial list itself is not built here.
            InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnFetchTutorialsChangePayload(data));
        }
    }
}
