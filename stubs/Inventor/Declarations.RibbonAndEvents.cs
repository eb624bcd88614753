// Stand-in for the CAD host's API: the members that part 006 (MFGInterop) calls. Enum values are
// plain; CommandTypesEnum (Declarations.CommandBarsAndExport.cs) is a set of flags.
using System.Collections;

namespace Inventor
{
    // ---- application and its services ----

    public partial interface Application
    {
        Environment ActiveEnvironment { get; }
        string Caption { get; }
        ClientResourceMaps ClientResourceMaps { get; }
        ColorSchemes ColorSchemes { get; }
        string LanguageCode { get; }
        string LanguageName { get; }
        bool MRUEnabled { get; set; }
        bool _IsReplayingTranscript { get; }
        bool IsInventorFile(string FullFileName);
        void RefreshRibbonForComparison();
    }

    public partial interface Environment
    {
        Application Application { get; }
    }

    public partial interface SoftwareVersion
    {
        int Major { get; }
        int Minor { get; }
    }

    public partial interface ColorScheme
    {
        Color HighlightColor { get; }
        Color PrimarySelectColor { get; }
    }

    public enum ApplicationFrameColorTypeEnum
    {
        kApplicationFrameColorLightType,
        kApplicationFrameColorDarkType,
    }

    public partial interface ColorSchemes
    {
        ApplicationFrameColorTypeEnum ApplicationFrameColor { get; set; }
    }

    public partial interface ClientResourceMaps
    {
        ClientResourceMap Add(string ClientId, int Id);
    }

    public partial interface ClientResourceMap
    {
        void SetBrowserIconData(NameValueMap IconData, string ThemeName, bool IsActive);
    }

    /// <summary>
    /// The host has more kinds of design project than these two. Only these two are declared here.
    /// </summary>
    public enum DesignProjectTypeEnum
    {
        kSingleUserDesignProject,
        kVaultDesignProject,
    }

    public partial interface DesignProject
    {
        DesignProjectTypeEnum ProjectType { get; }
    }

    public partial interface GeneralOptions
    {
        bool EnablePrehighlight { get; set; }
    }

    public partial interface CommandManager
    {
        string ActiveCommand { get; }
        UserInputEvents UserInputEvents { get; }
        void StopActiveCommand();
        InteractionEvents CreateInteractionEvents();
    }

    public partial interface TransactionManager
    {
        Transaction StartTransactionForDocumentOpen(string DisplayName);
    }

