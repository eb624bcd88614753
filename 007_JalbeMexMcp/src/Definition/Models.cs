// This program's own data of the representation and member-table tools.
using System.Text.Json.Serialization;

namespace InvMcpDefinition.Models
{
   /// <summary>
   /// Result of reading a document's representations: its model states, positional and design view
   /// representations, plus factory, member and sheet metal flags and a summary.
   /// </summary>
   public class Representations
   {
      public string DocumentPath { get; set; }
      public string DocumentType { get; set; }
      /// <summary>
      /// The lists start empty rather than null, so a kind the document lacks still serializes as
      /// an empty array.
      /// </summary>
      public List<ModelStateInfo> ModelStates { get; set; } = new();
      public List<PositionalRepresentationInfo> PositionalRepresentations { get; set; } = new();
      public List<DesignViewRepresentationInfo> DesignViewRepresentations { get; set; } = new();
      public bool IsFactory { get; set; }
      public bool IsMember { get; set; }
      /// <summary>
      /// FactoryType and IsSheetMetal may stay null and serialize as null, while the plain bool
      /// flags always carry true or false.
      /// </summary>
      public string? FactoryType { get; set; }
      public bool? IsSheetMetal { get; set; }
      public bool HasFlatPattern { get; set; }
      public string? SheetMetalActiveState { get; set; }
      public string Summary { get; set; }
   }

   public class ModelStateInfo
   {
      public string Name { get; set; }
      /// <summary>
      /// Unlike MemberTableRowInfo.IsActive, this flag is nullable and may be left unset.
      /// </summary>
      public bool? IsActive { get; set; }
      /// <summary>The model state whose BOM this one references, if any.</summary>
      public string? BomReferenceParentName { get; set; }
   }

   public class PositionalRepresentationInfo
   {
      public string Name { get; set; }
      public bool? IsActive { get; set; }
   }

   public class DesignViewRepresentationInfo
   {
      public string Name { get; set; }
      public bool? IsActive { get; set; }
   }

   /// <summary>
   /// A document's member table: its type, column names and rows, together with the document's
   /// factory and member flags.
   /// </summary>
   public class MemberTable
   {
      public string DocumentPath { get; set; }
      public bool IsFactory { get; set; }
      public bool IsMember { get; set; }
      public string TableType { get; set; }
      public string? MemberEditScope { get; set; }
      public int RowCount { get; set; }
      public List<string> ColumnNames { get; set; } = new();
      public List<MemberTableRowInfo> Rows { get; set; } = new();
      public string Summary { get; set; }
   }

   public class MemberTableRowInfo
   {
      public string MemberName { get; set; }
      public int RowIndex { get; set; }
      public bool IsActive { get; set; }
      public bool IsInEditScope { get; set; }
      /// <summary>
      /// One string-keyed entry per column; a value may be null.
      /// </summary>
      public Dictionary<string, string?> ColumnValues { get; set; } = new();
   }

   /// <summary>One cell to set: its row by index or by member name, its column by name.</summary>
   public class MemberTableCellUpdate
   {
      public int? RowIndex { get; set; }
      public string? MemberName { get; set; }
      public string ColumnName { get; set; }
      public string Value { get; set; }
   }

   /// <summary>
   /// Reports an update: the number of cells set, whether a default row was set, and that row's
   /// name, which may be null.
   /// </summary>
   public class UpdateMemberTableResult
   {
      public string DocumentPath { get; set; }
      public string TableType { get; set; }
      public int CellsUpdated { get; set; }
      public bool DefaultRowSet { get; set; }
      public string? DefaultRowName { get; set; }
      public string Summary { get; set; }
   }

   /// <summary>
   /// JsonStringEnumConverter reads and writes these values as names, so Rename travels as "Rename"
   /// rather than as 3.
   /// </summary>
   [JsonConverter(typeof(JsonStringEnumConverter))]
   public enum RepresentationOperation
   {
      Create,
      Activate,
      Delete,
      Rename,
      Edit,
   }

   /// <summary>
   /// Besides the three representation kinds, this covers the flat pattern, iPart and iAssembly
   /// members, and drawing sheets, all serialized by name in the same way.
   /// </summary>
   [JsonConverter(typeof(JsonStringEnumConverter))]
   public enum RepresentationType
   {
      ModelState,
      PositionalRepresentation,
      DesignViewRepresentation,
      SheetMetalFlatPattern,
      iPartMember,
      iAssemblyMember,
      DrawingSheet,
   }
}
