// Stand-in for the CAD host's API: the members that part 007 (the in-process MCP tool server)
// calls, and the types they name.
using System.Collections;

namespace Inventor
{
    public partial interface Application
    {
        _Document ActiveEditDocument { get; }
        TransientGeometry TransientGeometry { get; }
        AssetLibrary ActiveAppearanceLibrary { get; }
        AssetLibrary ActiveMaterialLibrary { get; }
        AssetLibraries AssetLibraries { get; }
        Views Views { get; }
    }

    public partial interface Documents : IEnumerable
    {
        int Count { get; }
        _Document OpenWithOptions(string FullFileName, NameValueMap Options, bool OpenVisible = true);
        DocumentsEnumerator VisibleDocuments { get; }
        void CloseAll(bool UnreferencedOnly = false);
    }

    public partial interface DocumentsEnumerator : IEnumerable
    {
        int Count { get; }
    }

    public partial interface Document
    {
        Views Views { get; }
        PropertySets PropertySets { get; }
        SelectSet SelectSet { get; }
        BrowserPanes BrowserPanes { get; }
        void Close(bool SkipSave = false);
        void Update2(bool AcceptErrorsAndContinue = false);
    }

    public partial interface PartDocument : Document
    {
        Assets MaterialAssets { get; }
        Assets AppearanceAssets { get; }
        object ActivatedObject { get; }
        object Parent { get; }
    }

    public partial interface AssemblyDocument : Document
    {
        AssemblyComponentDefinition ComponentDefinition { get; }
        Assets MaterialAssets { get; }
        Assets AppearanceAssets { get; }
    }

    public partial interface DrawingDocument : Document
    {
        Parameters Parameters { get; }
        PrintManager PrintManager { get; }
        Sheets Sheets { get; }
        Sheet ActiveSheet { get; }
    }

    public partial interface ComponentDefinition
    {
        object Document { get; }
    }

    public partial interface PartComponentDefinition : ComponentDefinition
    {
        bool IsiPartFactory { get; }
        bool IsiPartMember { get; }
        iPartFactory iPartFactory { get; }
        bool IsModelStateFactory { get; }
        bool IsModelStateMember { get; }
        ModelStates ModelStates { get; }
        RepresentationsManager RepresentationsManager { get; }
        Parameters Parameters { get; }
        WorkPlanes WorkPlanes { get; }
    }

    public partial interface SheetMetalComponentDefinition : PartComponentDefinition
    {
        bool HasFlatPattern { get; }
        FlatPattern FlatPattern { get; }
    }

    public partial interface FlatPattern
    {
        void Edit();
        void ExitEdit();
    }

    public partial interface AssemblyComponentDefinition : ComponentDefinition
    {
        bool IsiAssemblyFactory { get; }
        bool IsiAssemblyMember { get; }
        iAssemblyFactory iAssemblyFactory { get; }
        bool IsModelStateFactory { get; }
        bool IsModelStateMember { get; }
        ModelStates ModelStates { get; }
        RepresentationsManager RepresentationsManager { get; }
        Parameters Parameters { get; }
        ComponentOccurrences Occurrences { get; }
    }

    public partial interface WeldmentComponentDefinition : AssemblyComponentDefinition
    {
    }

    public partial interface ComponentOccurrences : IEnumerable
    {
    }

    public partial interface ComponentOccurrencesEnumerator : IEnumerable
    {
    }

    public partial interface ComponentOccurrence
    {
        string Name { get; }
        ComponentOccurrence ParentOccurrence { get; }
        ComponentOccurrencesEnumerator SubOccurrences { get; }
        ComponentDefinition Definition { get; }
        void CreateGeometryProxy(object Geometry, out object Result);
        bool OccurrencePropertySetsEnabled { get; set; }
        PropertySets OccurrencePropertySets { get; }
    }

    public partial interface ComponentOccurrenceProxy : ComponentOccurrence
    {
        ComponentOccurrence NativeObject { get; }
    }

    public partial interface iPartFactory
    {
        iPartTableRows TableRows { get; }
        iPartTableColumns TableColumns { get; }
        iPartTableRow DefaultRow { get; set; }
        MemberEditScopeEnum MemberEditScope { get; set; }
    }

    public partial interface iPartTableRows : IEnumerable
    {
        int Count { get; }
        iPartTableRow this[int Index] { get; }
    }

