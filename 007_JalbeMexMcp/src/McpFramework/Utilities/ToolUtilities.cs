// This program's own helpers of the tools: name patterns and object search, materials and
// appearances, properties, document settings, projects, and the caches of paged results.
// The host's objects of many kinds are reached late-bound (by member name), as the host answers so.
using System.IO;
using System.Text.RegularExpressions;
using JalbeMex.Mcp.Tools;
using JalbeMex.Mcp.Utilities;
using Inventor;
using Microsoft.VisualBasic;

namespace JalbeMex.McpFramework.Utilities
{
   public static class ObjectFinderUtil
   {
      /// <summary>
      /// Each pattern matches a whole name, case-insensitively; one that is no valid regular
      /// expression is taken literally.
      /// </summary>
      public static List<Regex> CompileNamePatterns(List<string> patterns)
      {
         return patterns.Select(pattern =>
         {
            try
            {
               return new Regex($"^(?:{pattern})$", RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
               return new Regex($"^{Regex.Escape(pattern)}$", RegexOptions.IgnoreCase);
            }
         }).ToList();
      }

      /// <summary>"top/sub:1/solid1" gives ("top/sub:1", "solid1"); a name without '/' has no path.</summary>
      public static (string path, string name) ExtractOccurrencePathFromName(string name)
      {
         int last = name.LastIndexOf('/');
         return last < 0 ? ("", name) : (name.Substring(0, last), name.Substring(last + 1));
      }

      /// <summary>Where each kind of object is found, from the document, as member names.</summary>
      private static readonly Dictionary<DocumentObjectType, string> _Paths = new()
      {
         [DocumentObjectType.BrowserNode] = "BrowserPanes.ActivePane.TopNode.BrowserNodes",
         [DocumentObjectType.AnyOccurrence] = "ComponentDefinition.Occurrences",
         [DocumentObjectType.AssemblyOccurrence] = "ComponentDefinition.Occurrences",
         [DocumentObjectType.PartOccurrence] = "ComponentDefinition.Occurrences",
         [DocumentObjectType.AssemblyJoint] = "ComponentDefinition.Joints",
         [DocumentObjectType.ReferencedComponent] = "ComponentDefinition.ReferenceComponents.DerivedPartComponents",
         [DocumentObjectType.Feature] = "ComponentDefinition.Features",
         [DocumentObjectType.WorkPlane] = "ComponentDefinition.WorkPlanes",
         [DocumentObjectType.WorkAxis] = "ComponentDefinition.WorkAxes",
         [DocumentObjectType.WorkPoint] = "ComponentDefinition.WorkPoints",
         [DocumentObjectType.UserCoordinateSystem] = "ComponentDefinition.UserCoordinateSystems",
         [DocumentObjectType.AssemblyConstraint] = "ComponentDefinition.Constraints",
         [DocumentObjectType.ClientBrowserNodeDefinition] = "BrowserPanes.ActivePane.ClientBrowserNodeDefinitions",
         [DocumentObjectType.SurfaceBody] = "ComponentDefinition.SurfaceBodies",
         [DocumentObjectType.Face] = "ComponentDefinition.SurfaceBodies.*.Faces",
         [DocumentObjectType.PlanarSketch] = "ComponentDefinition.Sketches",
         [DocumentObjectType.Sketch3D] = "ComponentDefinition.Sketches3D",
         [DocumentObjectType.SheetFormat] = "SheetFormats",
         [DocumentObjectType.BorderDefinition] = "BorderDefinitions",
         [DocumentObjectType.TitleBlockDefinition] = "TitleBlockDefinitions",
         [DocumentObjectType.Border] = "Sheets.*.Border",
         [DocumentObjectType.TitleBlock] = "Sheets.*.TitleBlock",
         [DocumentObjectType.DrawingView] = "ActiveSheet.DrawingViews",
         [DocumentObjectType.DrawingSheet] = "Sheets",
         [DocumentObjectType.DrawingSketch] = "ActiveSheet.Sketches",
         [DocumentObjectType.DrawingSymbol] = "ActiveSheet.SketchedSymbols",
         [DocumentObjectType.DrawingBalloon] = "ActiveSheet.Balloons",
         [DocumentObjectType.DrawingNote] = "ActiveSheet.DrawingNotes",
         [DocumentObjectType.DrawingRevisionTable] = "ActiveSheet.RevisionTables",
         [DocumentObjectType.DrawingRevisionCloud] = "ActiveSheet.RevisionClouds",
         [DocumentObjectType.DrawingDimension] = "ActiveSheet.DrawingDimensions",
         [DocumentObjectType.PartsList] = "ActiveSheet.PartsLists",
         [DocumentObjectType.HoleTable] = "ActiveSheet.HoleTables",
      };

      internal static IEnumerable<object> _Items(object? collection) =>
         (collection as System.Collections.IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

      /// <summary>The objects of the kind in the document whose name matches a pattern.</summary>
      public static IEnumerable<object> FindObjects(Document doc, DocumentObjectType objectType, List<Regex> namePatterns)
      {
         IEnumerable<object> found = new object[] { doc };
         foreach (string member in _Paths[objectType].Split('.'))
         {
            found = member == "*"
               ? found.SelectMany(collection => _Items(collection))
               : found.Select(obj => ObjectInfoUtil.GetMember(obj, member)).Where(obj => obj != null);
         }
         found = found.SelectMany(collection => collection is System.Collections.IEnumerable ? _Items(collection) : new[] { collection });
         if (objectType == DocumentObjectType.PartOccurrence || objectType == DocumentObjectType.AssemblyOccurrence)
         {
            bool assemblies = objectType == DocumentObjectType.AssemblyOccurrence;
            found = found.Where(obj => (obj as ComponentOccurrence)?.Definition is AssemblyComponentDefinition == assemblies);
         }
         return found.Where(obj => namePatterns.Any(pattern => pattern.IsMatch(ObjectInfoUtil.GetObjectTypeAndName(obj).name))).ToList();
      }
   }

   public static class MaterialUtil
   {
      /// <summary>
      /// Adds the assets that match every filter (property name: regular expression on its text).
      /// </summary>
      public static void FindMaterials(object assets, List<MaterialInfo> materialInfos, Dictionary<string, string>? filter)
      {
         foreach (object asset in (System.Collections.IEnumerable)assets)
         {
            bool matches = filter == null || filter.All(entry =>
               Regex.IsMatch(ObjectInfoUtil.GetMember(asset, char.ToUpperInvariant(entry.Key[0]) + entry.Key.Substring(1))?.ToString() ?? "", entry.Value, RegexOptions.IgnoreCase));
            if (matches)
            {
               materialInfos.Add(new MaterialInfo
               {
                  DisplayName = ObjectInfoUtil.GetMember(asset, "DisplayName")?.ToString(),
                  AssetType = ObjectInfoUtil.GetMember(asset, "AssetType")?.ToString(),
                  CategoryName = ObjectInfoUtil.GetMember(asset, "CategoryName")?.ToString(),
                  Description = ObjectInfoUtil.GetMember(asset, "Description")?.ToString(),
               });
            }
         }
      }

      /// <summary>
      /// Gives the object the appearance of that name, from the document or else from the active
      /// library or any library (copied into the document first).
      /// </summary>
      public static bool ApplyAppearanceToObject(Application invApp, Document doc, object obj, string appearanceName)
      {
         bool named(object asset) => string.Equals(ObjectInfoUtil.GetMember(asset, "DisplayName")?.ToString(), appearanceName, StringComparison.OrdinalIgnoreCase);
         object? appearance = _Items(ObjectInfoUtil.GetMember(doc, "AppearanceAssets")).FirstOrDefault(named);
         if (appearance == null)
         {
            IEnumerable<object> libraries = new object[] { invApp.ActiveAppearanceLibrary }.Concat(_Items(invApp.AssetLibraries));
            appearance = libraries.SelectMany(library => _Items(ObjectInfoUtil.GetMember(library, "AppearanceAssets"))).FirstOrDefault(named);
            if (appearance == null)
            {
               return false;
            }
            appearance = Interaction.CallByName(appearance, "CopyTo", CallType.Method, doc);
         }
         try
         {
            Interaction.CallByName(obj, "Appearance", CallType.Let, appearance);
            return true;
         }
         catch
         {
            return false;
         }
      }

      private static IEnumerable<object> _Items(object? collection) => ObjectFinderUtil._Items(collection);
   }

   public static class PropertyUtil
   {
      /// <summary>The set that holds a document's custom properties (the user-defined set of OLE).</summary>
      private const string CustomPropertySetInternalName = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

      public static PropertyItem CreatePropertyItem(Application invApp, Document doc, PropertySet propSet, Property prop)
      {
         return new PropertyItem
         {
            ID = ObjectInfoUtil.GetMember(prop, "PropId") as int?,
            Name = prop.Name,
            DisplayName = prop.DisplayName,
            Value = ObjectInfoUtil.GetMember(prop, "Value")?.ToString(),
            Expression = ObjectInfoUtil.GetMember(prop, "Expression")?.ToString(),
            SetInternalName = propSet.InternalName,
            SetDisplayName = propSet.DisplayName,
         };
      }

      /// <summary>
      /// The set a request works on: the custom set, the occurrence's own set (enabled first), or
      /// the standard set named by the first property's SetInternalName.
      /// </summary>
      public static PropertySet? GetPropertySetForRequest(PropertyRequest request, Document doc, object? creationData, out ComponentOccurrence? occurrence)
      {
         occurrence = null;
         switch (request.PropertyType)
         {
            case PropertyRequestType.InstanceProperty:
               occurrence = ComponentUtil.FindOccurrenceByPath((System.Collections.IEnumerable)(doc as AssemblyDocument)?.ComponentDefinition.Occurrences ?? new object[0], request.OccurrencePath);
               if (occurrence == null)
               {
                  return null;
               }
               occurrence.OccurrencePropertySetsEnabled = true;
               return occurrence.OccurrencePropertySets.Cast<PropertySet>().FirstOrDefault();
            case PropertyRequestType.CustomDocumentProperty:
               return _FindSet(doc, CustomPropertySetInternalName);
            default:
               return _FindSet(doc, request.Properties?.FirstOrDefault()?.SetInternalName);
         }
      }

      private static PropertySet? _FindSet(Document doc, string? internalName) =>
         doc.PropertySets.Cast<PropertySet>().FirstOrDefault(set => string.Equals(set.InternalName, internalName, StringComparison.OrdinalIgnoreCase));

      /// <summary>
      /// Sets each property's value (or expression); a custom or instance property that does not
      /// exist is added. Null when the document or the set is not found.
      /// </summary>
      public static List<PropertyItem>? HandleUpdatePropertiesRequest(Application invApp, PropertyRequest request)
      {
         Document? doc = DocumentUtil.FileName2Doc(request.FilePath, request.ModelStateName);
         PropertySet? propSet = doc == null ? null : GetPropertySetForRequest(request, doc, null, out _);
         if (propSet == null)
         {
            return null;
         }
         List<PropertyItem> updated = [];
         foreach (PropertyItem item in request.Properties ?? [])
         {
            Property? prop = propSet.Cast<Property>().FirstOrDefault(p =>
               item.ID != null ? Equals(ObjectInfoUtil.GetMember(p, "PropId"), item.ID) : p.DisplayName == item.DisplayName);
            if (prop == null)
            {
               if (request.PropertyType == PropertyRequestType.StandardDocumentProperty)
               {
                  return null;
               }
               prop = (Property)Interaction.CallByName(propSet, "Add", CallType.Method, item.Value ?? "", item.DisplayName);
            }
            else if (item.Expression != null)
            {
               Interaction.CallByName(prop, "Expression", CallType.Let, item.Expression);
            }
            else
            {
               Interaction.CallByName(prop, "Value", CallType.Let, item.Value ?? "");
            }
            updated.Add(CreatePropertyItem(invApp, doc!, propSet, prop));
         }
         return updated;
      }
   }

   /// <summary>Only the name of this type is used, as an alias in PropertyTools.cs.</summary>
   public static class PropertyExtension
   {
   }

   public static class DocumentSettingsUtil
   {
      /// <summary>The document's units; settings the document has not are left empty.</summary>
      public static DocumentSettingsInfo GetGeneralSettings(Document doc)
      {
         UnitsOfMeasure units = doc.UnitsOfMeasure;
         return new DocumentSettingsInfo
         {
            LengthUnits = units.LengthUnits.ToString(),
            AngleUnits = ObjectInfoUtil.GetMember(units, "AngleUnits")?.ToString(),
            MassUnits = ObjectInfoUtil.GetMember(units, "MassUnits")?.ToString(),
            TimeUnits = ObjectInfoUtil.GetMember(units, "TimeUnits")?.ToString(),
         };
      }

      /// <summary>
      /// Applies each unit given; what is given and cannot be set goes into the warnings.
      /// </summary>
      public static void ApplyGeneralSettingsUpdates(Application invApp, Document doc, DocumentSettingsInfo settings, UpdateDocumentSettings result)
      {
         foreach (var (name, value) in new[] { ("LengthUnits", settings.LengthUnits), ("AngleUnits", settings.AngleUnits), ("MassUnits", settings.MassUnits), ("TimeUnits", settings.TimeUnits) })
         {
            if (string.IsNullOrEmpty(value))
            {
               continue;
            }
            try
            {
               object current = Interaction.CallByName(doc.UnitsOfMeasure, name, CallType.Get);
               Interaction.CallByName(doc.UnitsOfMeasure, name, CallType.Let, Enum.Parse(current.GetType(), value));
               result.UpdatedSettings[name] = value;
            }
            catch (Exception ex)
            {
               result.Warnings.Add($"{name}: {ex.Message}");
            }
         }
      }
   }

   public static class ProjectExtension
   {
      /// <summary>The active project for an empty path, else the project file of that path.</summary>
      public static DesignProject? FileName2Project(string projectFilePath)
      {
         DesignProjectManager manager = InventorContext.InventorApplication.DesignProjectManager;
         if (string.IsNullOrEmpty(projectFilePath))
         {
            return manager?.ActiveDesignProject;
         }
         object? projects = ObjectInfoUtil.GetMember(manager, "DesignProjects");
         DesignProject? project = (projects as System.Collections.IEnumerable)?.Cast<DesignProject>()
            .FirstOrDefault(p => string.Equals(p.FullFileName, projectFilePath, StringComparison.OrdinalIgnoreCase));
         return project ?? (File.Exists(projectFilePath) ? (DesignProject)Interaction.CallByName(projects, "AddExisting", CallType.Method, projectFilePath) : null);
      }
   }

   /// <summary>get_all_open_documents results by visibility filter.</summary>
   public static class GetOpenDocumentsCache
   {
      private static readonly ToolCache<List<DocumentInfo>> _instance = new();

      public static string BuildKey(bool visibleOnly) => $"open-documents|{visibleOnly}";
      public static bool TryGet(string key, out List<DocumentInfo>? data) => _instance.TryGet(key, out data);
      public static void Set(string key, List<DocumentInfo> data) => _instance.Set(key, data);
   }

   /// <summary>find_document_objects results by document, model state, kind, patterns and action.</summary>
   public static class FindDocumentObjectsCache
   {
      private static readonly ToolCache<List<ObjectInfo>> _instance = new();

      public static string BuildKey(string path, string modelState, DocumentObjectType objectType, List<string> objectNames, ObjectAction action) =>
         $"{path}|{modelState}|{objectType}|{string.Join("|", objectNames)}|{action.ActionType}|{action.Value}";

      public static bool TryGet(string key, out List<ObjectInfo>? data) => _instance.TryGet(key, out data);
      public static void Set(string key, List<ObjectInfo> data) => _instance.Set(key, data);
   }
}