    public partial interface Documents
    {
        _Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true);
    }

    // ---- collections ----

    public partial interface NameValueMap
    {
        int Count { get; }
        string get_Name(int Index);
    }

    public partial interface ObjectCollection
    {
        object this[int Index] { get; }
    }

    // ---- ribbon, menus, commands ----

    public partial interface UserInterfaceManager
    {
        Ribbons Ribbons { get; }
        Environment ActiveEnvironment { get; }
    }

    public partial interface Ribbons : IEnumerable
    {
        Ribbon this[string InternalName] { get; }
    }

    public partial interface Ribbon
    {
        string InternalName { get; }
        RibbonTabs RibbonTabs { get; }
    }

    public partial interface RibbonTabs : IEnumerable
    {
        /// <summary>Throws ArgumentException when no tab has the name.</summary>
        RibbonTab this[string InternalName] { get; }
        RibbonTab Add(string DisplayName, string InternalName, string ClientId, string TargetTabInternalName = "",
            bool InsertBeforeTargetTab = false, bool Contextual = false);
    }

    public partial interface RibbonTab
    {
        string InternalName { get; }
        string DisplayName { get; }
        string KeyTip { get; set; }
        RibbonPanels RibbonPanels { get; }
        void Delete();
    }

    public partial interface RibbonPanels : IEnumerable
    {
        int Count { get; }
        RibbonPanel this[string InternalName] { get; }
        RibbonPanel Add(string DisplayName, string InternalName, string ClientId, string TargetPanelInternalName = "",
            bool InsertBeforeTargetPanel = false);
    }

    public partial interface RibbonPanel
    {
        string InternalName { get; }
        string DisplayName { get; }
        CommandControls CommandControls { get; }
        CommandControls SlideoutControls { get; }
        string SlideOutKeyTip { get; set; }
    }

    public partial interface ControlDefinition
    {
        string ClientId { get; }
        bool Enabled { get; set; }
        string IntroducedInVersion { get; set; }
        ProgressiveToolTip ProgressiveToolTip { get; }
        object StandardIcon { get; set; }
        object LargeIcon { get; set; }
    }

    public delegate void ButtonDefinitionSink_OnHelpEventHandler(NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public partial interface ButtonDefinition : ButtonDefinitionObject
    {
        bool Pressed { get; set; }
        event ButtonDefinitionSink_OnHelpEventHandler OnHelp;
    }

    public partial interface ButtonDefinitionObject : ControlDefinition
    {
    }

    public partial interface ProgressiveToolTip
    {
        string Title { get; set; }
        string Description { get; set; }
        string ExpandedDescription { get; set; }
        object Image { get; set; }
    }

    public partial interface CommandBarControls : IEnumerable
    {
        int Count { get; }
        /// <summary>Puts the button last.</summary>
        CommandBarControl AddButton(ButtonDefinition ButtonDefinition);
    }

    public partial interface CommandBarControl
    {
        string InternalName { get; }
        void Delete();
    }

    public partial interface DockableWindows : IEnumerable
    {
        DockableWindowsEvents Events { get; }
    }

    public partial interface DockableWindow
    {
        string InternalName { get; }
        string ClientId { get; }
        void AddChild(int HWND);
    }

    // ---- events ----

    public delegate void ApplicationEventsSink_OnOpenDocumentEventHandler(_Document DocumentObject, string FullDocumentName,
        EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void ApplicationEventsSink_OnUndoOpenDocumentEventHandler(_Document DocumentObject,
        EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void ApplicationEventsSink_OnApplicationOptionChangeEventHandler(EventTimingEnum BeforeOrAfter,
        NameValueMap Context, out HandlingCodeEnum HandlingCode);
    public delegate void ApplicationEventsSink_OnCloseViewEventHandler(View ViewObject, EventTimingEnum BeforeOrAfter,
        NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public partial interface ApplicationEventsSink_Event
    {
        event ApplicationEventsSink_OnActivateDocumentEventHandler OnActivateDocument;
        event ApplicationEventsSink_OnDeactivateDocumentEventHandler OnDeactivateDocument;
        event ApplicationEventsSink_OnOpenDocumentEventHandler OnOpenDocument;
        event ApplicationEventsSink_OnUndoOpenDocumentEventHandler OnUndoOpenDocument;
        event ApplicationEventsSink_OnCloseDocumentEventHandler OnCloseDocument;
        event ApplicationEventsSink_OnCloseViewEventHandler OnCloseView;
        event ApplicationEventsSink_OnApplicationOptionChangeEventHandler OnApplicationOptionChange;
    }

    public partial interface ApplicationEvents : ApplicationEventsSink_Event
    {
    }

    public delegate void UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler(NameValueMap Context);

    public partial interface UserInterfaceEventsSink_Event
    {
        event UserInterfaceEventsSink_OnResetRibbonInterfaceEventHandler OnResetRibbonInterface;
    }

    public enum SelectionDeviceEnum
    {
        kGraphicsWindowSelection,
        kBrowserSelection,
    }

    public delegate void UserInputEventsSink_OnActivateCommandEventHandler(string CommandName, NameValueMap Context);
    public delegate void UserInputEventsSink_OnPreSelectEventHandler(ref object PreSelectEntity, out bool DoHighlight,
        ref ObjectCollection MorePreSelectEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
    public delegate void UserInputEventsSink_OnStopPreSelectEventHandler(Point ModelPosition, Point2d ViewPosition, View View);
    public delegate void UserInputEventsSink_OnSelectEventHandler(ObjectsEnumerator JustSelectedEntities,
        ref ObjectCollection MoreSelectedEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
    public delegate void UserInputEventsSink_OnUnSelectEventHandler(ObjectsEnumerator UnSelectedEntities,
        SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
    public delegate void UserInputEventsSink_OnContextMenuEventHandler(SelectionDeviceEnum SelectionDevice,
        NameValueMap AdditionalInfo, CommandBar CommandBar);

    public partial interface UserInputEventsSink_Event
    {
        event UserInputEventsSink_OnActivateCommandEventHandler OnActivateCommand;
        event UserInputEventsSink_OnPreSelectEventHandler OnPreSelect;
        event UserInputEventsSink_OnStopPreSelectEventHandler OnStopPreSelect;
        event UserInputEventsSink_OnSelectEventHandler OnSelect;
        event UserInputEventsSink_OnUnSelectEventHandler OnUnSelect;
        event UserInputEventsSink_OnContextMenuEventHandler OnContextMenu;
    }

    public partial interface UserInputEvents : UserInputEventsSink_Event
    {
    }

    public delegate void DockableWindowsEventsSink_OnHelpEventHandler(DockableWindow DockableWindow, NameValueMap Context,
        out HandlingCodeEnum HandlingCode);
    public delegate void DockableWindowsEventsSink_OnHideEventHandler(DockableWindow DockableWindow, EventTimingEnum BeforeOrAfter,
        NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public partial interface DockableWindowsEventsSink_Event
    {
        event DockableWindowsEventsSink_OnHelpEventHandler OnHelp;
        event DockableWindowsEventsSink_OnHideEventHandler OnHide;
    }

    public partial interface DockableWindowsEvents : DockableWindowsEventsSink_Event
    {
    }

    public delegate void InteractionEventsSink_OnTerminateEventHandler();
    public delegate void InteractionEventsSink_OnHelpEventHandler(EventTimingEnum BeforeOrAfter, NameValueMap Context,
        out HandlingCodeEnum HandlingCode);

    public partial interface InteractionEventsSink_Event
    {
        event InteractionEventsSink_OnTerminateEventHandler OnTerminate;
        event InteractionEventsSink_OnHelpEventHandler OnHelp;
    }

    public partial interface InteractionEvents : InteractionEventsSink_Event
    {
        string Name { get; set; }
        SelectEvents SelectEvents { get; }
        void Start();
        void Stop();
    }

    /// <summary>
    /// The host's SelectionFilterEnum has many more filters. Only these three are declared here.
    /// </summary>
    public enum SelectionFilterEnum
    {
        kAssemblyOccurrenceFilter,
        kAssemblyLeafOccurrenceFilter,
        kPartBodyFilter,
    }

    public delegate void SelectEventsSink_OnPreSelectEventHandler(ref object PreSelectEntity, out bool DoHighlight,
        ref ObjectCollection MorePreSelectEntities, SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
    public delegate void SelectEventsSink_OnSelectEventHandler(ObjectsEnumerator JustSelectedEntities,
        SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);
    public delegate void SelectEventsSink_OnUnSelectEventHandler(ObjectsEnumerator UnSelectedEntities,
        SelectionDeviceEnum SelectionDevice, Point ModelPosition, Point2d ViewPosition, View View);

    public partial interface SelectEventsSink_Event
    {
        event SelectEventsSink_OnPreSelectEventHandler OnPreSelect;
        event SelectEventsSink_OnSelectEventHandler OnSelect;
        event SelectEventsSink_OnUnSelectEventHandler OnUnSelect;
    }

    public partial interface SelectEvents : SelectEventsSink_Event
    {
        bool Enabled { get; set; }
        bool WindowSelectEnabled { get; set; }
        ObjectsEnumerator SelectedEntities { get; }
        void AddSelectionFilter(SelectionFilterEnum Filter);
        void AddWindowSelectionFilter(SelectionFilterEnum Filter);
        void ClearSelectionFilter();
        void AddToSelectedEntities(object Entity);
        void RemoveFromSelectedEntities(object Entity);
        void ResetSelections();
    }

    public partial interface Point { }

    public partial interface Views
    {
        int Count { get; }
    }
}
