// This program's own helpers of the tools: name patterns and object search, materials and
// appearances, properties, projects, and the caches of paged results (document settings:
// DocumentSettingsUtil.cs).
// Objects of many kinds (found objects, assets by a filter's key) are reached late-bound (by member
// name), as the host answers so.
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
      /// Adds the assets that match every filter: the key names a property of the asset (e.g.
      /// displayName), the value is a regular expression on its text; a colour reads "RGB(r,g,b)".
      /// </summary>
      public static void FindMaterials(Assets assets, List<MaterialInfo> materialInfos, Dictionary<string, string>? filter)
      {
         foreach (Asset asset in assets)
         {
            bool matches = filter == null || filter.All(entry =>
               Regex.IsMatch(_FilterText(ObjectInfoUtil.GetMember(asset, char.ToUpperInvariant(entry.Key[0]) + entry.Key.Substring(1))), entry.Value, RegexOptions.IgnoreCase));
            if (matches)
            {
               materialInfos.Add(new MaterialInfo
               {
                  DisplayName = asset.DisplayName,
                  AssetType = asset.AssetType.ToString(),
                  CategoryName = asset.CategoryName,
                  Description = asset.Description,
               });
            }
         }
      }

      private static string _FilterText(object? value) =>
         value is Color color ? $"RGB({color.Red},{color.Green},{color.Blue})" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) ?? "";

      /// <summary>
      /// The material or appearance of that name, from the document or else from the active
      /// library or any library (copied into the document first); null when none has that name.
      /// </summary>
      public static Asset? GetDocumentAsset(Application invApp, Document doc, string name, AssetTypeEnum assetType)
      {
         bool material = assetType == AssetTypeEnum.kAssetTypeMaterial;
         bool named(Asset asset) => string.Equals(asset.DisplayName, name, StringComparison.OrdinalIgnoreCase);
         Assets? documentAssets = material
            ? (doc as PartDocument)?.MaterialAssets ?? (doc as AssemblyDocument)?.MaterialAssets
            : (doc as PartDocument)?.AppearanceAssets ?? (doc as AssemblyDocument)?.AppearanceAssets;
         Asset? asset = documentAssets?.Cast<Asset>().FirstOrDefault(named);
         if (asset == null)
         {
            IEnumerable<AssetLibrary> libraries = new[] { material ? invApp.ActiveMaterialLibrary : invApp.ActiveAppearanceLibrary }.Concat(invApp.AssetLibraries.Cast<AssetLibrary>());
            asset = libraries.SelectMany(library => (material ? library.MaterialAssets : library.AppearanceAssets).Cast<Asset>()).FirstOrDefault(named)?.CopyTo(doc);
         }
         return asset;
      }

      /// <summary>
      /// Gives the object the appearance of that name, from the document or else from the active
      /// library or any library (copied into the document first).
      /// </summary>
      public static bool ApplyAppearanceToObject(Application invApp, Document doc, object obj, string appearanceName)
      {
         Asset? appearance = GetDocumentAsset(invApp, doc, appearanceName, AssetTypeEnum.kAssetTypeAppearance);
         if (appearance == null)
         {
            return false;
         }
         try
         {
            // features, bodies, faces and occurrences all take an appearance
            Interaction.CallByName(obj, "Appearance", CallType.Let, appearance);
            return true;
         }
         catch
         {
            return false;
         }
      }
   }

   public static class PropertyUtil
   {
      /// <summary>The set that holds a document's custom properties (the user-defined set of OLE).</summary>
      private const string CustomPropertySetInternalName = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";

      public static PropertyItem CreatePropertyItem(Application invApp, Document doc, PropertySet propSet, Property prop)
      {
         return new PropertyItem
         {
            ID = prop.PropId,
            Name = prop.Name,
            DisplayName = prop.DisplayName,
            Value = Convert.ToString(prop.Value, System.Globalization.CultureInfo.InvariantCulture),
            Expression = prop.Expression,
            SetInternalName = propSet.InternalName,
            SetDisplayName = propSet.DisplayName,
         };
      }

      /// <summary>
      /// The set a request works on: the custom set, the occurrence's own set (enabled first), or
      /// the standard set that the first property's SetInternalName names (by internal name, name
      /// or display name). Null when the occurrence or the set is not found.
      /// </summary>
      public static PropertySet? GetPropertySetForRequest(PropertyRequest request, Document doc, object? creationData, out ComponentOccurrence? occurrence)
      {
         occurrence = null;
         switch (request.PropertyType)
         {
            case PropertyRequestType.InstanceProperty:
               if (!(doc is AssemblyDocument assembly))
               {
                  return null;
               }
               occurrence = ComponentUtil.FindOccurrenceByPath(assembly.ComponentDefinition.Occurrences, request.OccurrencePath);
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

      private static PropertySet? _FindSet(Document doc, string? name) =>
         doc.PropertySets.Cast<PropertySet>().FirstOrDefault(set => new[] { set.InternalName, set.Name, set.DisplayName }.Contains(name, StringComparer.OrdinalIgnoreCase));

      /// <summary>
      /// Sets each property's expression or value (a property without either keeps its value). A
      /// custom or instance property is found by its display name and added when missing; a
      /// standard one is found by its id, or else its display name, and must exist. Null when the
      /// document, the set or a property cannot be had.
      /// </summary>
      public static List<PropertyItem>? HandleUpdatePropertiesRequest(Application invApp, PropertyRequest request)
      {
         Document? doc = DocumentUtil.FileName2Doc(request.FilePath, request.ModelStateName);
         PropertySet? propSet = doc == null ? null : GetPropertySetForRequest(request, doc, null, out _);
         if (propSet == null)
         {
            return null;
         }
         bool standard = request.PropertyType == PropertyRequestType.StandardDocumentProperty;
         List<PropertyItem> updated = [];
         foreach (PropertyItem item in request.Properties ?? [])
         {
            Property? prop = propSet.Cast<Property>().FirstOrDefault(p => standard && item.ID != null ? p.PropId == item.ID : p.DisplayName == item.DisplayName);
            if (prop == null)
            {
               if (standard || string.IsNullOrEmpty(item.DisplayName))
               {
                  return null;
               }
               prop = propSet.Add(item.Value ?? "", item.DisplayName);
            }
            if (item.Expression != null)
            {
               prop.Expression = item.Expression;
            }
            else if (item.Value != null)
            {
               prop.Value = item.Value;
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

   public static class ProjectExtension
   {
      /// <summary>The active project for an empty path, else the project of that file, added to the host's projects when it exists.</summary>
      public static DesignProject? FileName2Project(string projectFilePath)
      {
         DesignProjectManager manager = InventorContext.InventorApplication.DesignProjectManager;
         if (string.IsNullOrEmpty(projectFilePath))
         {
            return manager.ActiveDesignProject;
         }
         DesignProject? project = manager.DesignProjects.Cast<DesignProject>()
            .FirstOrDefault(p => string.Equals(p.FullFileName, Path.GetFullPath(projectFilePath), StringComparison.OrdinalIgnoreCase));
         return project ?? (File.Exists(projectFilePath) ? manager.DesignProjects.AddExisting(projectFilePath) : null);
      }
   }

   /// <summary>
   /// get_all_open_documents results by visibility filter; an entry holds while the same documents
   /// are open, active and changed as when it was made.
   /// </summary>
   public static class GetOpenDocumentsCache
   {
      private static readonly ToolCache<(string State, List<DocumentInfo> Documents)> _instance = new();

      private static string _State()
      {
         Application invApp = InventorContext.InventorApplication;
         return string.Join("|", invApp.Documents.Cast<Document>().Select(doc => $"{doc.FullFileName}:{doc.Dirty}:{doc.IsVisible()}:{ReferenceEquals(doc, invApp.ActiveDocument)}"));
      }

      public static string BuildKey(bool visibleOnly) => $"open-documents|{visibleOnly}";

      public static bool TryGet(string key, out List<DocumentInfo>? data)
      {
         bool hit = _instance.TryGet(key, out var entry) && entry.State == _State();
         data = hit ? entry.Documents : null;
         return hit;
      }

      public static void Set(string key, List<DocumentInfo> data) => _instance.Set(key, (_State(), data));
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
