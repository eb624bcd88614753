// Stand-in for the CAD host's API: the members that part 001 (RalleVan) calls, and the few that
// the stand-in host (stubs/Host) needs to open documents and list the user interface. Part 001's
// export reads the document's properties and design views (the parts and assemblies carry the
// latter on their ComponentDefinition) and writes STEP through the host's STEP translator add-in.
using System.Collections;

namespace Inventor
{
    public partial interface Application
    {
        Documents Documents { get; }
    }

    public partial interface Documents
    {
        _Document Open(string FullFileName, bool OpenVisible = true);
    }

    public partial interface SoftwareVersion
    {
        string DisplayVersion { get; }
        ProductEditionEnum ProductEdition { get; }
    }

    /// <summary>
    /// Only one edition is listed here, while Inventor's own ProductEditionEnum names several
    /// editions, so code that branches on the edition meets just this single value in this stub.
    /// </summary>
    public enum ProductEditionEnum
    {
        kProductEditionInventor,
    }

    public partial interface TransientObjects
    {
        NameValueMap CreateNameValueMap();
    }

    public partial interface ColorScheme
    {
        Color ScreenColor { get; }
    }

    public partial interface Color
    {
        double Opacity { get; set; }
        byte Red { get; set; }
        byte Green { get; set; }
        byte Blue { get; set; }
    }

    public partial interface UnitsOfMeasure
    {
        UnitsTypeEnum LengthUnits { get; set; }
    }

    /// <summary>
    /// The members here are numbered from zero in the order listed, while Inventor gives its enum
    /// members fixed values of its own and lists many more units. A number stored, logged or
    /// compared in one therefore does not match the same name in the other, so only the names carry
    /// over.
    /// </summary>
    public enum UnitsTypeEnum
    {
        kDatabaseLengthUnits,
        kCentimeterLengthUnits,
        kMillimeterLengthUnits,
        kMeterLengthUnits,
        kInchLengthUnits,
        kFootLengthUnits,
        kMileLengthUnits,
        kBooleanUnits,
        kDegreeAngleUnits,
        kRadianAngleUnits,
        kKilogramMassUnits,
        kGramMassUnits,
        kPoundMassUnits,
        kSecondTimeUnits,
        kMinuteTimeUnits,
        kHourTimeUnits,
    }

    public partial interface ProgressBar
    {
        string Message { get; set; }
        void UpdateProgress();
        void Close();
    }

    public partial interface FileDialog
    {
        string DialogTitle { get; set; }
        string Filter { get; set; }
        string InitialDirectory { get; set; }
        string FileName { get; set; }
        void ShowOpen();
        void ShowSave();
    }

    public partial interface CommandManager
    {
        ControlDefinitions ControlDefinitions { get; }
    }

    public partial interface ControlDefinitions
    {
        ControlDefinition this[string InternalName] { get; }
        ButtonDefinition AddButtonDefinition(string DisplayName, string InternalName, CommandTypesEnum Classification,
            object ClientId, object DescriptionText = null, object ToolTipText = null, object StandardIcon = null,
            object LargeIcon = null, ButtonDisplayEnum ButtonDisplay = default);
    }

    public partial interface ControlDefinition
    {
        string InternalName { get; }
        string DisplayName { get; }
    }

    public delegate void ButtonDefinitionSink_OnExecuteEventHandler(NameValueMap Context);

    public partial interface ButtonDefinition : ControlDefinition
    {
        event ButtonDefinitionSink_OnExecuteEventHandler OnExecute;
    }

    [System.Flags]
    public enum CommandTypesEnum
    {
        kNonShapeEditCmdType = 1,
        kQueryOnlyCmdType = 2,
        kFilePropertyEditCmdType = 4,
        kReferencesChangeCmdType = 8,
        kFileOperationsCmdType = 16,
        kCmdTypeModelState = 32,
        kCmdTypeDesignView = 64,
    }

