// This program's own conversions of host objects and files into the data the tools return.
// Objects of many kinds are read late-bound (by member name), as the host's objects answer so.
using System.IO;
using InvMcpDefinition.Models;
using JalbeMex.Mcp.Tools;
using JalbeMex.McpFramework.Utilities;
using Microsoft.VisualBasic;
using Inv = Inventor;

namespace JalbeMex.Mcp.Utilities
{
   public static class ObjectInfoUtil
   {
      /// <summary>Reads a member by name; null when the object has no such member.</summary>
      internal static object? GetMember(object obj, string name)
      {
         // CallByName throws when the member is missing or its getter fails. Either way the result
         // is null, which cannot be told apart from a getter that returned null.
         try
         {
            return Interaction.CallByName(obj, name, CallType.Get);
         }
         catch
         {
            return null;
         }
      }

      private static bool _PutMember(object obj, string name, object value)
      {
         try
         {
            // CallType.Let sets the property; any failure, such as a missing member, a read-only
            // member or a wrong value type, gives false.
            Interaction.CallByName(obj, name, CallType.Let, value);
            return true;
         }
         catch
         {
            return false;
         }
      }

      /// <summary>The names of the occurrence and of its parents, from the top: "top:1/sub:1".</summary>
      public static string CreateOccurrencePathIdentifier(Inv.ComponentOccurrence occurrence)
      {
         List<string> names = [];
         // Walks up through ParentOccurrence and inserts at the front, so the top occurrence comes
         // first. For example, sub:1 inside top:1 gives ["top:1", "sub:1"].
         for (Inv.ComponentOccurrence? current = occurrence; current != null; current = current.ParentOccurrence)
         {
            names.Insert(0, current.Name);
         }
         return string.Join("/", names);
      }

      public static ProjectInfo CreateProjectInfo(Inv.Application invApp, Inv.DesignProject project)
      {
         return new ProjectInfo
         {
            Name = project.Name,
            FullFileName = project.FullFileName,
            IsActive = string.Equals(invApp.DesignProjectManager?.ActiveDesignProject?.FullFileName, project.FullFileName, StringComparison.OrdinalIgnoreCase),
         };
      }

      /// <summary>What the file system tells of a file; Exists is false for a missing one.</summary>
      public static FileInfo CreateFileInfo(string filePath)
      {
         System.IO.FileInfo file = new(filePath);
         FileInfo info = new()
         {
            FileName = file.Name,
            FullPath = file.FullName,
            Directory = file.DirectoryName,
            Extension = file.Extension,
            Exists = file.Exists,
            FileType = _FileType(file.Extension),
         };
         // Size, dates and attributes are only read for an existing file; for a missing one they
         // keep their defaults.
         if (file.Exists)
         {
            info.SizeBytes = file.Length;
            info.CreatedDate = file.CreationTime;
            info.ModifiedDate = file.LastWriteTime;
            info.AccessedDate = file.LastAccessTime;
            info.IsReadOnly = file.IsReadOnly;
            // Stored as the enum's text, for example "ReadOnly, Archive".
            info.AdditionalProperties["attributes"] = file.Attributes.ToString();
         }
         return info;
      }

      private static string _FileType(string extension)
      {
         // Lower-cased first, so ".IPT" is a Part too. An unknown ".step" gives "STEP file"; an
         // empty extension gives " file".
         switch (extension.ToLowerInvariant())
         {
            case ".ipt": return "Part";
            case ".iam": return "Assembly";
            case ".idw":
            case ".dwg": return "Drawing";
            case ".ipn": return "Presentation";
            case ".ipj": return "Project";
            default: return extension.TrimStart('.').ToUpperInvariant() + " file";
         }
      }

      public static ParameterInfo? CreateParameterInfo(Inv.Parameter parameter)
      {
         if (parameter == null)
         {
            return null;
         }
         return new ParameterInfo
         {
            Name = parameter.Name,
            Expression = parameter.Expression,
            Value = Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture),
            Units = parameter.Units,
            Comment = parameter.Comment,
            ParameterType = parameter is Inv.UserParameter ? "User" : parameter is Inv.ReferenceParameter ? "Reference" : "Model",
            IsKey = parameter.IsKey,
            ExposedAsProperty = parameter.ExposedAsProperty,
         };
      }

