// This program's own helper of get_document_settings and edit_document_settings: a document's
// settings as its type has them, read into DocumentSettingsInfo and applied from it field by field.
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using JalbeMex.Mcp.Utilities;
using Inventor;

namespace JalbeMex.McpFramework.Utilities
{
   /// <summary>
   /// Units apply to every document; styles and BOM settings to parts and assemblies (the active
   /// material and appearance to parts); display settings to parts, assemblies and presentations;
   /// sketch and parameter settings to parts, assemblies and drawings (line weights to drawings);
   /// drawing and sheet settings to drawings. Colours read "RGB(r,g,b)", snap spacings are in
   /// centimetres, and an enumerated value is given by its name or by a word of it that no other
   /// name holds ("Phantom" for kPhantomBOMStructure).
   /// </summary>
   public static class DocumentSettingsUtil
   {
      private static readonly JsonSerializerOptions _PathOptions = new()
      {
         PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
         DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      };

      private static bool _IsModel(Document doc) =>
         doc.DocumentType is DocumentTypeEnum.kPartDocumentObject or DocumentTypeEnum.kAssemblyDocumentObject;

      private static bool _HasDisplay(Document doc) => _IsModel(doc) || doc.DocumentType == DocumentTypeEnum.kPresentationDocumentObject;

      private static Parameters? _Parameters(Document doc) => doc switch
      {
         PartDocument part => part.ComponentDefinition.Parameters,
         AssemblyDocument assembly => assembly.ComponentDefinition.Parameters,
         DrawingDocument drawing => drawing.Parameters,
         _ => null,
      };

      /// <summary>A part's or an assembly's definition, which holds the BOM settings; reached late-bound, as both kinds have them.</summary>
      private static object _Definition(Document doc) =>
         (object?)(doc as PartDocument)?.ComponentDefinition ?? ((AssemblyDocument)doc).ComponentDefinition;

      public static DocumentSettingsInfo GetGeneralSettings(Document doc)
      {
         UnitsOfMeasure units = doc.UnitsOfMeasure;
         var info = new DocumentSettingsInfo
         {
            LengthUnits = units.LengthUnits.ToString(),
            AngleUnits = units.AngleUnits.ToString(),
            MassUnits = units.MassUnits.ToString(),
            TimeUnits = units.TimeUnits.ToString(),
         };
         if (_IsModel(doc))
         {
            info.ActiveLightingStyle = doc.ActiveLightingStyle?.Name;
            info.ActiveStandardStyle = doc.ActiveStandardStyle?.Name;
            info.ActiveMaterial = (doc as PartDocument)?.ActiveMaterial?.DisplayName;
            info.ActiveAppearance = (doc as PartDocument)?.ActiveAppearance?.DisplayName;
            info.BOMSettings = _GetBomSettings(_Definition(doc));
         }
         if (_HasDisplay(doc))
         {
            info.DisplaySettings = _GetDisplaySettings(doc.DisplaySettings);
         }
         if (_Parameters(doc) is Parameters parameters)
         {
            info.SketchSettings = _GetSketchSettings(doc.SketchSettings, doc is DrawingDocument);
            info.ParameterSettings = _GetParameterSettings(parameters);
         }
         if (doc is DrawingDocument drawing)
         {
            info.DrawingSettings = _GetDrawingSettings(drawing);
         }
         return info;
      }

      private static BomSettingsInfo _GetBomSettings(dynamic definition)
      {
         BOMQuantity quantity = definition.BOMQuantity;
         quantity.GetBaseQuantity(out BOMQuantityTypeEnum type, out object baseQuantity);
         return new BomSettingsInfo
         {
            BOMStructure = ((BOMStructureEnum)definition.BOMStructure).ToString(),
            BOMQuantityType = type.ToString(),
            BOMBaseQuantity = (baseQuantity as Parameter)?.Name,
            BOMBaseUnits = quantity.BaseUnits,
            BOMUnitQuantity = quantity.UnitQuantity,
         };
      }