    public partial interface iPartTableRow
    {
        string MemberName { get; }
        int Index { get; }
        iPartTableCell this[object Index] { get; }
        iPartTableRow Copy(string MemberName = null);
        void Delete();
    }

    public partial interface iPartTableColumns : IEnumerable
    {
        int Count { get; }
    }

    public partial interface iPartTableColumn
    {
        string DisplayHeading { get; }
        string Heading { get; }
        int Index { get; }
    }

    public partial interface iPartTableCell
    {
        string Value { get; set; }
    }

    public partial interface iAssemblyFactory
    {
        iAssemblyTableRows TableRows { get; }
        iAssemblyTableColumns TableColumns { get; }
        iAssemblyTableRow DefaultRow { get; set; }
        MemberEditScopeEnum MemberEditScope { get; set; }
    }

    public partial interface iAssemblyTableRows : IEnumerable
    {
        int Count { get; }
        iAssemblyTableRow this[int Index] { get; }
    }

    public partial interface iAssemblyTableRow
    {
        string MemberName { get; }
        int Index { get; }
        iAssemblyTableCell this[object Index] { get; }
        iAssemblyTableRow Copy(string MemberName = null);
        void Delete();
    }

    public partial interface iAssemblyTableColumns : IEnumerable
    {
        int Count { get; }
    }

    public partial interface iAssemblyTableColumn
    {
        string DisplayHeading { get; }
        string Heading { get; }
        int Index { get; }
    }

    public partial interface iAssemblyTableCell
    {
        string Value { get; set; }
    }

    public enum MemberEditScopeEnum
    {
        kEditActiveMember,
        kEditAllMembers,
        kEditMultipleMembers,
    }

    public partial interface ModelStates : IEnumerable
    {
        ModelState this[object Index] { get; }
        ModelState ActiveModelState { get; }
        ModelState Add(string Name = null);
        MemberEditScopeEnum MemberEditScope { get; set; }
        ObjectCollection ModelStatesInEdit { get; set; }
        ModelStateTable ModelStateTable { get; }
        ModelStateMemberGenerationStatusEnum GenerateOnSaveStatus { set; }
    }

    public partial interface ModelState
    {
        string Name { get; set; }
        void Activate();
        void Delete();
        ModelStateTypeEnum ModelStateType { get; }
        ModelStateMemberGenerationStatusEnum GenerateOnSaveStatus { set; }
        bool ModelStateDelegationAssociative { get; set; }
        ModelState DelegateModelState { get; set; }
    }

    public enum ModelStateTypeEnum
    {
        kPrimaryModelStateType,
        kSubstituteModelStateType,
        kUserModelStateType,
    }

    public enum ModelStateMemberGenerationStatusEnum
    {
        kGenerateModelStates,
        kGenerateModelStatesWhenNecessary,
    }

    public partial interface ModelStateTable
    {
        ModelStateTableRows TableRows { get; }
        ModelStateTableColumns TableColumns { get; }
    }

    public partial interface ModelStateTableRows : IEnumerable
    {
        int Count { get; }
        ModelStateTableRow this[int Index] { get; }
    }

    public partial interface ModelStateTableRow
    {
        string MemberName { get; }
        int Index { get; }
        ModelStateTableCell this[object Index] { get; }
    }

    public partial interface ModelStateTableColumns : IEnumerable
    {
        int Count { get; }
    }

    public partial interface ModelStateTableColumn
    {
        string DisplayHeading { get; }
        string Heading { get; }
        int Index { get; }
    }

    public partial interface ModelStateTableCell
    {
        string Value { get; set; }
    }

    public partial interface RepresentationsManager
    {
        PositionalRepresentation ActivePositionalRepresentation { get; }
        PositionalRepresentations PositionalRepresentations { get; }
        DesignViewRepresentation ActiveDesignViewRepresentation { get; }
    }

    public partial interface PositionalRepresentations : IEnumerable
    {
        PositionalRepresentation this[object Index] { get; }
        PositionalRepresentation Add(string Name = null);
    }

    public partial interface PositionalRepresentation
    {
        string Name { get; set; }
        void Activate();
        void Delete();
    }

    public partial interface DesignViewRepresentations : IEnumerable
    {
        DesignViewRepresentation this[object Index] { get; }
        DesignViewRepresentation Add(string Name = null, bool Private = false);
    }

    public partial interface DesignViewRepresentation
    {
        void Activate();
        void Delete();
    }

