// Stand-in for the CAD host: a document's settings (part 007's document settings tools), kept in
// the document file's JSON, each section optional, e.g.
//   "ActiveLightingStyle": "Studio", "ActiveMaterial": "Bronze", "SketchSettings": { "XSnapSpacing": 0.1 },
//   "DisplaySettings": { "DisplayMode": "kShadedRendering", "EdgeColor": { "Red": 0, "Green": 0, "Blue": 0 } },
//   "DrawingSettings": { "BitmapResolution": 150, "SheetSettings": { "SheetLabel": "Sheet" } },
// on a definition "BOMStructure": "kPhantomBOMStructure", "BOMQuantity": { "QuantityType":
// "kParameterBOMQuantity", "Parameter": "Length", "BaseUnits": "mm" }, and beside the parameters
// "LinearDimensionPrecision": 3, "Tables": [ "Sizes.xlsx" ]. The lighting and standard styles are
// the host's few; a part's active material and appearance are assets of its own. Unknown styles
// and units, a precision out of 0-8 and a BOM quantity of no numeric parameter of the definition
// are refused.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class Document
    {
        private static readonly string[] LightingStyleNames = { "Default", "Two Lights", "Studio", "Grid Light" };
        private static readonly string[] StandardStyleNames = { "Default Standard", "ANSI", "ISO", "DIN" };

        [JsonProperty(nameof(ActiveLightingStyle))]
        private string activeLightingStyle = "Default";

        [JsonProperty(nameof(ActiveStandardStyle))]
        private string activeStandardStyle = "Default Standard";

        [JsonProperty(nameof(SketchSettings))]
        private readonly SketchSettings sketchSettings = new SketchSettings();

        [JsonProperty(nameof(DisplaySettings))]
        private readonly DisplaySettings displaySettings = new DisplaySettings();

        public Inventor.LightingStyles LightingStyles => new Styles("lighting style", LightingStyleNames);
        public Inventor.DrawingStandardStyles DrawingStandardStyles => new Styles("standard style", StandardStyleNames);
        public Inventor.SketchSettings SketchSettings => sketchSettings;
        public Inventor.DisplaySettings DisplaySettings => displaySettings;

        public Inventor.LightingStyle ActiveLightingStyle
        {
            get => LightingStyles[activeLightingStyle];
            set => activeLightingStyle = LightingStyles[value.Name].Name;
        }

        public Inventor.DrawingStandardStyle ActiveStandardStyle
        {
            get => DrawingStandardStyles[activeStandardStyle];
            set => activeStandardStyle = DrawingStandardStyles[value.Name].Name;
        }
    }

    public partial class Style : Inventor.LightingStyle, Inventor.DrawingStandardStyle
    {
        public Style(string name) => Name = name;

        public string Name { get; }
    }

    public partial class Styles : Inventor.LightingStyles, Inventor.DrawingStandardStyles
    {
        private readonly string kind;
        private readonly string[] names;

        public Styles(string kind, string[] names)
        {
            this.kind = kind;
            this.names = names;
        }

        /// <summary>The style of that name; a missing one fails.</summary>
        private Style Find(object name) =>
            new Style(names.Contains((string)name) ? (string)name : throw new ArgumentException($"No {kind} is named '{name}'."));

        /// <summary>
        /// Find casts Index to a string, so a 1-based integer place fails here, unlike Inventor's
        /// collections, whose Item also takes a place.
        /// </summary>
        Inventor.LightingStyle Inventor.LightingStyles.this[object Index] => Find(Index);
        Inventor.DrawingStandardStyle Inventor.DrawingStandardStyles.this[object Index] => Find(Index);

        public IEnumerator GetEnumerator() => names.Select(name => new Style(name)).GetEnumerator();
    }

    public partial class PartDocument
    {
        [JsonProperty(nameof(ActiveMaterial))]
        private string activeMaterial;

        [JsonProperty(nameof(ActiveAppearance))]
        private string activeAppearance;

        public Inventor.Asset ActiveMaterial
        {
            // With no ActiveMaterial in the file, or one that none of the part's own assets has as
            // its display name, this stub gives null, while a part in Inventor always has an
            // active material.
            get => Own(MaterialAssets, activeMaterial);
            set => activeMaterial = OwnName(MaterialAssets, value);
        }

        public Inventor.Asset ActiveAppearance
        {
            get => Own(AppearanceAssets, activeAppearance);
            set => activeAppearance = OwnName(AppearanceAssets, value);
        }

        private static Inventor.Asset Own(Inventor.Assets assets, string name) => ((Assets)assets).Items.FirstOrDefault(asset => asset.DisplayName == name);

        /// <summary>Only an asset of the document's own is made active.</summary>
        private static string OwnName(Inventor.Assets assets, Inventor.Asset asset) =>
            ((Assets)assets).Items.Contains(asset) ? asset.DisplayName : throw new ArgumentException($"The asset '{asset?.DisplayName}' is not the document's own.");
    }

    public partial class ModelComponentDefinition
    {
        [JsonProperty(nameof(BOMStructure))]
        private BOMStructureEnum bomStructure = BOMStructureEnum.kNormalBOMStructure;

        [JsonProperty(nameof(BOMQuantity))]
        private readonly BOMQuantity bomQuantity = new BOMQuantity();

        public BOMStructureEnum BOMStructure { get => bomStructure; set => bomStructure = InMemory.BOMQuantity.Settable(value); }
        public Inventor.BOMQuantity BOMQuantity => bomQuantity.Of(parameters);
    }

    /// <summary>Each, or the value of a parameter of the definition in the base units.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class BOMQuantity : Inventor.BOMQuantity
    {
        [JsonProperty]
        private BOMQuantityTypeEnum QuantityType;

        [JsonProperty]
        private string Parameter;

        [JsonProperty(nameof(BaseUnits))]
        private string baseUnits = "cm";

        private Parameters parameters;

        internal BOMQuantity Of(Parameters parameters)
        {
            this.parameters = parameters;
            return this;
        }

        /// <summary>The default and the varying structure are what the host works out, never set.</summary>
        internal static BOMStructureEnum Settable(BOMStructureEnum structure) =>
            structure == BOMStructureEnum.kDefaultBOMStructure || structure == BOMStructureEnum.kVariesBOMStructure
                ? throw new ArgumentException($"The BOM structure {structure} is not set.") : structure;

        public void GetBaseQuantity(out BOMQuantityTypeEnum QuantityType, out object BaseQuantity)
        {
            QuantityType = this.QuantityType;
            BaseQuantity = Parameter == null ? null : parameters[Parameter];
        }

        public void SetBaseQuantity(BOMQuantityTypeEnum QuantityType, object BaseQuantity = null)
        {
            if (QuantityType == BOMQuantityTypeEnum.kParameterBOMQuantity
                && !(BaseQuantity is InMemory.Parameter parameter && parameter.Owner == parameters && parameter.Value is double))
                throw new ArgumentException("The base quantity is a numeric parameter of the definition.");
            this.QuantityType = QuantityType;
            Parameter = (BaseQuantity as InMemory.Parameter)?.Name;
        }

        public string BaseUnits
        {
            get => baseUnits;
            set => baseUnits = Parameters.IsUnits(value) ? value : throw new ArgumentException($"Unknown units '{value}'.");
        }

        public string UnitQuantity => QuantityType == BOMQuantityTypeEnum.kEachBOMQuantity ? "Each"
            : Parameters.Format((double)parameters[Parameter].Value, baseUnits);
    }

    public partial class SketchSettings : Inventor.SketchSettings
    {
        public double XSnapSpacing { get; set; } = 0.1;
        public double YSnapSpacing { get; set; } = 0.1;
        public int MinorLinesPerMajorGridLine { get; set; } = 10;
        public int SnapsPerMinorGrid { get; set; } = 1;
        public bool DisplayLineWeights { get; set; }
        public LineWeightTypeEnum LineWeightType { get; set; }
    }

    public partial class DisplaySettings : Inventor.DisplaySettings
    {
        public DisplayModeEnum DisplayMode { get; set; } = DisplayModeEnum.kShadedWithEdgesRendering;
        public ProjectionTypeEnum ProjectionType { get; set; } = ProjectionTypeEnum.kPerspectiveProjection;
        public bool RayTracingEnabled { get; set; }
        public RayTracingQualityEnum RayTracingQuality { get; set; }
        public bool DepthDimmingEnabled { get; set; }
        public bool ShowAmbientShadows { get; set; }
        public bool ShowGroundPlane { get; set; }
        public bool ShowGroundReflections { get; set; }
        public bool ShowGroundShadows { get; set; }
        public bool ShowObjectShadows { get; set; }
        public bool TexturesEnabled { get; set; } = true;
        public bool DisplaySilhouettes { get; set; }
        public Color EdgeColor { get; set; } = Color.Of(0, 0, 0);
        Inventor.Color Inventor.DisplaySettings.EdgeColor { get => EdgeColor; set => EdgeColor = Color.Of(value); }
        public int HiddenLineDimmingPercent { get; set; } = 30;
    }

    public partial class DrawingDocument
    {
        [JsonProperty(nameof(DrawingSettings))]
        private readonly DrawingSettings drawingSettings = new DrawingSettings();

        public Inventor.DrawingSettings DrawingSettings => drawingSettings;
    }

    public partial class DrawingSettings : Inventor.DrawingSettings
    {
        public bool AlwaysUseBitmapsForShadedViews { get; set; }
        public bool ApplySpecularEffect { get; set; } = true;
        public int BitmapResolution { get; set; } = 100;
        public bool CrossHatchClipping { get; set; } = true;
        public string CustomPropertySourceFile { get; set; } = "";
        public bool DeferUpdates { get; set; }
        public DimensionTextAlignmentEnum DimensionTextAlignment { get; set; }
        public bool HighlightInvalidAnnotations { get; set; } = true;
        public Color InvalidFeatureBasedAnnotationsColor { get; set; } = Color.Of(255, 0, 255);
        Inventor.Color Inventor.DrawingSettings.InvalidFeatureBasedAnnotationsColor => InvalidFeatureBasedAnnotationsColor;
        public bool PreserveOrphanedAnnotations { get; set; }
        public string ReflectionEnvironmentFilePath { get; set; } = "";
        public bool ReflectionEnvironmentUseApplicationOptions { get; set; } = true;
        public SheetSettings SheetSettings { get; set; } = new SheetSettings();
        Inventor.SheetSettings Inventor.DrawingSettings.SheetSettings => SheetSettings;
    }

    public partial class SheetSettings : Inventor.SheetSettings
    {
        public string SheetLabel { get; set; } = "Sheet";
        public Color SheetColor { get; set; } = Color.Of(255, 255, 255);
        public Color SheetOutlineColor { get; set; } = Color.Of(0, 0, 0);
        public Color SheetEntityHighlightColor { get; set; } = Color.Of(255, 255, 0);
        public Color SheetEntitySelectionColor { get; set; } = Color.Of(0, 128, 255);
        Inventor.Color Inventor.SheetSettings.SheetColor { get => SheetColor; set => SheetColor = Color.Of(value); }
        Inventor.Color Inventor.SheetSettings.SheetOutlineColor { get => SheetOutlineColor; set => SheetOutlineColor = Color.Of(value); }
        Inventor.Color Inventor.SheetSettings.SheetEntityHighlightColor { get => SheetEntityHighlightColor; set => SheetEntityHighlightColor = Color.Of(value); }
        Inventor.Color Inventor.SheetSettings.SheetEntitySelectionColor { get => SheetEntitySelectionColor; set => SheetEntitySelectionColor = Color.Of(value); }
    }

    public partial class Color
    {
        internal static Color Of(byte red, byte green, byte blue) => new Color { Red = red, Green = green, Blue = blue, Opacity = 1 };
        internal static Color Of(Inventor.Color color) => Of(color.Red, color.Green, color.Blue);
    }

    public partial class Parameters
    {
        private int angularDimensionPrecision = 2;
        private int linearDimensionPrecision = 2;

        [JsonProperty]
        public int AngularDimensionPrecision { get => angularDimensionPrecision; set => angularDimensionPrecision = DimensionPrecision(value); }

        [JsonProperty]
        public int LinearDimensionPrecision { get => linearDimensionPrecision; set => linearDimensionPrecision = DimensionPrecision(value); }

        [JsonProperty]
        public DimensionDisplayTypeEnum DimensionDisplayType { get; set; }

        [JsonProperty]
        public bool DisplayParameterAsExpression { get; set; }

        [JsonProperty("Tables")]
        private readonly List<string> tables = new List<string>();

        public Inventor.ParameterTables ParameterTables => new ParameterTables(tables);

        internal static bool IsUnits(string units) => UnitSizes.ContainsKey(units ?? "");

        private static int DimensionPrecision(int places) =>
            places >= 0 && places <= 8 ? places : throw new ArgumentException("A dimension precision is 0 to 8 places.");
    }

    public partial class ModelParameter : Inventor.ModelParameter
    {
    }

    /// <summary>The parameter tables, by their files' names.</summary>
    public partial class ParameterTables : Inventor.ParameterTables
    {
        private readonly List<string> names;

        public ParameterTables(List<string> names) => this.names = names;

        public int Count => names.Count;

        public IEnumerator GetEnumerator() => names.Select(name => new ParameterTable(name)).GetEnumerator();
    }

    public partial class ParameterTable : Inventor.ParameterTable
    {
        public ParameterTable(string fileName) => FileName = fileName;

        public string FileName { get; }
    }
}