      private static SketchSettingsInfo _GetSketchSettings(SketchSettings sketch, bool drawing) => new()
      {
         XSnapSpacing = sketch.XSnapSpacing,
         YSnapSpacing = sketch.YSnapSpacing,
         MinorLinesPerMajorGridLine = sketch.MinorLinesPerMajorGridLine,
         SnapsPerMinorGrid = sketch.SnapsPerMinor,
         DisplayLineWeights = drawing ? sketch.DisplayLineWeights : null,
         LineWeightType = drawing ? sketch.LineWeightType.ToString() : null,
      };

      private static DisplaySettingsInfo _GetDisplaySettings(DisplaySettings display) => new()
      {
         DisplayMode = display.DisplayMode.ToString(),
         ProjectionType = display.ProjectionType.ToString(),
         RayTracingEnabled = display.RayTracingEnabled,
         RayTracingQuality = display.RayTracingQuality.ToString(),
         DepthDimmingEnabled = display.DepthDimmingEnabled,
         ShowAmbientShadows = display.ShowAmbientShadows,
         ShowGroundPlane = display.ShowGroundPlane,
         ShowGroundReflections = display.ShowGroundReflections,
         ShowGroundShadows = display.ShowGroundShadows,
         ShowObjectShadows = display.ShowObjectShadows,
         TexturesEnabled = display.TexturesEnabled,
         DisplaySilhouettes = display.DisplaySilhouettes,
         EdgeColor = _Text(display.EdgeColor),
         HiddenLineDimmingPercent = display.HiddenLineDimmingPercent,
      };

      private static ParameterSettingsInfo _GetParameterSettings(Parameters parameters) => new()
      {
         TotalParameterCount = parameters.Count,
         ModelParametersCount = parameters.OfType<ModelParameter>().Count(),
         ReferenceParametersCount = parameters.OfType<ReferenceParameter>().Count(),
         UserParametersCount = parameters.UserParameters.Cast<object>().Count(),
         ExternalParameterTableCount = parameters.ParameterTables.Count,
         ExternalParameterTableFiles = parameters.ParameterTables.Cast<ParameterTable>().Select(table => table.FileName).ToList(),
         CustomParameterGroupsCount = parameters.CustomParameterGroups.Count,
         DerivedParameterTablesCount = parameters.DerivedParameterTables.Count,
         AngularDimensionPrecision = parameters.AngularDimensionPrecision,
         LinearDimensionPrecision = parameters.LinearDimensionPrecision,
         DimensionDisplayType = parameters.DimensionDisplayType.ToString(),
         DisplayParameterAsExpression = parameters.DisplayParameterAsExpression,
      };

      private static DrawingSettingsInfo _GetDrawingSettings(DrawingDocument drawing)
      {
         DrawingSettings settings = drawing.DrawingSettings;
         SheetSettings sheet = drawing.SheetSettings;
         return new DrawingSettingsInfo
         {
            AlwaysUseBitmapsForShadedViews = settings.AlwaysUseBitmapsForShadedViews,
            ApplySpecularEffect = settings.ApplySpecularEffect,
            BitmapResolution = settings.BitmapResolution,
            CrossHatchClipping = settings.CrossHatchClipping,
            CustomPropertySourceFile = settings.CustomPropertySourceFile,
            DeferUpdates = settings.DeferUpdates,
            DimensionTextAlignment = settings.DimensionTextAlignment.ToString(),
            HighlightInvalidAnnotations = settings.HighlightInvalidAnnotations,
            InvalidFeatureBasedAnnotationsColor = _Text(settings.InvalidFeatureBasedAnnotationsColor),
            PreserveOrphanedAnnotations = settings.PreserveOrphanedAnnotations,
            ReflectionEnvironmentFilePath = settings.ReflectionEnvironmentFilePath,
            ReflectionEnvironmentUseApplicationOptions = settings.ReflectionEnvironmentUseApplicationOptions,
            SheetSettings = new SheetSettingsInfo
            {
               SheetLabel = sheet.SheetLabel,
               SheetColor = _Text(sheet.SheetColor),
               SheetOutlineColor = _Text(sheet.SheetOutlineColor),
               SheetEntityHighlightColor = _Text(sheet.SheetEntityHighlightColor),
               SheetEntitySelectionColor = _Text(sheet.SheetEntitySelectionColor),
            },
         };
      }