    public partial interface Sheets : IEnumerable
    {
        int Count { get; }
        Sheet Add(DrawingSheetSizeEnum SheetSize, PageOrientationTypeEnum Orientation, string SheetName = null, object Width = null, object Height = null);
    }

    public partial interface Sheet
    {
        string Name { get; set; }
        void Activate();
        void Delete(bool RetainDependentViews = false);
    }

    /// <summary>
    /// Only the C size is declared in this stub. The host's enumeration also lists other standard
    /// sheet sizes, such as the A, B, D and E drawing sizes.
    /// </summary>
    public enum DrawingSheetSizeEnum
    {
        kCDrawingSheetSize,
    }

    public enum PageOrientationTypeEnum
    {
        kLandscapePageOrientation,
        kPortraitPageOrientation,
    }

    public partial interface PrintManager
    {
    }

    public partial interface DrawingPrintManager : PrintManager
    {
        bool AllColorsAsBlack { set; }
        bool RemoveLineWeights { set; }
        PrintRangeEnum PrintRange { get; set; }
        bool PrintExcludedSheets { set; }
        void SetSheetRange(int FromSheet, int ToSheet);
        void PrintToFile(string FileName);
    }

    public enum PrintRangeEnum
    {
        kPrintAllSheets,
        kPrintCurrentSheet,
        kPrintSheetRange,
    }

    public partial interface Parameters : IEnumerable
    {
        int Count { get; }
        Parameter this[object Index] { get; }
        UserParameters UserParameters { get; }
        object GetValueFromExpression(string Expression, object UnitsSpecifier);
    }

    public partial interface UserParameters : IEnumerable
    {
        UserParameter this[object Index] { get; }
        UserParameter AddByValue(string Name, object Value, object UnitsSpecifier);
        UserParameter AddByExpression(string Name, string Expression, object UnitsSpecifier);
    }

    public partial interface Parameter
    {
        string Name { get; set; }
        string Expression { get; set; }
        string Units { get; set; }
        string Comment { get; set; }
        int Precision { get; set; }
        bool IsKey { get; set; }
        bool ExposedAsProperty { get; set; }
        ModelValueTypeEnum ModelValueType { get; set; }
        ParameterDisplayFormatEnum DisplayFormat { get; set; }
        ActionTypeEnum DisabledActionTypes { get; set; }
    }

    public partial interface UserParameter
    {
        string Name { get; }
        void Delete();
    }

    public partial interface ReferenceParameter
    {
    }

    public enum ModelValueTypeEnum
    {
        kNominalValue,
        kUpperValue,
        kLowerValue,
        kMedianValue,
    }

    public enum ParameterDisplayFormatEnum
    {
        kDecimalFormat,
        kFractionalFormat,
    }

    [System.Flags]
    public enum ActionTypeEnum
    {
        kNoAction = 0,
        kDeleteAction = 1,
        kRenameAction = 2,
    }

    public partial interface PropertySet
    {
        string InternalName { get; }
        int Count { get; }
        Property this[object Index] { get; }
    }

    public partial interface Property
    {
        void Delete();
    }

    public partial interface AssetLibraries : IEnumerable
    {
    }

    public partial interface AssetLibrary
    {
        string DisplayName { get; }
        Assets MaterialAssets { get; }
        Assets AppearanceAssets { get; }
    }

    public partial interface Assets : IEnumerable
    {
    }

    public partial interface AssetsEnumerator : IEnumerable
    {
    }

    public enum AssetTypeEnum
    {
        kAssetTypeMaterial,
        kAssetTypeAppearance,
    }

    public partial interface BrowserPanes
    {
        BrowserPane this[object Index] { get; }
    }

    public partial interface BrowserPane
    {
        void Activate();
        BrowserNode GetBrowserNodeFromObject(object Object);
    }

    public partial interface BrowserNode
    {
        object Parent { get; }
        bool Expanded { get; set; }
    }

    public partial interface SelectSet : IEnumerable
    {
        void SelectMultiple(ObjectCollection Entities);
        void Clear();
        void Remove(object Entity);
    }

    public partial interface ObjectCollection : IEnumerable
    {
        int Count { get; }
        void Add(object Entity);
    }

    public partial interface TransientObjects
    {
        Color CreateColor(byte Red, byte Green, byte Blue, object Opacity = null);
        ObjectCollection CreateObjectCollection(object Collection = null);
    }