    /// <summary>
    /// This enum has no members, so the ButtonDisplay default of AddButtonDefinition is a zero that
    /// names nothing in this stub. Inventor's ButtonDisplayEnum defines named display choices for a
    /// button's text.
    /// </summary>
    public enum ButtonDisplayEnum
    {
    }

    public partial interface UserInterfaceManager
    {
        CommandControls FileBrowserControls { get; }
        CommandBars CommandBars { get; }
        Environments Environments { get; }
        UserInterfaceEvents UserInterfaceEvents { get; }
        ObjectsEnumerator AllReferencedControls(ControlDefinition ControlDefinition);
    }

    public partial interface CommandControls : IEnumerable
    {
        CommandControl this[string InternalName] { get; }
        CommandControl AddButton(ButtonDefinition ButtonDefinition, bool UseLargeIcon, bool ShowText,
            string TargetControlInternalName, bool InsertBeforeTargetControl = false);
    }

    public partial interface CommandControl
    {
        string InternalName { get; }
        CommandControls ChildControls { get; }
        string KeyTip { get; set; }
        void Delete();
    }

    public partial interface CommandBars : IEnumerable
    {
        CommandBar this[string InternalName] { get; }
    }

    public partial interface CommandBar
    {
        string InternalName { get; }
        CommandBarControls Controls { get; }
    }

    public partial interface CommandBarControls : IEnumerable
    {
        CommandBarControl AddButton(ButtonDefinition ButtonDefinition, int Before);
    }

    public partial interface CommandBarControl
    {
    }

    public partial interface Environments : IEnumerable
    {
    }

    public partial interface PanelBar
    {
        CommandBarList CommandBarList { get; }
    }

    public partial interface CommandBarList : IEnumerable
    {
        void Add(CommandBar CommandBar);
    }

    public partial interface ObjectsEnumerator : IEnumerable
    {
        int Count { get; }
        object this[int Index] { get; }
    }

    public delegate void UserInterfaceEventsSink_OnResetCommandBarsEventHandler(ObjectsEnumerator CommandBars, NameValueMap Context);
    public delegate void UserInterfaceEventsSink_OnResetEnvironmentsEventHandler(ObjectsEnumerator Environments, NameValueMap Context);

    public partial interface UserInterfaceEventsSink_Event
    {
        event UserInterfaceEventsSink_OnResetCommandBarsEventHandler OnResetCommandBars;
        event UserInterfaceEventsSink_OnResetEnvironmentsEventHandler OnResetEnvironments;
    }

    public partial interface UserInterfaceEvents : UserInterfaceEventsSink_Event
    {
    }

    public partial interface CommandBars
    {
        CommandBar Add(string DisplayName, string InternalName, CommandBarTypeEnum BarType = default, object ClientId = null);
    }

    public enum CommandBarTypeEnum
    {
        kRegularCommandBar,
    }

    public partial interface HelpManager
    {
        void DisplayHelpTopic(string HelpFileName, string HelpTopic);
    }

    public partial interface PropertySets : IEnumerable
    {
    }

    public partial interface PropertySet : IEnumerable
    {
        string Name { get; }
        string DisplayName { get; }
    }

    public partial interface Property
    {
        string Name { get; }
        string DisplayName { get; }
        object Value { get; set; }
    }

    public partial interface ComponentDefinition
    {
    }

    public partial interface RepresentationsManager
    {
        DesignViewRepresentations DesignViewRepresentations { get; }
    }

    public partial interface DesignViewRepresentations : IEnumerable
    {
    }

    public partial interface TranslatorAddIn : ApplicationAddIn
    {
        void SaveCopyAs(object SourceObject, TranslationContext Context, NameValueMap Options, DataMedium TargetData);
    }

    public partial interface TranslationContext
    {
        IOMechanismEnum Type { get; set; }
    }

    public partial interface DataMedium
    {
        string FileName { get; set; }
    }

    public partial interface TransientObjects
    {
        TranslationContext CreateTranslationContext();
        DataMedium CreateDataMedium();
    }
}
