/*
 * Exposes three file tools and the types they return: opening an Inventor document, reading one
 * file's metadata, and listing a folder's files page by page. OpenFile runs inside
 * InventorContext.Invoke and reports success only when DocumentUtil.FileName2Doc returns a
 * document. GetFiles turns the requested patterns into a list of FileInfo objects and stores that
 * whole list in the static GetFilesCache under a key built from folder, recursion flag and
 * patterns. Later page requests with the same parameters reuse that list and only slice it again.
 * Each failure is returned as a result with Success false and the exception message; none is
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Inventor;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using FileInfo = JalbeMex.Mcp.Utilities.FileInfo;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Payload for get_files; Files starts as an empty list, so it is not null unless a caller assigns
/// null.
/// </summary>
public class GetFilesData
{
    [JsonPropertyName("files")]
    public List<FileInfo> Files { get; set; } = new List<FileInfo>();
}

/// <summary>
/// One process-wide cache shared by every get_files call; Clear drops all entries for all folders
/// at once.
/// </summary>
public static class GetFilesCache
{
    /// <summary>
    /// The single ToolCache instance behind every static member below, so all callers read and
    /// write the same entries.
    /// </summary>
    private static readonly ToolCache<List<FileInfo>> _instance = new();

    /// <summary>
    /// Builds the lookup key from exactly the values that decide which files are listed; pageNumber
    /// is left out so every page of one query hits the same entry.
    /// </summary>
    public static string BuildKey(string folderPath, bool recursive, IEnumerable<string>? extensions)
    {
        // Patterns are sorted case-insensitively before joining, so the order of patterns does not
        // matter: ["*.ipt","*.iam"] and ["*.iam","*.ipt"] both give "*.iam|*.ipt". A null list
        // gives "*"; repeated patterns are kept and change the key.
        var exts = extensions != null ? string.Join("|", extensions.OrderBy(e => e, StringComparer.OrdinalIgnoreCase)) : "*";
        // Example: folder C:\Parts, recursive false, patterns ["*.ipt"] give
        // "C:\Parts|False|*.ipt". The folder path is used exactly as passed, with no normalising.
        return $"{folderPath}|{recursive}|{exts}";
    }

    /// <summary>
    /// On a miss, data is whatever ToolCache.TryGet leaves in it; GetFiles only reads it when this
    /// returns true.
    /// </summary>
    public static bool TryGet(string key, out List<FileInfo>? data) => _instance.TryGet(key, out data);
    public static void Set(string key, List<FileInfo> data) => _instance.Set(key, data);
    public static void Clear() => _instance.Clear();
}

/// <summary>
/// Serializable description of one file, with camelCase JSON names set on each property.
/// </summary>
public class FileInformation
{
    [JsonPropertyName("fileName")]
    public string FileName { get; set; }
    [JsonPropertyName("fullPath")]
    public string FullPath { get; set; }
    [JsonPropertyName("directory")]
    public string Directory { get; set; }
    [JsonPropertyName("extension")]
    public string Extension { get; set; }
    [JsonPropertyName("sizeBytes")]
    public long SizeBytes { get; set; }
    [JsonPropertyName("createdDate")]
    public DateTime CreatedDate { get; set; }
    [JsonPropertyName("modifiedDate")]
    public DateTime ModifiedDate { get; set; }
    [JsonPropertyName("accessedDate")]
    public DateTime AccessedDate { get; set; }
    [JsonPropertyName("exists")]
    public bool Exists { get; set; }
    [JsonPropertyName("isReadOnly")]
    public bool IsReadOnly { get; set; }
    [JsonPropertyName("fileType")]
    public string FileType { get; set; }
    /// <summary>
    /// AdditionalProperties starts as an empty dictionary, so serialisation writes {} rather than
    /// null when nothing is added.
    /// </summary>
    [JsonPropertyName("additionalProperties")]
    public Dictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
}

/// <summary>
/// Static tool methods found through the McpServerToolType and McpServerTool attributes; the class
/// itself holds no state.
/// </summary>
[McpServerToolType]
internal sealed class FileTools
{
    /// <summary>
    /// "*" matches every file name in Directory.EnumerateFiles; it is used both as the default
    /// pattern and to tell whether a real filter was given.
    /// </summary>
    private const string DefaultFileFilter = "*";
    
    [McpServerTool(Name = "open_file")]
    [Description(@"Opens an Inventor document file in the Inventor application. Optionally opens for a specific Model State or iComponent member. Designed to handle all Inventor document types with flexible opening options.

CAPABILITIES
• Opens all Inventor document types: parts (.ipt), assemblies (.iam), drawings (.idw), presentations (.ipn), and AutoCAD drawings (.dwg)
• Supports opening documents visibly in the UI (default) or silently in the background for batch operations
• Automatically activates specified Model States when opening Model State factory documents
• Automatically sets default iMember rows when opening iComponent factory documents (iParts and iAssemblies)
• Handles documents that are already open by activating the specified Model State or iMember on the existing document
• Returns success status with detailed error messages if opening fails

LIMITATIONS
• Cannot open non-Inventor file types - use get_file_information or get_files to query other file types
• Requires valid file paths - paths must exist and be accessible
• Model State and iMember parameters only apply to parts (.ipt) and assemblies (.iam)
• Opening large assemblies or complex documents may take significant time
• Cannot open password-protected or corrupted files
• Silent opening (openVisibleAndActivated=false) still loads the document into memory but doesn't activate it in the UI

RECOMMENDED USAGE
• Use openVisibleAndActivated=true (default) when you need to interact with the document in the UI
• Use openVisibleAndActivated=false for batch operations or when processing many files to avoid UI disruption
• Specify modelStateOrMemberName when you need a specific configuration or variant of a factory document
• If a document is already open, the tool will activate the specified Model State or iMember rather than opening a duplicate
• For querying file information without opening, use get_file_information instead

RETURN VALUE
Returns a Result<bool> object where:
• Success=true and Data=true indicates the file was successfully opened
• Success=false and Data=false indicates the file failed to open, with Message containing error details")]
    public static Result<bool> OpenFile(
        [Description("The full file path to the Inventor document to open. Must be a valid path to an Inventor file (.ipt, .iam, .idw, .dwg, .ipn). Required parameter - cannot be empty.")]
        string filePath,
        [Description("If true (default), opens the document visibly and activated in the Inventor UI. If false, opens silently in the background. Use false for batch operations to avoid UI disruption.")]
        bool openVisibleAndActivated = true,
        [Description("Optional Model State name or iComponent member name to open with. If the document is an iComponent factory (iPart or iAssembly), this parameter is used as the iMember name to set as the default row. If the document is a Model State factory, this parameter is used as the Model State name to activate. A document can be both an iComponent factory and a Model State factory, in which case both will be applied. Only applies to parts (.ipt) and assemblies (.iam). If the document is already open, activates the specified Model State or iMember on the existing document. If empty or not provided, opens with the default/active Model State or iMember.")]
        string modelStateOrMemberName = "")
    {
        // The callback runs through InventorContext.Invoke and returns its result unchanged;
        // invApp is not used here because DocumentUtil does the opening.
        return InventorContext.Invoke(invApp =>
        {
            try
            {
                // The model state or member name and the visibility flag go straight through; an
                // empty name lets FileName2Doc use the document's default state.
                var doc = DocumentUtil.FileName2Doc(filePath, modelStateOrMemberName, openVisibleAndActivated);
                // Only a non-null document counts as success; a null return without an exception
                // becomes the "Failed to open file" result below.
                if (doc != null)
                {
                    return new Result<bool>
                    {
                        Success = true,
                        Message = "Success",
                        Data = true
                    };
                }

                return new Result<bool>
                {
                    Success = false,
                    Message = $"Failed to open file: {filePath}",
                    Data = false
                };
            }
            catch (Exception ex)
            {
                // The exception is logged under the "FileTools" category and reported through
                // Message, so callers always get a Result and never an exception.
                var errorMessage = $"Exception while opening file: {ex.Message}";
                LoggerService.Get("FileTools")?.LogError(ex, errorMessage);
                return new Result<bool>
                {
                    Success = false,
                    Message = errorMessage,
                    Data = false
                };
            }
        });
    }

    [McpServerTool(Name = "get_file_information")]
    [Description("Retrieves comprehensive information about any file, including Inventor documents and other file types. Returns detailed information about file size, dates, attributes, and location without opening the file in Inventor.")]
    public static FileInfo GetFileInformation(
        [Description("The full path to the file to query. Can be any file type, not just Inventor files. Required parameter - must be a valid file path.")]
        string filePath)
    {
        // No try/catch here, so any exception from CreateFileInfo reaches the tool caller
        // directly, unlike the other two tools.
        return ObjectInfoUtil.CreateFileInfo(filePath);
    }

    [McpServerTool(Name = "get_files")]
    [Description(@"Retrieves a paginated list of files from a specified folder with optional filtering. Designed to handle large directories efficiently.

CAPABILITIES
• Lists files in a single directory (default) or recursively searches all subdirectories
• Filters files by extension (e.g., only Inventor files: .ipt, .iam, .idw, .dwg, .ipn)
• Returns comprehensive file information including size, dates, attributes, and file type
• Handles file access errors gracefully, continuing to process remaining files if individual files fail

PAGINATION (IMPORTANT FOR LLMS):
• pageNumber is 1-based. pageSize is fixed at 50 (clamped automatically).
• Every response includes pagination metadata: totalPages, hasNextPage, nextPageNumber, remainingCount.
• The totalCount in the response message and pagination metadata is ALWAYS complete on EVERY page — it reflects the full result set for the current query (scoped by folder path, recursive flag, and extension filters). If the user only needs a file count, do NOT paginate further — the first page already has the complete answer.
• Only paginate when per-file detail data (individual file names, paths, sizes, dates) is actually needed for the task.
• If hasNextPage is true AND per-file details are needed, call get_files with the same parameters and the returned nextPageNumber until hasNextPage becomes false.

CACHING:
• Results are cached for ~3 minutes to speed up pagination across multiple page requests.
• Cache key is based on: folder path, recursive flag, and extension patterns.

LIMITATIONS
• Does NOT open files in Inventor - use open_file tool for that purpose
• Does NOT read file contents - only retrieves metadata (size, dates, attributes)
• Does NOT support filtering by file size, date ranges, or other attributes - only filename pattern matching
• Performance may degrade with very large directory trees (thousands of files) - consider using filters
• Cannot access files in protected system directories or files requiring elevated permissions

RECOMMENDED USAGE
• Use extensions parameter to filter by file type (e.g., [""*.ipt""] for Inventor parts, [""*.iam""] for assemblies, [""*.ipt"", ""*.iam""] for both)
• Set recursive=true only when necessary, as it can significantly increase processing time and result size
• For very large directories, consider using filters rather than retrieving everything

RETURN VALUE
Returns a ResultWithPages object containing pagination metadata and a GetFilesData with the list of FileInfo objects.")]
    public static ResultWithPages<GetFilesData> GetFiles(
        [Description("The full path to the folder to query. Required parameter. Must be a valid, accessible directory path. The path can be absolute or relative, but must exist and be accessible by the current process.")]
        string folderPath,
        [Description("If true, recursively searches all subdirectories and returns files from all levels. If false, returns only files in the immediate directory. Defaults to false. WARNING: Setting recursive=true on directories with many subdirectories can result in very large result sets and slow performance. Consider using extensions parameter when using recursive search.")]
        bool recursive = false,
        [Description("Array of search patterns to filter files, using the same format as Directory.GetFiles(). If null or empty, defaults to [\"*\"] to return all files. Examples: [\"*.ipt\"] for Inventor parts, [\"*.iam\"] for assemblies, [\"*.ipt\", \"*.iam\"] for parts and assemblies, [\"*.txt\"] for text files. Patterns are case-insensitive. Multiple patterns will return files matching any of the patterns (union).")]
        string[]? extensions = null,
        [Description("Optional page number (1-based) for returned files. Defaults to 1. Page size is fixed at 50.")]
        int pageNumber = 1)
    {
        // Everything, including pattern enumeration, sits inside this try; an exception from
        // Directory.EnumerateFiles, such as a directory that cannot be read during a recursive
        // walk, fails the whole call instead of skipping that folder.
        try
        {
            // Logs go under the "DirectoryTools" category, not "FileTools".
            var logger = LoggerService.Get("DirectoryTools");
            // Directory.Exists also returns false for null, empty or malformed paths, so those get
            // this error result instead of an exception.
            if (!Directory.Exists(folderPath))
            {
                var errorMessage = $"Folder does not exist: {folderPath}";
                logger?.LogError(errorMessage);
                return new ResultWithPages<GetFilesData>
                {
                    Success = false,
                    Message = errorMessage,
                    Data = null
                };
            }

            // Default to all files when pattern list is empty/null
            var patterns = (extensions == null || extensions.Length == 0)
                ? new[] { DefaultFileFilter }
                : extensions.Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()).ToArray();

            // Reached when every supplied pattern was blank, e.g. ["  ", ""]: after trimming and
            // filtering nothing remains, so all files are listed.
            if (patterns.Length == 0)
            {
                patterns = new[] { DefaultFileFilter };
            }

            // True for anything other than the single "*" pattern; it only controls whether the
            // patterns are listed in the message. ["*","*.ipt"] counts as filtered even though "*"
            // already matches everything.
            var hasFilter = patterns.Length > 1 || (patterns.Length == 1 && patterns[0] != DefaultFileFilter);
            // The cleaned patterns, not the raw argument, form the key, so " *.ipt" and "*.ipt"
            // share a cache entry.
            var cacheKey = GetFilesCache.BuildKey(folderPath, recursive, patterns);
            var cacheHit = false;
            // On a hit the directory is not read again, so files added or removed since the entry
            // was stored do not show until the cache entry is gone.
            if (GetFilesCache.TryGet(cacheKey, out var cachedFileInfos))
            {
                cacheHit = true;
            }
            else
            {
                var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;

                // Each pattern is enumerated separately and the results joined; a file matching
                // two patterns, e.g. "*.ipt" and "a*", would appear twice without Distinct, which
                // compares paths case-insensitively.
                var filePaths = patterns
                    .SelectMany(pattern => Directory.EnumerateFiles(folderPath, pattern, searchOption))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();

                cachedFileInfos = new List<FileInfo>();

                // File order follows enumeration order: patterns in the order given, then the file
                // system's order within each pattern.
                foreach (var filePath in filePaths)
                {
                    try
                    {
                        // A null result is skipped silently; an exception skips only that file and
                        // is logged as a warning, so one unreadable file does not fail the
                        // listing.
                        var fileInfo = ObjectInfoUtil.CreateFileInfo(filePath);
                        if (fileInfo != null)
                        {
                            cachedFileInfos.Add(fileInfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger?.LogWarning(ex, $"Failed to get information for file: {filePath}");
                        // Continue processing other files
                    }
                }

                // The list is stored only after it is fully built, so partial results from a
                // failed enumeration are never cached.
                GetFilesCache.Set(cacheKey, cachedFileInfos);
            }

            // Page size is fixed at 50 whatever the caller asks for; range handling of pageNumber
            // is left to PaginationUtil.Paginate.
            var paginated = PaginationUtil.Paginate(cachedFileInfos, new PaginationRequest(pageNumber, 50));
            
            // The message tells the client that TotalCount already covers the whole query, so a
            // plain count request needs no further pages.
            var paginationStatus = paginated.Pagination.HasNextPage
                ? $"More file details available on next pages (totalCount above is already COMPLETE for this query). Call get_files with pageNumber={paginated.Pagination.NextPageNumber} ONLY if per-file details are needed. Remaining: {paginated.Pagination.RemainingCount}."
                : "No additional pages.";
            
            var cacheStatus = cacheHit ? " (from cache)" : "";
            var filterPatternList = hasFilter ? $" (patterns: {string.Join(", ", patterns)})" : "";
            // Math.Max keeps the shown page total at least 1, so an empty folder reads "Page 1/1"
            // instead of "1/0" when TotalPages is 0.
            var message = $"Found {paginated.Pagination.TotalCount} file(s){filterPatternList}{cacheStatus}. Page {paginated.Pagination.PageNumber}/{Math.Max(1, paginated.Pagination.TotalPages)} returned {paginated.Items.Count} file(s). {paginationStatus}";

            // Structured log with the same figures as the message, again showing at least one
            // total page.
            logger?.LogInformation("get_files: {TotalCount} total{CacheStatus} - Page {PageNumber}/{TotalPages}", paginated.Pagination.TotalCount, cacheStatus, paginated.Pagination.PageNumber, Math.Max(1, paginated.Pagination.TotalPages));

            return new ResultWithPages<GetFilesData>
            {
                Success = true,
                Message = message,
                Data = new GetFilesData { Files = paginated.Items },
                Pagination = paginated.Pagination
            };
        }
        catch (Exception ex)
        {
            // Exceptions from enumeration or pagination end here as a failed result with null Data
            // and no Pagination.
            var errorMessage = $"Exception while getting folder information: {ex.Message}";
            LoggerService.Get("DirectoryTools")?.LogError(ex, errorMessage);
            return new ResultWithPages<GetFilesData>
            {
                Success = false,
                Message = errorMessage,
                Data = null
            };
        }
    }
}