      /// <summary>
      /// Applies each field given (units by their name, kMillimeterLengthUnits, or their word,
      /// millimeter): what is set goes into the updated settings under the field's JSON path, what
      /// is refused or cannot be set (read-only, or not of the document's type) into the warnings.
      /// </summary>
      public static void ApplyGeneralSettingsUpdates(Application invApp, Document doc, DocumentSettingsInfo settings, UpdateDocumentSettings result)
      {
         UnitsOfMeasure units = doc.UnitsOfMeasure;
         _Apply(result, "lengthUnits", settings.LengthUnits, () => units.LengthUnits = _Units(settings.LengthUnits, "Length"));
         _Apply(result, "angleUnits", settings.AngleUnits, () => units.AngleUnits = _Units(settings.AngleUnits, "Angle"));
         _Apply(result, "massUnits", settings.MassUnits, () => units.MassUnits = _Units(settings.MassUnits, "Mass"));
         _Apply(result, "timeUnits", settings.TimeUnits, () => units.TimeUnits = _Units(settings.TimeUnits, "Time"));
         if (_IsModel(doc))
         {
            _Apply(result, "activeLightingStyle", settings.ActiveLightingStyle, () => (doc.ActiveLightingStyle = doc.LightingStyles[settings.ActiveLightingStyle]).Name);
            _Apply(result, "activeStandardStyle", settings.ActiveStandardStyle, () => (doc.ActiveStandardStyle = doc.DrawingStandardStyles[settings.ActiveStandardStyle]).Name);
            if (doc is PartDocument part)
            {
               _Apply(result, "activeMaterial", settings.ActiveMaterial,
                  () => (part.ActiveMaterial = _Asset(invApp, doc, settings.ActiveMaterial, AssetTypeEnum.kAssetTypeMaterial)).DisplayName);
               _Apply(result, "activeAppearance", settings.ActiveAppearance,
                  () => (part.ActiveAppearance = _Asset(invApp, doc, settings.ActiveAppearance, AssetTypeEnum.kAssetTypeAppearance)).DisplayName);
            }
            if (settings.BOMSettings != null)
            {
               _ApplyBomSettings(_Definition(doc), _Parameters(doc)!, settings.BOMSettings, result);
            }
         }
         if (_HasDisplay(doc) && settings.DisplaySettings != null)
         {
            _ApplyDisplaySettings(invApp, doc.DisplaySettings, settings.DisplaySettings, result);
         }
         if (_Parameters(doc) is Parameters parameters)
         {
            if (settings.SketchSettings != null)
            {
               _ApplySketchSettings(doc.SketchSettings, doc is DrawingDocument, settings.SketchSettings, result);
            }
            if (settings.ParameterSettings != null)
            {
               _ApplyParameterSettings(parameters, settings.ParameterSettings, result);
            }
         }
         if (doc is DrawingDocument drawing && settings.DrawingSettings != null)
         {
            _ApplyDrawingSettings(invApp, drawing, settings.DrawingSettings, result);
         }
         _WarnUnapplied(doc, settings, result);
      }

      private static void _ApplyBomSettings(dynamic definition, Parameters parameters, BomSettingsInfo given, UpdateDocumentSettings result)
      {
         BOMQuantity quantity = definition.BOMQuantity;
         _Apply(result, "bomSettings.bomStructure", given.BOMStructure, () =>
         {
            BOMStructureEnum structure = _Enum<BOMStructureEnum>(given.BOMStructure);
            definition.BOMStructure = structure;
            return structure;
         });
         // a parameter quantity takes the parameter given, else the one it had
         _Apply(result, "bomSettings.bomQuantityType", given.BOMQuantityType, () =>
         {
            BOMQuantityTypeEnum type = _Enum<BOMQuantityTypeEnum>(given.BOMQuantityType);
            quantity.GetBaseQuantity(out _, out object current);
            string? name = given.BOMBaseQuantity ?? (current as Parameter)?.Name;
            quantity.SetBaseQuantity(type, type == BOMQuantityTypeEnum.kEachBOMQuantity ? null
               : parameters[name ?? throw new ArgumentException("a parameter quantity needs its parameter (bomBaseQuantity)")]);
            return type;
         });
         _Apply(result, "bomSettings.bomBaseQuantity", given.BOMBaseQuantity, () =>
         {
            quantity.GetBaseQuantity(out BOMQuantityTypeEnum type, out _);
            if (type != BOMQuantityTypeEnum.kParameterBOMQuantity)
            {
               throw new ArgumentException("only a parameter quantity (kParameterBOMQuantity) has a base quantity");
            }
            quantity.SetBaseQuantity(type, parameters[given.BOMBaseQuantity]);
            return given.BOMBaseQuantity;
         });
         _Apply(result, "bomSettings.bomBaseUnits", given.BOMBaseUnits, () => quantity.BaseUnits = given.BOMBaseUnits);
      }

