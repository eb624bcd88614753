// This program's own data that the tools take and return, in the namespace their files name.
using System.Text.Json.Serialization;
using Inventor;

namespace JalbeMex.McpFramework.Utilities
{
   /// <summary>An object of a document: its kind and its name.</summary>
   public class ObjectInfo(ObjectTypeEnum objectType, string name)
   {
      public string ObjectType { get; set; } = objectType.ToString();
      public string Name { get; set; } = name;
      public string? OccurrencePath { get; set; }
      public bool? Suppressed { get; set; }
      public bool? Visible { get; set; }
   }

   public class DocumentInfo(ObjectTypeEnum objectType, string name) : ObjectInfo(objectType, name)
   {
      public string FullFileName { get; set; }
      public string DocumentType { get; set; }
      public bool IsOpen { get; set; }
      public bool IsActive { get; set; }
      public bool IsDirty { get; set; }
      public string? ModelStateName { get; set; }
   }

   public class GetOpenDocumentsData
   {
      public List<DocumentInfo> Documents { get; set; } = new();
   }

   public class ProjectInfo
   {
      public string Name { get; set; }
      public string FullFileName { get; set; }
      public bool IsActive { get; set; }
   }

   public class MaterialInfo
   {
      public string DisplayName { get; set; }
      public string AssetType { get; set; }
      public string? CategoryName { get; set; }
      public string? Description { get; set; }
   }

   /// <summary>The kinds of object that find_document_objects looks for.</summary>
   [JsonConverter(typeof(JsonStringEnumConverter))]
   public enum DocumentObjectType
   {
      BrowserNode,
      AnyOccurrence,
      AssemblyOccurrence,
      AssemblyJoint,
      PartOccurrence,
      ReferencedComponent,
      Feature,
      WorkPlane,
      WorkAxis,
      WorkPoint,
      UserCoordinateSystem,
      AssemblyConstraint,
      ClientBrowserNodeDefinition,
      SurfaceBody,
      Face,
      PlanarSketch,
      Sketch3D,
      SheetFormat,
      BorderDefinition,
      TitleBlockDefinition,
      Border,
      TitleBlock,
      DrawingView,
      DrawingSheet,
      DrawingSketch,
      DrawingSymbol,
      DrawingBalloon,
      DrawingNote,
      DrawingRevisionTable,
      DrawingRevisionCloud,
      DrawingDimension,
      PartsList,
      HoleTable,
   }

   [JsonConverter(typeof(JsonStringEnumConverter))]
   public enum ObjectActionType
   {
      None,
      Select,
      Rename,
      Suppress,
      Visibility,
      ApplyAppearance,
   }

   /// <summary>What find_document_objects does to the objects found, with its value as text.</summary>
   public class ObjectAction(ObjectActionType actionType, string? value)
   {
      public ObjectActionType ActionType { get; set; } = actionType;
      public string? Value { get; set; } = value;

      /// <summary>The value read as true or false; an empty or other value gives the default.</summary>
      public bool GetBoolValue(bool defaultValue) => bool.TryParse(Value, out bool result) ? result : defaultValue;
   }

   [JsonConverter(typeof(JsonStringEnumConverter))]
   public enum PropertyRequestType
   {
      CustomDocumentProperty,
      InstanceProperty,
      StandardDocumentProperty,
   }
}