    public partial interface NameValueMap
    {
        void Add(string Name, object Value);
        /// <summary>
        /// This stub declares Value as a parameterless property that returns a NameValueMap. In the
        /// host's API, Value is indexed by name and returns the stored object, which C# reads
        /// through get_Value(Name).
        /// </summary>
        NameValueMap Value { get; }
        void set_Value(string Name, object Value);
    }

    public partial interface ApplicationAddIn
    {
        string ClassIdString { get; }
    }

    public partial interface Views : IEnumerable
    {
        View Add();
    }

    public partial interface View
    {
        _Document Document { get; }
        Camera Camera { get; }
        void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, NameValueMap Options);
    }

    public partial interface Camera
    {
        void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, NameValueMap Options);
    }

    public partial interface DesignProject
    {
        string Name { get; }
        string FullFileName { get; }
        void Activate(bool activateDependents = true);
    }

    public partial interface TransientGeometry
    {
        Point2d CreatePoint2d(double XCoord = 0, double YCoord = 0);
    }

    public partial interface Point2d
    {
        double X { get; set; }
        double Y { get; set; }
    }

    public partial interface WorkPlanes : IEnumerable
    {
        WorkPlane this[object Index] { get; }
    }

    public partial interface WorkPlane
    {
    }

    public partial interface PlanarSketches : IEnumerable
    {
        PlanarSketch Add(object PlanarEntity, bool UseFaceEdges = false);
    }

    public partial interface PlanarSketch
    {
        SketchLines SketchLines { get; }
        SketchCircles SketchCircles { get; }
        SketchArcs SketchArcs { get; }
        SketchPoints SketchPoints { get; }
        Profiles Profiles { get; }
        DimensionConstraints DimensionConstraints { get; }
        void ExitEdit();
    }

    public partial interface Profiles : IEnumerable
    {
        int Count { get; }
    }

    public partial interface SketchLines : IEnumerable
    {
        int Count { get; }
        SketchEntitiesEnumerator AddAsTwoPointRectangle(object PointOne, object PointTwo);
        SketchLine AddByTwoPoints(object StartPoint, object EndPoint);
    }

    public partial interface SketchCircles : IEnumerable
    {
        int Count { get; }
        SketchCircle AddByCenterRadius(object CenterPoint, double Radius);
    }

    public partial interface SketchArcs : IEnumerable
    {
        int Count { get; }
        SketchArc AddByCenterStartEndPoint(object CenterPoint, object StartPoint, object EndPoint, bool CounterClockwise = true);
    }

    public partial interface SketchPoints : IEnumerable
    {
        int Count { get; }
        SketchPoint Add(Point2d Point, bool HoleCenter = false);
    }

    public partial interface SketchEntitiesEnumerator : IEnumerable
    {
        int Count { get; }
        SketchEntity this[int Index] { get; }
    }

    public partial interface SketchEntity
    {
        bool Construction { get; set; }
    }

    public partial interface SketchLine : SketchEntity
    {
        SketchPoint StartSketchPoint { get; }
        SketchPoint EndSketchPoint { get; }
    }

    public partial interface SketchCircle : SketchEntity
    {
        SketchPoint CenterSketchPoint { get; }
        double Radius { get; set; }
    }

    public partial interface SketchArc : SketchEntity
    {
        SketchPoint CenterSketchPoint { get; }
        double Radius { get; set; }
    }

    public partial interface SketchPoint : SketchEntity
    {
        Point2d Geometry { get; }
    }

    public partial interface DimensionConstraints : IEnumerable
    {
        object AddTwoPointDistance(SketchPoint PointOne, SketchPoint PointTwo, DimensionOrientationEnum Orientation, Point2d TextPoint, bool Driven = false);
        object AddDiameter(SketchEntity Entity, Point2d TextPoint, bool Driven = false);
        object AddRadius(SketchEntity Entity, Point2d TextPoint, bool Driven = false);
    }

    public enum DimensionOrientationEnum
    {
        kHorizontalDim,
        kVerticalDim,
        kAlignedDim,
    }
}

namespace Inventor
{
    public delegate void UserInterfaceEventsSink_OnEnvironmentChangeEventHandler(Environment Environment,
        EnvironmentStateEnum EnvironmentState, EventTimingEnum BeforeOrAfter, NameValueMap Context, out HandlingCodeEnum HandlingCode);

    public partial interface UserInterfaceEventsSink_Event
    {
        event UserInterfaceEventsSink_OnEnvironmentChangeEventHandler OnEnvironmentChange;
    }
}
