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
      public List<McpFramework.Utilities.ObjectInfo> Objects { get; set; } = new();
   }

   public class ComponentStateData
   {
   }

   /// <summary>Kinds of document that the tools tell apart beyond the document type.</summary>
   public enum DocumentSubTypeEnum
   {
      Unknown,
      Part,
      SheetMetalPart,
      Assembly,
      WeldmentAssembly,
      Drawing,
   }

   public class SketchSettingsInfo
   {
      public string? XSnapSpacing { get; set; }
      public string? YSnapSpacing { get; set; }
      public string? MinorLinesPerMajorGridLine { get; set; }
      public string? SnapsPerMinorGrid { get; set; }
      public string? DisplayLineWeights { get; set; }
      public string? LineWeightType { get; set; }
   }

   public class DisplaySettingsInfo
   {
      public string? DisplayMode { get; set; }
      public string? ProjectionType { get; set; }
      public string? RayTracingEnabled { get; set; }
      public string? RayTracingQuality { get; set; }
      public string? DepthDimmingEnabled { get; set; }
      public string? ShowAmbientShadows { get; set; }
      public string? ShowGroundPlane { get; set; }
      public string? ShowGroundReflections { get; set; }
      public string? ShowGroundShadows { get; set; }
      public string? ShowObjectShadows { get; set; }
      public string? TexturesEnabled { get; set; }
      public string? DisplaySilhouettes { get; set; }
      public string? EdgeColor { get; set; }
      public string? HiddenLineDimmingPercent { get; set; }
   }

   public class DrawingSettingsInfo
   {
      public string? AlwaysUseBitmapsForShadedViews { get; set; }
      public string? ApplySpecularEffect { get; set; }
      public string? BitmapResolution { get; set; }
      public string? CrossHatchClipping { get; set; }
      public string? CustomPropertySourceFile { get; set; }
      public string? DeferUpdates { get; set; }
      public string? DimensionTextAlignment { get; set; }
      public string? HighlightInvalidAnnotations { get; set; }
      public string? InvalidFeatureBasedAnnotationsColor { get; set; }
      public string? PreserveOrphanedAnnotations { get; set; }
      public string? ReflectionEnvironmentFilePath { get; set; }
      public string? ReflectionEnvironmentUseApplicationOptions { get; set; }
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
