// This program's own data that the tools return, in the namespace their files name.
namespace JalbeMex.Mcp.Utilities
{
   /// <summary>What get_files and get_file_information tell of one file.</summary>
   public class FileInfo : Tools.FileInformation
   {
   }

   public class PaginationMetadata
   {
      public int TotalCount { get; set; }
      public int PageNumber { get; set; }
      public int TotalPages { get; set; }
      public bool HasNextPage { get; set; }
      public int? NextPageNumber { get; set; }
      public int RemainingCount { get; set; }
   }

   public class DocumentObjectSearchData
   {
      /// <summary>
      /// Starts empty, so a search with no hits gives an empty list.
      /// </summary>
      public List<McpFramework.Utilities.ObjectInfo> Objects { get; set; } = new();
   }

   public class ComponentStateData
   {
   }

   /// <summary>Kinds of document that the tools tell apart beyond the document type.</summary>
   public enum DocumentSubTypeEnum
   {
      /// <summary>
      /// Listed first, so default(DocumentSubTypeEnum) is Unknown.
      /// </summary>
      Unknown,
      Part,
      SheetMetalPart,
      Assembly,
      WeldmentAssembly,
      Drawing,
   }

   /// <summary>
   /// Every member is nullable, so a setting that was not read stays null rather than taking false
   /// or 0.
   /// </summary>
   public class SketchSettingsInfo
   {
      public double? XSnapSpacing { get; set; }
      public double? YSnapSpacing { get; set; }
      public int? MinorLinesPerMajorGridLine { get; set; }
      public int? SnapsPerMinorGrid { get; set; }
      public bool? DisplayLineWeights { get; set; }
      public string? LineWeightType { get; set; }
   }

   /// <summary>
   /// Nullable throughout for the same reason: unread settings stay null.
   /// </summary>
   public class DisplaySettingsInfo
   {
      public string? DisplayMode { get; set; }
      public string? ProjectionType { get; set; }
      public bool? RayTracingEnabled { get; set; }
      public string? RayTracingQuality { get; set; }
      public bool? DepthDimmingEnabled { get; set; }
      public bool? ShowAmbientShadows { get; set; }
      public bool? ShowGroundPlane { get; set; }
      public bool? ShowGroundReflections { get; set; }
      public bool? ShowGroundShadows { get; set; }
      public bool? ShowObjectShadows { get; set; }
      public bool? TexturesEnabled { get; set; }
      public bool? DisplaySilhouettes { get; set; }
      public string? EdgeColor { get; set; }
      public int? HiddenLineDimmingPercent { get; set; }
   }

   /// <summary>
   /// Nullable throughout; SheetSettings is a nested object that may be null as a whole.
   /// </summary>
   public class DrawingSettingsInfo
   {
      public bool? AlwaysUseBitmapsForShadedViews { get; set; }
      public bool? ApplySpecularEffect { get; set; }
      public int? BitmapResolution { get; set; }
      public bool? CrossHatchClipping { get; set; }
      public string? CustomPropertySourceFile { get; set; }
      public bool? DeferUpdates { get; set; }
      public string? DimensionTextAlignment { get; set; }
      public bool? HighlightInvalidAnnotations { get; set; }
      public string? InvalidFeatureBasedAnnotationsColor { get; set; }
      public bool? PreserveOrphanedAnnotations { get; set; }
      public string? ReflectionEnvironmentFilePath { get; set; }
      public bool? ReflectionEnvironmentUseApplicationOptions { get; set; }
      public SheetSettingsInfo? SheetSettings { get; set; }
   }

   public class SheetSettingsInfo
   {
      public string? SheetLabel { get; set; }
      public string? SheetColor { get; set; }
      public string? SheetOutlineColor { get; set; }
      public string? SheetEntityHighlightColor { get; set; }
      public string? SheetEntitySelectionColor { get; set; }
   }
}
