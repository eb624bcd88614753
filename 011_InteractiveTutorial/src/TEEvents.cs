namespace InteractiveTutorial
{
    /// <summary>
    /// Message names exchanged between panes and the host. The string value, not the field name,
    /// identifies a message, and several differ: ActivateSketch sends "LoadActiveSketch",
    /// ClearMarkers "HideMarkers", CaptureSketch "SetActiveSketch", SaveActiveDocument
    /// "SaveActiveDocumentCommand", ActiveDocumentSaved "ActiveDocumentSavedEvent", A360CheckStatus
    /// "CheckAuthStatus" and A360DoLogin "DoLogin". Changing a value breaks any peer still using
    /// the old string. Because these are consts, referencing assemblies keep the old value until
    /// rebuilt. Keep values unique, since two fields sharing a string could not be told apart.
    /// </summary>
    public class TEEvents
    {
        /// <summary>
        /// Command markers switch with one toggle message. AddCommandMarker below adds a single
        /// marker during capture instead.
        /// </summary>
        public const string ToggleCommandMarkers = "ToggleCommandMarkers";

        /// <summary>
        /// Only a hide message exists for the command indicator; this class declares no matching
        /// show message.
        /// </summary>
        public const string HideCommandIndicator = "HideCommandIndicator";

        /// <summary>
        /// Scene markers have only a toggle, while the generic markers use separate ShowMarkers and
        /// HideMarkers messages.
        /// </summary>
        public const string ToggleSceneMarkers = "ToggleSceneMarkers";

        public const string ClearTutorialHotspot = "ClearTutorialHotspot";
        
        public const string GetTutorialUrl = "GetTutorialUrl";

        /// <summary>
        /// Load step
        /// </summary>
        public const string LoadStep = "LoadStep";

        /// <summary>
        /// Load active sketch
        /// </summary>
        public const string ActivateSketch = "LoadActiveSketch";

        /// <summary>
        /// Show markers
        /// </summary>
        public const string ShowMarkers = "ShowMarkers";

        /// <summary>
        /// Clear markers
        /// </summary>
        public const string ClearMarkers = "HideMarkers";

        /// <summary>
        /// IsActiveDocumentValid
        /// </summary>
        public const string IsActiveDocumentValid = "IsActiveDocumentValid";

        /// <summary>
        /// DatasetSelect
        /// </summary>
        public const string DatasetSelect = "DatasetSelect";

        /// <summary>
        /// LoadTaskForEdit
        /// </summary>
        public const string LoadTaskForEdit = "LoadTaskForEdit";

        /// <summary>
        /// CloseStep
        /// </summary>
        public const string CloseStep = "CloseStep";

        /// <summary>
        /// ToggleActiveStep
        /// </summary>
        public const string ToggleActiveStep = "ToggleActiveStep";

        /// <summary>
        /// SaveTaskDocument
        /// </summary>
        public const string SaveTaskDocument = "SaveTaskDocument";

        /// <summary>
        /// TaskDocumentSaved
        /// </summary>
        public const string TaskDocumentSaved = "TaskDocumentSaved";

        /// <summary>
        /// CaptureData
        /// </summary>
        public const string CaptureData = "CaptureData";

        /// <summary>
        /// CaptureSketch
        /// </summary>
        public const string CaptureSketch = "SetActiveSketch";

        /// <summary>
        /// AddBrowserMarker
        /// </summary>
        public const string AddBrowserMarker = "AddBrowserMarker";

        /// <summary>
        /// AddCommandMarker (Shows a text box for info during capture)
        /// </summary>
        public const string AddCommandMarker = "AddCommandMarker";

        /// <summary>
        /// ShowBlueMarkers (Displays blue markers in the browser)
        /// </summary>
        public const string ShowBlueMarkers = "ShowBlueMarkers";

        /// <summary>
        /// Cancels graphics capture
        /// </summary>
        public const string CancelHighlightCapture = "CancelHighlightCapture";

        /// <summary>
        /// Starts graphics capture
        /// </summary>
        public const string StartHighlightCapture = "StartHighlightCapture";

        /// <summary>
        /// Model in creator became dirty (not saved)
        /// </summary>
        public const string ModelDirty = "ModelDirty";

        /// <summary>
        /// GetPlatformData
        /// </summary>
        public const string GetPlatformData = "GetPlatformData";

        /// <summary>
        /// RegisterResponseChannel
        /// </summary>
        public const string RegisterResponseChannel = "RegisterResponseChannel";

        /// <summary>
        /// UpdateResponseChannel
        /// </summary>
        public const string UpdateResponseChannel = "UpdateResponseChannel";

        /// <summary>
        /// Message sent from CEF to other process to navigate
        /// </summary>
        public const string NavigateMainPane = "NavigateMainPane";

        /// <summary>
        /// Message sent from learning pane to other process to navigate
        /// </summary>
        public const string NavigateSidePane = "NavigateSidePane";

        /// <summary>
        /// Message sent from dialog to other process to navigate
        /// </summary>
        public const string NavigateDialog = "NavigateDialog";

        /// <summary>
        /// Resize dialog
        /// </summary>
        public const string ResizeDialog = "ResizeDialog";

        /// <summary>
        /// GallerySettings
        /// </summary>
        public const string GallerySettings = "GallerySettings";

        /// <summary>
        /// GetGallerySettings
        /// </summary>
        public const string GetGallerySettings = "GetGallerySettings";

        /// <summary>
        /// NeedToImportTutorials
        /// </summary>
        public const string NeedToImportTutorials = "NeedToImportTutorials";

        /// <summary>
        /// CreateWaypoint
        /// </summary>
        public const string CreateWaypoint = "CreateWaypoint";

        /// <summary>
        /// SaveActiveDocumentCommand
        /// </summary>
        public const string SaveActiveDocument = "SaveActiveDocumentCommand";

        /// <summary>
        /// Active Document Saved Event
        /// </summary>
        public const string ActiveDocumentSaved = "ActiveDocumentSavedEvent";

        /// <summary>
        /// WidenCreatorPlayerPane
        /// </summary>
        public const string WidenCreatorPlayerPane = "WidenCreatorPlayerPane";

        /// <summary>
        /// CheckAuthStatus
        /// </summary>
        public const string A360CheckStatus = "CheckAuthStatus";

        /// <summary>
        /// DoLogin
        /// </summary>
        public const string A360DoLogin = "DoLogin";
    }
}
