/*
 * Data classes for System.Text.Json, whose JsonPropertyName attributes fix the camel-case keys.
 * UpdateDocumentSettings reports changes made to one document as string-to-string setting values
 * plus warnings. DocumentSettingsInfo groups unit, style and active-item names with nested BOM,
 * sketch, display, drawing and parameter sections.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace JalbeMex.Mcp.Utilities
{
   /// <summary>
   /// Both collections start empty rather than null, so callers can add entries at once; unless set
   /// to null, they serialize as {} and [] when nothing was added.
   /// </summary>
   public class UpdateDocumentSettings
   {
      [JsonPropertyName("documentPath")]
      public string DocumentPath { get; set; }

      [JsonPropertyName("documentType")]
      public string DocumentType { get; set; }

      [JsonPropertyName("updatedSettings")]
      public Dictionary<string, string> UpdatedSettings { get; set; } = new Dictionary<string, string>();

      [JsonPropertyName("warnings")]
      public List<string> Warnings { get; set; } = new List<string>();
   }

   /// <summary>
   /// Every member is a reference type with no initializer, so an unset name or section stays null.
   /// System.Text.Json writes it as null unless its options ignore nulls.
   /// </summary>
   public class DocumentSettingsInfo
   {
      [JsonPropertyName("lengthUnits")]
      public string LengthUnits { get; set; }

      [JsonPropertyName("angleUnits")]
      public string AngleUnits { get; set; }

      [JsonPropertyName("massUnits")]
      public string MassUnits { get; set; }

      [JsonPropertyName("timeUnits")]
      public string TimeUnits { get; set; }

      [JsonPropertyName("activeLightingStyle")]
      public string ActiveLightingStyle { get; set; }

      [JsonPropertyName("activeMaterial")]
      public string ActiveMaterial { get; set; }

      [JsonPropertyName("activeAppearance")]
      public string ActiveAppearance { get; set; }

      [JsonPropertyName("activeStandardStyle")]
      public string ActiveStandardStyle { get; set; }

      /// <summary>
      /// The C# property uses upper-case BOM, but the JSON key stays bomSettings as the attribute
      /// sets it; renaming the property does not change the serialized key.
      /// </summary>
      [JsonPropertyName("bomSettings")]
      public BomSettingsInfo BOMSettings { get; set; }

      [JsonPropertyName("sketchSettings")]
      public SketchSettingsInfo SketchSettings { get; set; }

      [JsonPropertyName("displaySettings")]
      public DisplaySettingsInfo DisplaySettings { get; set; }

      [JsonPropertyName("drawingSettings")]
      public DrawingSettingsInfo DrawingSettings { get; set; }

      [JsonPropertyName("parameterSettings")]
      public ParameterSettingsInfo ParameterSettings { get; set; }
   }

   public class BomSettingsInfo
   {
      [JsonPropertyName("bomStructure")]
      public string BOMStructure { get; set; }

      [JsonPropertyName("bomQuantityType")]
      public string BOMQuantityType { get; set; }

      [JsonPropertyName("bomUnitQuantity")]
      public string BOMUnitQuantity { get; set; }

      [JsonPropertyName("bomBaseQuantity")]
      public string BOMBaseQuantity { get; set; }

      [JsonPropertyName("bomBaseUnits")]
      public string BOMBaseUnits { get; set; }
   }

   /// <summary>
   /// Nullable counts and flags let a reader tell a value that was never gathered (null) from a
   /// real zero or false.
   /// </summary>
   public class ParameterSettingsInfo
   {
      [JsonPropertyName("totalParameterCount")]
      public int? TotalParameterCount { get; set; }

      [JsonPropertyName("externalParameterTableCount")]
      public int? ExternalParameterTableCount { get; set; }

      /// <summary>
      /// Unlike the collections in UpdateDocumentSettings, this list has no initializer and stays
      /// null until assigned.
      /// </summary>
      [JsonPropertyName("externalParameterTableFiles")]
      public List<string> ExternalParameterTableFiles { get; set; }

      [JsonPropertyName("exportStandardTolerances")]
      public bool? ExportStandardTolerances { get; set; }

      [JsonPropertyName("customParameterGroupsCount")]
      public int? CustomParameterGroupsCount { get; set; }

      [JsonPropertyName("derivedParameterTablesCount")]
      public int? DerivedParameterTablesCount { get; set; }

      [JsonPropertyName("finishParametersCount")]
      public int? FinishParametersCount { get; set; }

      [JsonPropertyName("modelParametersCount")]
      public int? ModelParametersCount { get; set; }

      [JsonPropertyName("referenceParametersCount")]
      public int? ReferenceParametersCount { get; set; }

      [JsonPropertyName("userParametersCount")]
      public int? UserParametersCount { get; set; }

      [JsonPropertyName("angularDimensionPrecision")]
      public int? AngularDimensionPrecision { get; set; }

      [JsonPropertyName("linearDimensionPrecision")]
      public int? LinearDimensionPrecision { get; set; }

      [JsonPropertyName("dimensionDisplayType")]
      public string DimensionDisplayType { get; set; }

      [JsonPropertyName("displayParameterAsExpression")]
      public bool? DisplayParameterAsExpression { get; set; }

      [JsonPropertyName("useStandardTolerances")]
      public bool? UseStandardTolerances { get; set; }
   }
}