      private static void _ApplySketchSettings(SketchSettings sketch, bool drawing, SketchSettingsInfo given, UpdateDocumentSettings result)
      {
         const string at = "sketchSettings.";
         _Apply(result, at + "xSnapSpacing", given.XSnapSpacing, () => sketch.XSnapSpacing = given.XSnapSpacing!.Value);
         _Apply(result, at + "ySnapSpacing", given.YSnapSpacing, () => sketch.YSnapSpacing = given.YSnapSpacing!.Value);
         _Apply(result, at + "minorLinesPerMajorGridLine", given.MinorLinesPerMajorGridLine, () => sketch.MinorLinesPerMajorGridLine = given.MinorLinesPerMajorGridLine!.Value);
         _Apply(result, at + "snapsPerMinorGrid", given.SnapsPerMinorGrid, () => sketch.SnapsPerMinor = given.SnapsPerMinorGrid!.Value);
         if (drawing)
         {
            _Apply(result, at + "displayLineWeights", given.DisplayLineWeights, () => sketch.DisplayLineWeights = given.DisplayLineWeights!.Value);
            _Apply(result, at + "lineWeightType", given.LineWeightType, () => sketch.LineWeightType = _Enum<LineWeightTypeEnum>(given.LineWeightType));
         }
      }

      private static void _ApplyDisplaySettings(Application invApp, DisplaySettings display, DisplaySettingsInfo given, UpdateDocumentSettings result)
      {
         const string at = "displaySettings.";
         _Apply(result, at + "displayMode", given.DisplayMode, () => display.DisplayMode = _Enum<DisplayModeEnum>(given.DisplayMode));
         _Apply(result, at + "projectionType", given.ProjectionType, () => display.ProjectionType = _Enum<ProjectionTypeEnum>(given.ProjectionType));
         _Apply(result, at + "rayTracingEnabled", given.RayTracingEnabled, () => display.RayTracingEnabled = given.RayTracingEnabled!.Value);
         _Apply(result, at + "rayTracingQuality", given.RayTracingQuality, () => display.RayTracingQuality = _Enum<RayTracingQualityEnum>(given.RayTracingQuality));
         _Apply(result, at + "depthDimmingEnabled", given.DepthDimmingEnabled, () => display.DepthDimmingEnabled = given.DepthDimmingEnabled!.Value);
         _Apply(result, at + "showAmbientShadows", given.ShowAmbientShadows, () => display.ShowAmbientShadows = given.ShowAmbientShadows!.Value);
         _Apply(result, at + "showGroundPlane", given.ShowGroundPlane, () => display.ShowGroundPlane = given.ShowGroundPlane!.Value);
         _Apply(result, at + "showGroundReflections", given.ShowGroundReflections, () => display.ShowGroundReflections = given.ShowGroundReflections!.Value);
         _Apply(result, at + "showGroundShadows", given.ShowGroundShadows, () => display.ShowGroundShadows = given.ShowGroundShadows!.Value);
         _Apply(result, at + "showObjectShadows", given.ShowObjectShadows, () => display.ShowObjectShadows = given.ShowObjectShadows!.Value);
         _Apply(result, at + "texturesEnabled", given.TexturesEnabled, () => display.TexturesEnabled = given.TexturesEnabled!.Value);
         _Apply(result, at + "displaySilhouettes", given.DisplaySilhouettes, () => display.DisplaySilhouettes = given.DisplaySilhouettes!.Value);
         _Apply(result, at + "edgeColor", given.EdgeColor, () => display.EdgeColor = _Color(invApp, given.EdgeColor));
         _Apply(result, at + "hiddenLineDimmingPercent", given.HiddenLineDimmingPercent, () => display.HiddenLineDimmingPercent = given.HiddenLineDimmingPercent!.Value);
      }