      public static DocumentInfo CreateDocumentInfo(Inv.Application invApp, Inv.Document doc)
      {
         return new DocumentInfo(Inv.ObjectTypeEnum.kDocumentObject, Path.GetFileName(doc.FullFileName))
         {
            FullFileName = doc.FullFileName,
            DocumentType = doc.DocumentType.ToString(),
            IsOpen = true,
            IsActive = ReferenceEquals(invApp.ActiveDocument, doc),
            IsDirty = doc.Dirty,
            ModelStateName = doc.ModelStateName,
         };
      }

      /// <summary>What can be told of a document file that is not open.</summary>
      public static DocumentInfo CreateDocumentInfoFromFile(string filePath)
      {
         // The file is not opened; DocumentType is the name derived from the extension, for
         // example "Part" for .ipt.
         FileInfo file = CreateFileInfo(filePath);
         return new DocumentInfo(Inv.ObjectTypeEnum.kDocumentObject, file.FileName)
         {
            FullFileName = file.FullPath,
            DocumentType = file.FileType,
         };
      }

      /// <summary>The kind (the host's type name) and name of an object; faces go by internal name.</summary>
      public static (string type, string name) GetObjectTypeAndName(object obj)
      {
         string type = Information.TypeName(obj);
         // Occurrences are named by their path. Other objects use Name, and fall back to
         // InternalName when Name is missing or null. With neither, the name is "".
         string? name = obj is Inv.ComponentOccurrence occurrence
            ? CreateOccurrencePathIdentifier(occurrence)
            : (GetMember(obj, "Name") ?? GetMember(obj, "InternalName"))?.ToString();
         return (type, name ?? "");
      }

      public static ObjectInfo? GetObjectInfo(object obj)
      {
         if (obj == null)
         {
            return null;
         }
         (string type, string name) = GetObjectTypeAndName(obj);
         // No object-type value is given; the host's type name goes into ObjectType instead.
         return new ObjectInfo(default, name)
         {
            ObjectType = type,
            OccurrencePath = obj is Inv.ComponentOccurrence occurrence ? CreateOccurrencePathIdentifier(occurrence) : null,
            Suppressed = GetMember(obj, "Suppressed") as bool?,
            Visible = GetMember(obj, "Visible") as bool?,
         };
      }

      /// <summary>
      /// False when the name cannot be set; the reason is not reported.
      /// </summary>
      public static bool PutObjectName(object obj, string name) => _PutMember(obj, "Name", name);

      public static bool PutObjectSuppression(object obj, bool suppress) => _PutMember(obj, "Suppressed", suppress);

      public static bool PutObjectVisibility(object obj, bool visible) => _PutMember(obj, "Visible", visible);

      public static ModelStateInfo CreateModelStateInfo(Inv.ModelState modelState, string? activeName)
      {
         return new ModelStateInfo
         {
            Name = modelState.Name,
            IsActive = modelState.Name == activeName,
            BomReferenceParentName = modelState.ModelStateDelegationAssociative ? modelState.DelegateModelState?.Name : null,
         };
      }

      public static PositionalRepresentationInfo CreatePositionalRepresentationInfo(Inv.PositionalRepresentation representation, string? activeName)
      {
         return new PositionalRepresentationInfo { Name = representation.Name, IsActive = representation.Name == activeName };
      }

      public static DesignViewRepresentationInfo CreateDesignViewRepresentationInfo(Inv.DesignViewRepresentation representation, string? activeName)
      {
         return new DesignViewRepresentationInfo { Name = representation.Name, IsActive = representation.Name == activeName };
      }

      public static DocumentSubTypeEnum GetInventorDocSubType(Inv.Document doc)
      {
         switch (doc)
         {
            case Inv.PartDocument part:
               // Sheet metal is told apart by the type of the component definition, as weldments
               // are below; any other document kind is Unknown.
               return part.ComponentDefinition is Inv.SheetMetalComponentDefinition ? DocumentSubTypeEnum.SheetMetalPart : DocumentSubTypeEnum.Part;
            case Inv.AssemblyDocument assembly:
               return assembly.ComponentDefinition is Inv.WeldmentComponentDefinition ? DocumentSubTypeEnum.WeldmentAssembly : DocumentSubTypeEnum.Assembly;
            case Inv.DrawingDocument:
               return DocumentSubTypeEnum.Drawing;
            default:
               return DocumentSubTypeEnum.Unknown;
         }
      }
   }
}
