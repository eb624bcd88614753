// This program's own helper of get_document_settings and edit_document_settings: a document's
// settings as its type has them, read into DocumentSettingsInfo and applied from it field by field.
using System.Globalization;
using System.Reflection;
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
   /// drawing and sheet settings to drawings. The sketch, display, parameter, drawing and sheet
   /// settings are the host's settings objects' members of the fields' names. Colours read
   /// "RGB(r,g,b)", snap spacings are in centimetres, and an enumerated value is given by its name
   /// or by a word of it that no other name holds ("Phantom" for kPhantomBOMStructure).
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
            info.DisplaySettings = (DisplaySettingsInfo)_Read(typeof(DisplaySettingsInfo), doc.DisplaySettings, typeof(DisplaySettings));
         }
         if (_Parameters(doc) is Parameters parameters)
         {
            info.SketchSettings = (SketchSettingsInfo)_Read(typeof(SketchSettingsInfo), doc.SketchSettings, typeof(SketchSettings));
            if (doc is not DrawingDocument)
            {
               info.SketchSettings.DisplayLineWeights = null;
               info.SketchSettings.LineWeightType = null;
            }
            info.ParameterSettings = (ParameterSettingsInfo)_Read(typeof(ParameterSettingsInfo), parameters, typeof(Parameters));
            info.ParameterSettings.TotalParameterCount = parameters.Count;
            info.ParameterSettings.ModelParametersCount = parameters.OfType<ModelParameter>().Count();
            info.ParameterSettings.ReferenceParametersCount = parameters.OfType<ReferenceParameter>().Count();
            info.ParameterSettings.UserParametersCount = parameters.UserParameters.Cast<object>().Count();
            info.ParameterSettings.ExternalParameterTableCount = parameters.ParameterTables.Count;
            info.ParameterSettings.ExternalParameterTableFiles = parameters.ParameterTables.Cast<ParameterTable>().Select(table => table.FileName).ToList();
         }
         if (doc is DrawingDocument drawing)
         {
            info.DrawingSettings = (DrawingSettingsInfo)_Read(typeof(DrawingSettingsInfo), drawing.DrawingSettings, typeof(DrawingSettings));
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

      /// <summary>
      /// The fields of a settings DTO read from the host's settings object (of that interface) by
      /// name: enumerated values by name, colours as RGB(r,g,b), a nested settings object into its
      /// own DTO; a field the host has no member for stays null.
      /// </summary>
      private static object _Read(Type infoType, object host, Type hostType)
      {
         object info = Activator.CreateInstance(infoType);
         foreach (PropertyInfo field in infoType.GetProperties())
         {
            if (hostType.GetProperty(field.Name) is PropertyInfo member)
            {
               object value = member.GetValue(host);
               field.SetValue(info, value is Enum or Color ? _Text(value)
                  : member.PropertyType.IsInterface ? _Read(field.PropertyType, value, member.PropertyType) : value);
            }
         }
         return info;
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
            _Write(invApp, doc.DisplaySettings, typeof(DisplaySettings), settings.DisplaySettings, "displaySettings.", result);
         }
         if (_Parameters(doc) is Parameters parameters)
         {
            if (settings.SketchSettings != null)
            {
               // the line weights are a drawing's
               string[] skipped = doc is DrawingDocument ? [] : [nameof(SketchSettingsInfo.DisplayLineWeights), nameof(SketchSettingsInfo.LineWeightType)];
               _Write(invApp, doc.SketchSettings, typeof(SketchSettings), settings.SketchSettings, "sketchSettings.", result, skipped);
            }
            if (settings.ParameterSettings != null)
            {
               _Write(invApp, parameters, typeof(Parameters), settings.ParameterSettings, "parameterSettings.", result);
            }
         }
         if (doc is DrawingDocument drawing && settings.DrawingSettings != null)
         {
            _Write(invApp, drawing.DrawingSettings, typeof(DrawingSettings), settings.DrawingSettings, "drawingSettings.", result);
         }
         _WarnUnapplied(doc, settings, result);
      }

      private static void _ApplyBomSettings(dynamic definition, Parameters parameters, BomSettingsInfo given, UpdateDocumentSettings result)
      {
         BOMQuantity quantity = definition.BOMQuantity;
         _Apply(result, "bomSettings.bomStructure", given.BOMStructure, () =>
         {
            BOMStructureEnum structure = (BOMStructureEnum)_Enum(typeof(BOMStructureEnum), given.BOMStructure);
            definition.BOMStructure = structure;
            return structure;
         });
         // a parameter quantity takes the parameter given, else the one it had
         _Apply(result, "bomSettings.bomQuantityType", given.BOMQuantityType, () =>
         {
            var type = (BOMQuantityTypeEnum)_Enum(typeof(BOMQuantityTypeEnum), given.BOMQuantityType);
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

      /// <summary>
      /// Sets each field given on the host's settings object (of that interface) member of its name,
      /// a nested settings DTO on the nested object; a field with no such member, or one that is
      /// read-only, is left to the warnings of what was not applied.
      /// </summary>
      private static void _Write(Application invApp, object host, Type hostType, object given, string path, UpdateDocumentSettings result, params string[] skipped)
      {
         foreach (PropertyInfo field in given.GetType().GetProperties().Where(field => !skipped.Contains(field.Name)))
         {
            object? value = field.GetValue(given);
            string fieldPath = path + (field.GetCustomAttribute<JsonPropertyNameAttribute>()?.Name ?? JsonNamingPolicy.CamelCase.ConvertName(field.Name));
            if (value == null || hostType.GetProperty(field.Name) is not PropertyInfo member)
            {
               continue;
            }
            if (member.PropertyType.IsInterface && member.PropertyType != typeof(Color))
            {
               _Write(invApp, member.GetValue(host), member.PropertyType, value, fieldPath + ".", result);
            }
            else if (member.CanWrite)
            {
               _Apply(result, fieldPath, value, () =>
               {
                  object set = member.PropertyType.IsEnum ? _Enum(member.PropertyType, (string)value)
                     : member.PropertyType == typeof(Color) ? _Color(invApp, (string)value) : value;
                  member.SetValue(host, set);
                  return set;
               });
            }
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
            // a member set by name throws the host's refusal wrapped
            result.Warnings.Add($"{path}: {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}");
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

      private static object _Enum(Type enumType, string value)
      {
         string word = value.Replace(" ", "");
         string[] names = Enum.GetNames(enumType);
         string[] matches = names.Where(name => string.Equals(name, word, StringComparison.OrdinalIgnoreCase)).ToArray();
         if (matches.Length == 0)
         {
            matches = names.Where(name => name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
         }
         return matches.Length == 1 ? Enum.Parse(enumType, matches[0])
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
