// Stand-in for the CAD host's API: the document settings that part 007's get_document_settings and
// edit_document_settings read and set: lighting and standard styles, a part's active material and
// appearance, the BOM structure and quantity of a part's or an assembly's definition, sketch,
// display and parameter settings, and a drawing's settings with its sheet settings. The settings
// objects' members are named as the tools' fields, which reach them by name.
using System.Collections;

namespace Inventor
{
    public partial interface Document
    {
        LightingStyles LightingStyles { get; }
        LightingStyle ActiveLightingStyle { get; set; }
        DrawingStandardStyles DrawingStandardStyles { get; }
        DrawingStandardStyle ActiveStandardStyle { get; set; }
        SketchSettings SketchSettings { get; }
        DisplaySettings DisplaySettings { get; }
    }

    public partial interface PartDocument
    {
        Asset ActiveMaterial { get; set; }
        Asset ActiveAppearance { get; set; }
    }

    public partial interface DrawingDocument
    {
        DrawingSettings DrawingSettings { get; }
    }

    public partial interface LightingStyles : IEnumerable
    {
        LightingStyle this[object Index] { get; }
    }

    public partial interface LightingStyle
    {
        string Name { get; }
    }

    public partial interface DrawingStandardStyles : IEnumerable
    {
        DrawingStandardStyle this[object Index] { get; }
    }

    public partial interface DrawingStandardStyle
    {
        string Name { get; }
    }

    public partial interface PartComponentDefinition
    {
        BOMStructureEnum BOMStructure { get; set; }
        BOMQuantity BOMQuantity { get; }
    }

    public partial interface AssemblyComponentDefinition
    {
        BOMStructureEnum BOMStructure { get; set; }
        BOMQuantity BOMQuantity { get; }
    }

    public partial interface BOMQuantity
    {
        /// <summary>The base quantity is the parameter for kParameterBOMQuantity, else null.</summary>
        void GetBaseQuantity(out BOMQuantityTypeEnum QuantityType, out object BaseQuantity);
        void SetBaseQuantity(BOMQuantityTypeEnum QuantityType, object BaseQuantity = null);
        string BaseUnits { get; set; }
        string UnitQuantity { get; }
    }

    /// <summary>
    /// These members also count from zero in the order listed, unlike Inventor, whose enum members
    /// carry their own fixed values. Code that maps BOM structures to numbers gives different
    /// numbers here than under Inventor, though the names match.
    /// </summary>
    public enum BOMStructureEnum
    {
        kDefaultBOMStructure,
        kNormalBOMStructure,
        kPhantomBOMStructure,
        kReferenceBOMStructure,
        kPurchasedBOMStructure,
        kInseparableBOMStructure,
        kVariesBOMStructure,
    }

    public enum BOMQuantityTypeEnum
    {
        kEachBOMQuantity,
        kParameterBOMQuantity,
    }

    /// <summary>Spacings in centimetres; the line weights are a drawing's.</summary>
    public partial interface SketchSettings
    {
        double XSnapSpacing { get; set; }
        double YSnapSpacing { get; set; }
        int MinorLinesPerMajorGridLine { get; set; }
        int SnapsPerMinorGrid { get; set; }
        bool DisplayLineWeights { get; set; }
        LineWeightTypeEnum LineWeightType { get; set; }
    }

    public enum LineWeightTypeEnum
    {
        kExactLineWeights,
        kLineWeightRanges,
    }

    public partial interface DisplaySettings
    {
        DisplayModeEnum DisplayMode { get; set; }
        ProjectionTypeEnum ProjectionType { get; set; }
        bool RayTracingEnabled { get; set; }
        RayTracingQualityEnum RayTracingQuality { get; set; }
        bool DepthDimmingEnabled { get; set; }
        bool ShowAmbientShadows { get; set; }
        bool ShowGroundPlane { get; set; }
        bool ShowGroundReflections { get; set; }
        bool ShowGroundShadows { get; set; }
        bool ShowObjectShadows { get; set; }
        bool TexturesEnabled { get; set; }
        bool DisplaySilhouettes { get; set; }
        Color EdgeColor { get; set; }
        int HiddenLineDimmingPercent { get; set; }
    }

    /// <summary>
    /// The display modes are numbered from zero here as well, rather than with Inventor's own
    /// values, so settings written as numbers under this stub cannot be read back as the same mode
    /// under Inventor.
    /// </summary>
    public enum DisplayModeEnum
    {
        kShadedRendering,
        kShadedWithEdgesRendering,
        kShadedWithHiddenEdgesRendering,
        kWireframeRendering,
        kWireframeWithHiddenEdgesRendering,
        kWireframeNoHiddenEdgesRendering,
    }

    public enum ProjectionTypeEnum
    {
        kOrthographicProjection,
        kPerspectiveProjection,
    }

    public enum RayTracingQualityEnum
    {
        kDraftRayTracingQuality,
        kLowRayTracingQuality,
        kHighRayTracingQuality,
    }

    public partial interface Parameters
    {
        int AngularDimensionPrecision { get; set; }
        int LinearDimensionPrecision { get; set; }
        DimensionDisplayTypeEnum DimensionDisplayType { get; set; }
        bool DisplayParameterAsExpression { get; set; }
        ParameterTables ParameterTables { get; }
    }

    public partial interface ModelParameter
    {
    }

    public enum DimensionDisplayTypeEnum
    {
        kDisplayAsValue,
        kDisplayAsName,
        kDisplayAsExpression,
        kDisplayAsTolerance,
        kDisplayAsPrecisionValue,
    }

    public partial interface ParameterTables : IEnumerable
    {
        int Count { get; }
    }

    public partial interface ParameterTable
    {
        string FileName { get; }
    }

    public partial interface DrawingSettings
    {
        bool AlwaysUseBitmapsForShadedViews { get; set; }
        bool ApplySpecularEffect { get; set; }
        int BitmapResolution { get; set; }
        bool CrossHatchClipping { get; set; }
        string CustomPropertySourceFile { get; }
        bool DeferUpdates { get; set; }
        DimensionTextAlignmentEnum DimensionTextAlignment { get; set; }
        bool HighlightInvalidAnnotations { get; set; }
        Color InvalidFeatureBasedAnnotationsColor { get; }
        bool PreserveOrphanedAnnotations { get; set; }
        string ReflectionEnvironmentFilePath { get; }
        bool ReflectionEnvironmentUseApplicationOptions { get; }
        SheetSettings SheetSettings { get; }
    }

    public enum DimensionTextAlignmentEnum
    {
        kMaintainAllTextAlignment,
        kMaintainViewPositionAlignment,
        kMaintainCenteredTextAlignment,
    }

    public partial interface SheetSettings
    {
        string SheetLabel { get; set; }
        Color SheetColor { get; set; }
        Color SheetOutlineColor { get; set; }
        Color SheetEntityHighlightColor { get; set; }
        Color SheetEntitySelectionColor { get; set; }
    }
}