      private static void _ApplyParameterSettings(Parameters parameters, ParameterSettingsInfo given, UpdateDocumentSettings result)
      {
         const string at = "parameterSettings.";
         _Apply(result, at + "angularDimensionPrecision", given.AngularDimensionPrecision, () => parameters.AngularDimensionPrecision = given.AngularDimensionPrecision!.Value);
         _Apply(result, at + "linearDimensionPrecision", given.LinearDimensionPrecision, () => parameters.LinearDimensionPrecision = given.LinearDimensionPrecision!.Value);
         _Apply(result, at + "dimensionDisplayType", given.DimensionDisplayType, () => parameters.DimensionDisplayType = _Enum<DimensionDisplayTypeEnum>(given.DimensionDisplayType));
         _Apply(result, at + "displayParameterAsExpression", given.DisplayParameterAsExpression, () => parameters.DisplayParameterAsExpression = given.DisplayParameterAsExpression!.Value);
      }

      private static void _ApplyDrawingSettings(Application invApp, DrawingDocument drawing, DrawingSettingsInfo given, UpdateDocumentSettings result)
      {
         DrawingSettings settings = drawing.DrawingSettings;
         const string at = "drawingSettings.";
         _Apply(result, at + "alwaysUseBitmapsForShadedViews", given.AlwaysUseBitmapsForShadedViews, () => settings.AlwaysUseBitmapsForShadedViews = given.AlwaysUseBitmapsForShadedViews!.Value);
         _Apply(result, at + "applySpecularEffect", given.ApplySpecularEffect, () => settings.ApplySpecularEffect = given.ApplySpecularEffect!.Value);
         _Apply(result, at + "bitmapResolution", given.BitmapResolution, () => settings.BitmapResolution = given.BitmapResolution!.Value);
         _Apply(result, at + "crossHatchClipping", given.CrossHatchClipping, () => settings.CrossHatchClipping = given.CrossHatchClipping!.Value);
         _Apply(result, at + "deferUpdates", given.DeferUpdates, () => settings.DeferUpdates = given.DeferUpdates!.Value);
         _Apply(result, at + "dimensionTextAlignment", given.DimensionTextAlignment, () => settings.DimensionTextAlignment = _Enum<DimensionTextAlignmentEnum>(given.DimensionTextAlignment));
         _Apply(result, at + "highlightInvalidAnnotations", given.HighlightInvalidAnnotations, () => settings.HighlightInvalidAnnotations = given.HighlightInvalidAnnotations!.Value);
         _Apply(result, at + "preserveOrphanedAnnotations", given.PreserveOrphanedAnnotations, () => settings.PreserveOrphanedAnnotations = given.PreserveOrphanedAnnotations!.Value);
         if (given.SheetSettings is SheetSettingsInfo sheetGiven)
         {
            SheetSettings sheet = drawing.SheetSettings;
            const string sheetAt = at + "sheetSettings.";
            _Apply(result, sheetAt + "sheetLabel", sheetGiven.SheetLabel, () => sheet.SheetLabel = sheetGiven.SheetLabel);
            _Apply(result, sheetAt + "sheetColor", sheetGiven.SheetColor, () => sheet.SheetColor = _Color(invApp, sheetGiven.SheetColor));
            _Apply(result, sheetAt + "sheetOutlineColor", sheetGiven.SheetOutlineColor, () => sheet.SheetOutlineColor = _Color(invApp, sheetGiven.SheetOutlineColor));
            _Apply(result, sheetAt + "sheetEntityHighlightColor", sheetGiven.SheetEntityHighlightColor, () => sheet.SheetEntityHighlightColor = _Color(invApp, sheetGiven.SheetEntityHighlightColor));
            _Apply(result, sheetAt + "sheetEntitySelectionColor", sheetGiven.SheetEntitySelectionColor, () => sheet.SheetEntitySelectionColor = _Color(invApp, sheetGiven.SheetEntitySelectionColor));
         }
      }

      /// <summary>Sets one field given (null or empty is not given), recording what was set or why it was refused.</summary>
      private static void _Apply(UpdateDocumentSettings result, string path, object? value, Func<object> apply)
      {
         if (value == null || value is "")
         {
            return;
         }
         try
         {
            result.UpdatedSettings[path] = _Text(apply());
         }
         catch (Exception ex)
         {
            result.Warnings.Add($"{path}: {ex.Message}");
         }
      }

      /// <summary>Each field given that was neither set nor refused: read-only, or not of the document's type.</summary>
      private static void _WarnUnapplied(Document doc, DocumentSettingsInfo settings, UpdateDocumentSettings result)
      {
         IEnumerable<string> Given(JsonNode? node, string path) => node switch
         {
            null => Enumerable.Empty<string>(),
            JsonObject fields => fields.SelectMany(field => Given(field.Value, path.Length == 0 ? field.Key : $"{path}.{field.Key}")),
            JsonValue value when value.TryGetValue(out string? text) && text == "" => Enumerable.Empty<string>(),
            _ => new[] { path },
         };
         foreach (string path in Given(JsonSerializer.SerializeToNode(settings, _PathOptions), ""))
         {
            if (!result.UpdatedSettings.ContainsKey(path) && !result.Warnings.Any(warning => warning.StartsWith(path + ":")))
            {
               result.Warnings.Add($"{path}: cannot be set on a {doc.DocumentType} document");
            }
         }
      }

      private static UnitsTypeEnum _Units(string value, string kind) =>
         (UnitsTypeEnum)Enum.Parse(typeof(UnitsTypeEnum), Enum.GetNames(typeof(UnitsTypeEnum)).FirstOrDefault(unit => unit.EndsWith(kind + "Units")
            && (string.Equals(unit, value, StringComparison.OrdinalIgnoreCase) || string.Equals(unit, $"k{value}{kind}Units", StringComparison.OrdinalIgnoreCase)))
            ?? throw new ArgumentException($"unknown units '{value}'"));

      private static T _Enum<T>(string value) where T : struct, Enum
      {
         string word = value.Replace(" ", "");
         string[] names = Enum.GetNames(typeof(T));
         string[] matches = names.Where(name => string.Equals(name, word, StringComparison.OrdinalIgnoreCase)).ToArray();
         if (matches.Length == 0)
         {
            matches = names.Where(name => name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
         }
         return matches.Length == 1 ? (T)Enum.Parse(typeof(T), matches[0])
            : throw new ArgumentException($"unknown value '{value}' (one of {string.Join(", ", names)})");
      }

      private static Asset _Asset(Application invApp, Document doc, string name, AssetTypeEnum assetType) =>
         MaterialUtil.GetDocumentAsset(invApp, doc, name, assetType)
            ?? throw new ArgumentException($"no {(assetType == AssetTypeEnum.kAssetTypeMaterial ? "material" : "appearance")} is named '{name}'");

      private static Color _Color(Application invApp, string text)
      {
         Match match = Regex.Match(text, @"^\s*RGB\s*\(\s*(\d+)\s*,\s*(\d+)\s*,\s*(\d+)\s*\)\s*$", RegexOptions.IgnoreCase);
         byte Channel(int group) => byte.TryParse(match.Groups[group].Value, out byte channel) ? channel : throw new ArgumentException($"'{text}' has a channel over 255");
         return match.Success ? invApp.TransientObjects.CreateColor(Channel(1), Channel(2), Channel(3))
            : throw new ArgumentException($"'{text}' is not a colour RGB(r,g,b)");
      }

      private static string _Text(object value) => value switch
      {
         bool flag => flag ? "true" : "false",
         Color color => $"RGB({color.Red},{color.Green},{color.Blue})",
         _ => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "",
      };
   }
}
