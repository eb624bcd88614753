/*
 * Exposes Inventor document operations as MCP server tools: closing documents, describing one,
 * listing open ones, reading the selection, finding objects and acting on them, updating,
 * exporting to PDF or image, and reading or editing settings. Every tool hands its work to
 * InventorContext.Invoke or InventorContext.InvokeTransaction as a lambda that receives the
 * Inventor application. Each lambda catches its own exceptions, logs them under the
 * "DocumentTools" logger and returns a Result whose Success, Message and Data describe the
 * outcome, so callers get a failure object rather than an exception. Documents are resolved
 * through DocumentUtil.FileName2Doc, often after an IsFileOpened check whose answer decides later
 * behaviour. The two listing tools share a pattern: look up a keyed cache, build the full list
 * only on a miss, store it, then cut one page of 50 items from it.
 */
using JalbeMex.Mcp.Utilities;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Serialization;
using Inventor;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Groups the tool methods for MCP discovery through the McpServerToolType attribute. The class
/// declares no fields, so state that outlives one call lives only in the two caches and in Inventor
/// itself.
/// </summary>
[McpServerToolType]
internal sealed class DocumentTools
{
    #region Close Documents

    /// <summary>
    /// Chooses one of three modes in a fixed order: closeAll wins over everything, then an empty or
    /// null filePaths closes the active document, and otherwise each listed path is closed in turn.
    /// Data mirrors Success in every branch, so a caller can read either one.
    /// </summary>
    [McpServerTool(Name = "close_documents")]
    [Description(@"Close one or more open Inventor documents.

WHEN TO USE
• closeAll=true — Close every open document (filePaths is ignored).
• closeAll=false — Close specific files listed in filePaths.
• closeAll=false and filePaths empty or omitted — Close the active document.

PATHS
• Use full file paths. Matching is case-insensitive.")]
    public static Result<bool> CloseDocuments(
        [Description("Full file paths of open documents to close. Ignored when closeAll is true. When closeAll is false and this list is empty or omitted, closes the active document.")] List<string>? filePaths = null,
        [Description("When true, closes all open documents and ignores filePaths.")] bool closeAll = false)
    {
        return InventorContext.Invoke(InvApp =>
        {
            // The outer catch covers failures outside the per-path loop, such as CloseAll or
            // closing the active document, and turns them into a failed Result instead of letting
            // them reach InventorContext.
            try
            {
                if (closeAll)
                {
                    // The count is read before CloseAll so the success message can still report
                    // how many documents were open once they are gone.
                    int count = InvApp.Documents.Count;
                    // Having nothing open counts as success, with Data true, rather than as an
                    // error, so "close everything" is idempotent from the caller's view.
                    if (count == 0)
                    {
                        return new Result<bool>
                        {
                            Success = true,
                            Message = "No open documents to close.",
                            Data = true
                        };
                    }

                    // The message built next uses the count captured earlier; it is not re-read
                    // after closing.
                    InvApp.Documents.CloseAll(false);
                    string allOk = $"Closed all open documents ({count}).";
                    return new Result<bool>
                    {
                        Success = true,
                        Message = allOk,
                        Data = true
                    };
                }

                // A null list and an empty list are handled the same way: both fall through to
                // closing the single active document.
                if (filePaths == null || filePaths.Count == 0)
                {
                    // An empty path is passed here and the returned document is treated as the
                    // active one; a null result becomes the "No active document" failure below.
                    global::Inventor.Document? active = DocumentUtil.FileName2Doc(string.Empty, "", openVisible: true);
                    if (active == null)
                    {
                        return new Result<bool>
                        {
                            Success = false,
                            Message = "No active document to close.",
                            Data = false
                        };
                    }

                    // Only this one document is closed; no other open document is touched in this
                    // mode.
                    active.Close(false);
                    return new Result<bool>
                    {
                        Success = true,
                        Message = "Success",
                        Data = true
                    };
                }

                // Failures are collected rather than thrown, so one bad path does not stop the
                // remaining paths from being closed.
                List<string> errors = new();
                foreach (string path in filePaths)
                {
                    try
                    {
                        // The IsFileOpened check runs first, so a path that is not already open
                        // goes straight to the not-found error instead of being resolved by
                        // FileName2Doc.
                        global::Inventor.Document? doc = DocumentUtil.IsFileOpened(path) ? DocumentUtil.FileName2Doc(path, "", openVisible: true) : null;
                        if (doc == null)
                        {
                            errors.Add($"{path}: document not found or not open");
                            continue;
                        }

                        doc.Close(false);
                    }
                    catch (Exception ex)
                    {
                        // A per-path exception is recorded with its path and logged, then the loop
                        // continues with the next path.
                        errors.Add($"{path}: {ex.Message}");
                        LoggerService.Get("DocumentTools").LogError(ex, "Exception while closing document: {FilePath}", path);
                    }
                }

                // Partial success is still reported as Success. For example, with 3 paths and 1
                // error, anyOk is true and the message reads "Closed 2 of 3 document(s). Errors:
                // …".
                if (errors.Count > 0)
                {
                    // anyOk is false only when every listed path produced an error, for example 2
                    // errors for 2 paths.
                    bool anyOk = errors.Count < filePaths.Count;
                    string prefix = anyOk
                        ? $"Closed {filePaths.Count - errors.Count} of {filePaths.Count} document(s). Errors: "
                        : "Failed to close any documents. Errors: ";
                    return new Result<bool>
                    {
                        Success = anyOk,
                        Message = prefix + string.Join("; ", errors),
                        Data = anyOk
                    };
                }

                // A single-path success keeps the plain "Success" text; several paths report their
                // count, for example "Closed 4 document(s).".
                string okMessage = filePaths.Count == 1 ? "Success" : $"Closed {filePaths.Count} document(s).";
                return new Result<bool>
                {
                    Success = true,
                    Message = okMessage,
                    Data = true
                };
            }
            catch (Exception ex)
            {
                // This is the same failure shape the other tools use: the exception message is
                // prefixed, logged with its stack trace and returned with Data false.
                string message = $"Exception while closing documents: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<bool>
                {
                    Success = false,
                    Message = message,
                    Data = false
                };
            }
        });
    }

    #endregion

    #region Get Document Info

    /// <summary>
    /// Returns full details for an open document, or details read from the file when the document
    /// is not open, without opening it here.
    /// </summary>
    [McpServerTool(Name = "get_document_info")]
    [Description("Get information about the active Inventor document, or one specified by file path.")]
    public static Result<DocumentInfo?> GetDocumentInfo(
        [Description("The full path to the Inventor document. If empty, returns information about the active document. Can query both open and closed documents.")] string filePath = "")
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                // This placeholder value is overwritten by one of the two branches below, so its
                // contents never reach the caller.
                DocumentInfo documentInfo = new(ObjectTypeEnum.kDocumentObject, "");

                // Try to find open document first
                var doc = DocumentUtil.IsFileOpened(filePath) ? DocumentUtil.FileName2Doc(filePath, "") : null;
                // The open-document path builds its information from the live document through the
                // application, which can include state that only exists while the document is
                // open.
                if (doc != null)
                {
                    // Document is open - get full information
                    documentInfo = ObjectInfoUtil.CreateDocumentInfo(InvApp, doc);
                }
                else
                {
                    // Any path not reported as open, including one that cannot be resolved to a
                    // document, is read from disk. Errors from that read reach the catch below as
                    // a failed Result.
                    documentInfo = ObjectInfoUtil.CreateDocumentInfoFromFile(filePath);
                }

                // Success is reported whenever no exception was thrown, even if the returned info
                // came from the file rather than from an open document.
                return new Result<DocumentInfo?>
                {
                    Success = true,
                    Message = "Success",
                    Data = documentInfo
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while getting document info: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<DocumentInfo?>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    #endregion

    #region Get All Open Documents

    /// <summary>
    /// Lists open documents, optionally only visible ones, and returns one page of 50 along with
    /// pagination metadata. The full list is built once per cache key and then served from the
    /// cache for later page requests.
    /// </summary>
    [McpServerTool(Name = "get_all_open_documents")]
    [Description(@"Retrieves a paginated list of all currently open Inventor documents with comprehensive information about each document. Designed to efficiently query open documents with optional filtering.

CAPABILITIES
• Lists all currently open Inventor documents (parts, assemblies, drawings, presentations)
• Filters documents by visibility (visible in UI vs. silently opened in background)
• Returns comprehensive document information including file path, display name, document type, active Model State, IsUpToDate status, IsDirty status, units, and more
• Handles document access errors gracefully, continuing to process remaining documents if individual documents fail

PAGINATION (IMPORTANT FOR LLMS):
• pageNumber is 1-based. pageSize is fixed at 50 (clamped automatically).
• Every response includes pagination metadata: totalPages, hasNextPage, nextPageNumber, remainingCount.
• The totalCount in the response message and pagination metadata is ALWAYS complete on EVERY page — it reflects the full result set for the current query (scoped by visibility filter). If the user only needs a document count, do NOT paginate further — the first page already has the complete answer.
• Only paginate when per-document detail data (individual document names, paths, types, states) is actually needed for the task.
• If hasNextPage is true AND per-document details are needed, call get_all_open_documents with the returned nextPageNumber until hasNextPage becomes false.

CACHING:
• Results are cached for ~3 minutes to speed up pagination across multiple page requests.
• Cache key is based on: visibility filter.
• Cache auto-invalidates when documents are modified or closed.

LIMITATIONS
• Does NOT open documents - use open_file tool for that purpose
• Only returns documents that are currently open in Inventor - closed documents are not included
• Does NOT support filtering by document type, file path, or other attributes - only visibility filtering

RECOMMENDED USAGE
• Use visibleOnly=true (default) to get only documents visible in the Inventor UI - this is typically what users want to see
• Use visibleOnly=false to include all open documents, including those opened silently in the background for batch operations
• Combine with get_document_info for detailed information about specific documents

RETURN VALUE
Returns a ResultWithPages object containing pagination metadata and a GetOpenDocumentsData with the list of DocumentInfo objects.")]
    public static ResultWithPages<GetOpenDocumentsData> GetAllOpenDocuments(
        [Description(@"If true (default), returns only documents that are visible in the Inventor UI. If false, returns all open documents including those opened silently in the background. Use false to see all documents opened for batch operations or background processing.")] bool visibleOnly = true,
        [Description("Optional page number (1-based) for returned documents. Defaults to 1. Page size is fixed at 50.")] int pageNumber = 1)
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                // The key depends only on visibleOnly, so the visible-only list and the full list
                // are cached separately, and pageNumber never affects the cache.
                string cacheKey = GetOpenDocumentsCache.BuildKey(visibleOnly);
                // On a hit, allDocuments holds the list stored by an earlier call and enumeration
                // is skipped entirely.
                bool cacheHit = GetOpenDocumentsCache.TryGet(
                    cacheKey,
                    out List<DocumentInfo>? allDocuments);

                if (cacheHit)
                {
                    // Using cached results - skip document enumeration
                }
                else
                {
                    // On a miss, the whole result set is built before any paging, so totalCount
                    // reflects every matching document and not just one page.
                    allDocuments = new List<DocumentInfo>();
                    foreach (global::Inventor.Document doc in InvApp.Documents)
                    {
                        // With visibleOnly true, documents that DocumentUtil reports as not
                        // visible are skipped before any info is built for them.
                        if (visibleOnly && !DocumentUtil.IsVisible(doc))
                        {
                            continue;
                        }

                        // A null info is dropped silently, so the count reflects only documents
                        // for which info could be built.
                        DocumentInfo? docInfo = ObjectInfoUtil.CreateDocumentInfo(InvApp, doc);
                        if (docInfo != null)
                        {
                            allDocuments.Add(docInfo);
                        }
                    }

                    // The complete unpaged list is stored, so a later request for page 2 or 3
                    // pages the same snapshot taken here.
                    GetOpenDocumentsCache.Set(cacheKey, allDocuments);
                }

                // The page size is always 50; pageNumber is passed as given, and PaginationUtil
                // decides how an out-of-range page is handled.
                PaginatedItems<DocumentInfo> paginated = PaginationUtil.Paginate(
                    allDocuments!,
                    new PaginationRequest(pageNumber, 50));

                // The hint tells the client which page number to request next and stresses that
                // the count is already complete, which discourages paging when only a total is
                // needed.
                string paginationInfo = paginated.Pagination.HasNextPage
                    ? $"More document details available on next pages (totalCount above is already COMPLETE for this query). Call get_all_open_documents with pageNumber={paginated.Pagination.NextPageNumber} ONLY if per-document details are needed. Remaining: {paginated.Pagination.RemainingCount}."
                    : "No additional pages.";

                // A " (from cache)" marker in the message lets the caller tell that the list came
                // from a stored snapshot rather than a fresh enumeration.
                string cacheStatus = cacheHit ? " (from cache)" : "";
                string visibilityFilter = visibleOnly ? " (visible only)" : "";
                // Math.Max keeps the displayed page total at least 1, so an empty result reads
                // "Page 1/1" rather than "Page 1/0".
                string message = $"Found {paginated.Pagination.TotalCount} open document(s){visibilityFilter}{cacheStatus}. Page {paginated.Pagination.PageNumber}/{Math.Max(1, paginated.Pagination.TotalPages)} returned {paginated.Items.Count} document(s). {paginationInfo}";

                // The log records the same totals as the message, including the cache marker, so
                // cached and fresh calls can be told apart in the logs.
                LoggerService.Get("DocumentTools").LogInformation(
                    "get_all_open_documents: {TotalCount} total{CacheStatus} - Page {PageNumber}/{TotalPages}",
                    paginated.Pagination.TotalCount,
                    cacheStatus,
                    paginated.Pagination.PageNumber,
                    Math.Max(1, paginated.Pagination.TotalPages));

                // Pagination metadata is returned alongside the page of items, so the client can
                // read hasNextPage and nextPageNumber directly.
                return new ResultWithPages<GetOpenDocumentsData>
                {
                    Success = true,
                    Message = message,
                    Data = new GetOpenDocumentsData { Documents = paginated.Items },
                    Pagination = paginated.Pagination
                };
            }
            catch (Exception ex)
            {
                // On failure, Data is null and no Pagination value is set.
                string message = $"Exception while getting all open documents: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new ResultWithPages<GetOpenDocumentsData>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    #endregion

    #region Get Document Selections

    /// <summary>
    /// Returns info for each object in the active document's selection set; it takes no arguments
    /// and never changes the selection.
    /// </summary>
    [McpServerTool(Name = "get_document_selections")]
    [Description("Retrieves all currently selected objects in the active Inventor document's selection set")]
    public static Result<List<ObjectInfo>?> GetDocumentSelections()
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                List<ObjectInfo> selectedObjectsInfo = new();
                // With no application or no active document, the loop is skipped and an empty list
                // is returned with Success true, not an error.
                if (InvApp?.ActiveDocument != null)
                {
                    // Each entry in SelectSet is passed as a plain object; ObjectInfoUtil decides
                    // what kind of Inventor object it is.
                    foreach (var obj in InvApp.ActiveDocument.SelectSet)
                    {
                        // Objects that GetObjectInfo cannot describe come back null and are left
                        // out, so the result can be shorter than the selection set.
                        var objInfo = ObjectInfoUtil.GetObjectInfo(
                            obj);
                        if (objInfo != null)
                        {
                            selectedObjectsInfo.Add(objInfo);
                        }
                    }
                }

                // Success here means the selection could be read; an empty Data list is a normal
                // answer.
                return new Result<List<ObjectInfo>?>
                {
                    Success = true,
                    Message = "Success",
                    Data = selectedObjectsInfo
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while getting document selections: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<List<ObjectInfo>?>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    #endregion

    #region Find Document Objects

    /// <summary>
    /// Finds objects of one type whose names match any of the given patterns, optionally applies
    /// one action to every match, and returns a page of results. Name patterns are grouped by
    /// occurrence path so that objects inside sub-components are searched in the component's own
    /// document. Discovery and the action run only on a cache miss; later pages come from the
    /// cache. Actions other than None and Select run inside an Inventor transaction that is aborted
    /// when the search reports failure.
    /// </summary>
    [McpServerTool(Name = "find_document_objects")]
    [Description(@"Finds objects in a document by object type and name. Returns ObjectInfo objects with detailed information about each found object. Optionally performs actions on the found objects (select, rename, suppress/unsuppress, hide/show) based on the objectAction parameter.

DOCUMENT SELECTION:
• filePath: Full path to the Inventor document. If empty, uses the active document.
• modelStateName: Optional Model State name. If empty, uses the currently active Model State.

PAGINATION (IMPORTANT FOR LLMS):
• pageNumber is 1-based. pageSize is fixed at 50 (clamped automatically).
• Every response includes pagination metadata: totalPages, hasNextPage, nextPageNumber, remainingCount.
• The totalCount in the response message and pagination metadata is ALWAYS complete on EVERY page — it reflects the full result set for the current query (scoped by document, objectType, and objectNames filters). If the user only needs an object count, do NOT paginate further — the first page already has the complete answer.
• Only paginate when per-object detail data (individual object names, types, properties) is actually needed for the task.
• If hasNextPage is true AND per-object details are needed, call find_document_objects with the returned nextPageNumber until hasNextPage becomes false.

CACHING:
• Results are cached for ~3 minutes to speed up pagination across multiple page requests.
• Cache key is based on: document path, model state (if provided), objectType, objectNames patterns, and action type/value.
• When an action is requested (ActionType != None), the action is applied to ALL matched objects on the first page request (cache miss), then subsequent page requests use cached results."
    )]
    public static ResultWithPages<DocumentObjectSearchData> FindDocumentObjects(
        [Description(@"The type of objects to find. Must be one of: 
            - BrowserNode (generic browser node search), 
            - AnyOccurrence (component occurrences of any document type in assemblies - matches both part and assembly occurrences),
            - AssemblyOccurrence (component occurrences in assemblies that reference assembly documents),
            - AssemblyJoint (assembly joints in assemblies),
            - PartOccurrence (component occurrences in assemblies that reference part documents),
            - ReferencedComponent (referenced components in parts), 
            - Feature (part features or features in assembly), 
            - WorkPlane, WorkAxis, WorkPoint, UserCoordinateSystem (work features), 
            - AssemblyConstraint (assembly constraints), 
            - ClientBrowserNodeDefinition (client browser node definition objects - custom browser node definitions),
            - SurfaceBody (part surface body that could be surface or solid), 
            - Face (part faces - uses internal name (GUID) for matching since faces are unnamed),
            - PlanarSketch, Sketch3D,
            - SheetFormat (sheet format definitions in drawing documents - defines standard sheet sizes and layouts),
            - BorderDefinition (border definition objects in drawing documents - template borders that can be applied to sheets),
            - TitleBlockDefinition (title block definition objects in drawing documents - template title blocks that can be applied to sheets),
            - Border (border objects on sheets - actual border instances applied to sheets),
            - TitleBlock (title block objects on sheets - actual title block instances applied to sheets),
            - DrawingView (drawing views on the active sheet), 
            - DrawingSheet (drawing sheets in drawing documents),
            - DrawingSketch (drawing sketch objects on sheets - 2D sketches created directly on the active sheet),
            - DrawingSymbol (drawing symbol annotations on the active sheet, including Feature Control Frame symbol, Welding Symbol, Transition Symbol, Surface Texture Symbol and Edge Symbol),
            - DrawingBalloon (balloon annotations on the active sheet),
            - DrawingNote (drawing feature note annotations on the active sheet, including Punch Note, Hole Thread Note, Bend Note, Chamfer Note, Leader Note and General Note),
            - DrawingRevisionTable (revision table annotations on the active sheet),
            - DrawingRevisionCloud (revision cloud annotations on the active sheet),
            - DrawingDimension (dimension annotations on the active sheet),
            - PartsList (parts list annotations on the active sheet),
            - HoleTable (hole table annotations on the active sheet)
            ")]
        DocumentObjectType objectType,
        [Description(@"List of object name patterns to find. Each pattern can be either a literal name or a regular expression. Patterns are matched case-insensitively. Objects matching any pattern in the list will be found.
            
            Examples:
            - Literal names: ['Part1', 'Sketch1'] - matches exact names
            - Regex patterns: ['^Part.*', 'Sketch[0-9]+'] - matches names starting with 'Part' or names like 'Sketch1', 'Sketch2', etc.
            - Mixed: ['Part1', '^Sketch.*'] - can mix literal names and regex patterns
            - Occurrence paths: ['top/sub:1/solid1'] - finds object 'solid1' under occurrence 'top/sub:1'. The format is 'occurrencePath/objectName' where occurrencePath uses '/' separators (e.g., 'top/sub:1' or 'top/sub/name')
            - Face internal names (GUIDs): ['{12345678-1234-1234-1234-123456789ABC}', '^\{.*\}'] - for Face objects, patterns match against the internal name which is a GUID (e.g., '{12345678-1234-1234-1234-123456789ABC}')
            - Face with occurrence paths: ['sub:1/{12345678-1234-1234-1234-123456789ABC}'] - finds a face with a specific GUID in a sub-component
            
            When an occurrence path is detected (name contains '/'), the last segment is treated as the object name, and the preceding segments form the occurrence path. Objects are searched within the specified occurrence's component definition.
            
            Note: Face objects in Inventor are unnamed, so matching is performed against their internal name property (which is a GUID) instead of a regular name. To find faces in sub-components within an assembly, use occurrence paths.
            
            Regular expression syntax follows .NET regex standards. Special characters like . * + ? ^ $ [ ] ( ) { } | \ need to be escaped if you want to match them literally.
            
            Default value is ['.*'] which matches all objects of the specified type. To find specific objects, provide a list with one or more name patterns.")]
        List<string>? objectNames = null,
        [Description(@"Defines the action to perform on the detected objects. This is an ObjectAction object containing:
            - ActionType: The type of action (None, Select, Rename, Suppress, Visibility, ApplyAppearance). It is 'None' as default for just returning the detected objects.
            - Value: The value for the action:
              * None: the value will be ignored with no action performed
              * Select: string ('select' = add to selection, 'replace' = clear then select, 'unselect' = remove from selection) - defaults to 'select'
              * Rename: string (the new name) - required
              * Suppress: string ('true' = suppress, 'false' = unsuppress) - defaults to 'true'
              * Visibility: string ('true' = show, 'false' = hide) - defaults to 'true'
              * ApplyAppearance: string (the appearance name) - required. Appearance is searched in document, active library, and other libraries. This action can apply on Component Occurrence (appearance override) in assemblies, or Part Features, Surface Bodies and Faces in parts.
            
            Examples:
            - { ActionType: 'None' } - No action
            - { ActionType: 'Select', Value: 'select' } - Add to current selection
            - { ActionType: 'Select', Value: 'replace' } - Clear selection, then select
            - { ActionType: 'Select', Value: 'unselect' } - Remove from selection
            - { ActionType: 'Rename', Value: 'NewName' } - Rename to 'NewName'
            - { ActionType: 'Suppress', Value: 'true' } - Suppress objects
            - { ActionType: 'Visibility', Value: 'false' } - Hide objects
            - { ActionType: 'ApplyAppearance', Value: 'Blue' } - Apply appearance 'Blue' to objects
            
            IMPORTANT: Not all object types support all actions. Always verify the action succeeded by checking the returned ObjectInfo. If ObjectInfo properties don't match the intended result, the object type likely doesn't support that action.")]
        ObjectAction? objectAction = null,
        [Description("Full path to the Inventor document. If empty, uses the active document.")] string filePath = "",
        [Description("Optional Model State name. If empty, uses the currently active Model State.")] string modelStateName = "",
        [Description("Optional page number (1-based) for returned objects. Defaults to 1. Page size is fixed at 50.")] int pageNumber = 1
    )
    {
        // A missing action is normalised to None, so every later check can read
        // objectAction.ActionType without a null test.
        objectAction ??= new ObjectAction(ObjectActionType.None, null);

        // Selection changes stay outside a transaction; only modifying actions (Rename, Suppress,
        // Visibility, ApplyAppearance) are wrapped, so a failed run of those can be aborted.
        bool useTransaction = objectAction.ActionType != ObjectActionType.None
                              && objectAction.ActionType != ObjectActionType.Select;

        // The search is written once as a function so it can run either directly or inside a
        // transaction, chosen at the end of the method.
        Func<global::Inventor.Application, ResultWithPages<DocumentObjectSearchData>?> executeLogic = (global::Inventor.Application InvApp) =>
        {
            try
            {
                // The third argument is the openVisible flag named in CloseDocuments; false is
                // passed here.
                global::Inventor.Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateName, false);
                // The message tells apart an empty filePath, meaning no active document was found,
                // from a named path that could not be resolved.
                if (doc == null)
                {
                    string notFoundMessage = string.IsNullOrEmpty(filePath)
                        ? "No active document available for finding objects"
                        : $"Document not found: {filePath}";
                    LoggerService.Get("DocumentTools").LogWarning(notFoundMessage);
                    return new ResultWithPages<DocumentObjectSearchData>
                    {
                        Success = false,
                        Message = notFoundMessage,
                        Data = null
                    };
                }

                // If no names provided, default to regex '.*'
                if (objectNames == null || objectNames.Count == 0)
                {
                    // This assignment changes the captured parameter itself, so the default ".*"
                    // is also what goes into the cache key below.
                    objectNames = new List<string> { ".*" };
                }

                string docFullFileName = doc.FullFileName;
                // The model state in the key is resolved to a name, so a request with an empty
                // modelStateName while "Master" is active shares a cache entry with an explicit
                // request for "Master".
                string resolvedModelState = !string.IsNullOrEmpty(modelStateName)
                    ? modelStateName
                    : DocumentToolsUtil.GetActiveModelStateName(doc) ?? string.Empty;

                // The key combines document path, model state, type, patterns and action, so the
                // same search with a different action value is a separate entry and runs again.
                string cacheKey = FindDocumentObjectsCache.BuildKey(
                    docFullFileName,
                    resolvedModelState,
                    objectType,
                    objectNames,
                    objectAction);

                // A hit skips both discovery and the action, so a repeated identical action
                // request within the cache lifetime is not applied a second time.
                bool cacheHit = FindDocumentObjectsCache.TryGet(
                    cacheKey,
                    out List<ObjectInfo>? allObjectsInfo);

                if (cacheHit)
                {
                    // Using cached results - skip discovery and action application.
                }
                else
                {
                    allObjectsInfo = new List<ObjectInfo>();

                    // "replace" clears the top document's selection once, before any pattern group
                    // runs, so objects from every group end up selected together.
                    if (objectAction.ActionType == ObjectActionType.Select
                        && objectAction.Value == "replace")
                    {
                        doc.SelectSet.Clear();
                    }

                    // Patterns are grouped by occurrence path. For example, "top/sub:1/solid1" and
                    // "top/sub:1/Face.*" both go under "top/sub:1" with names "solid1" and
                    // "Face.*", so that occurrence is resolved once for both.
                    Dictionary<string, List<string>> groupedByOccurrence = new();
                    foreach (string objectName in objectNames)
                    {
                        (string occurrencePath, string actualObjectName) = ObjectFinderUtil.ExtractOccurrencePathFromName(objectName);
                        if (!groupedByOccurrence.ContainsKey(occurrencePath))
                        {
                            groupedByOccurrence[occurrencePath] = new List<string>();
                        }

                        groupedByOccurrence[occurrencePath].Add(actualObjectName);
                    }

                    // Each group is searched and acted on independently; a group whose occurrence
                    // cannot be resolved is skipped with a warning while the other groups still
                    // run.
                    foreach (KeyValuePair<string, List<string>> pathGroup in groupedByOccurrence)
                    {
                        string occurrencePath = pathGroup.Key;
                        List<string> namesInGroup = pathGroup.Value;

                        // By default a group searches the top document; only a non-empty path on
                        // an assembly redirects the search to a component's document.
                        global::Inventor.Document targetDoc = doc;
                        global::Inventor.ComponentOccurrence? targetOcc = null;

                        // A non-empty occurrence path on a document that is not an assembly fails
                        // this test, so those names are searched in the top document itself.
                        if (!string.IsNullOrEmpty(occurrencePath) && doc is AssemblyDocument asmDoc)
                        {
                            // The occurrence is looked up by its path among the top assembly's
                            // occurrences.
                            targetOcc = ComponentUtil.FindOccurrenceByPath(
                                asmDoc.ComponentDefinition.Occurrences,
                                occurrencePath);

                            if (targetOcc == null)
                            {
                                LoggerService.Get("DocumentTools").LogWarning("Occurrence not found: {OccurrencePath}", occurrencePath);
                                continue;
                            }

                            // A resolved occurrence without a definition or document causes the
                            // group to be skipped, which leaves its patterns with no results
                            // rather than failing the whole call.
                            global::Inventor.ComponentDefinition? compDef = targetOcc.Definition;
                            if (compDef == null)
                            {
                                LoggerService.Get("DocumentTools").LogWarning("Component definition not found for occurrence: {OccurrencePath}", occurrencePath);
                                continue;
                            }

                            targetDoc = compDef.Document as global::Inventor.Document;
                            if (targetDoc == null)
                            {
                                LoggerService.Get("DocumentTools").LogWarning("Document not found for component definition: {OccurrencePath}", occurrencePath);
                                continue;
                            }
                        }

                        // Patterns are compiled once per group and reused for every candidate
                        // object of the requested type.
                        var compiledRegexes = ObjectFinderUtil.CompileNamePatterns(namesInGroup);
                        var foundObjects = ObjectFinderUtil.FindObjects(targetDoc, objectType, compiledRegexes);

                        // Selection always targets the top document's select set, even when
                        // objects were found inside a component's document.
                        global::Inventor.SelectSet selectSet = doc.SelectSet;
                        // A new collection is created for each group, so each group's selection is
                        // applied separately after its own loop.
                        ObjectCollection objColl = InvApp.TransientObjects.CreateObjectCollection();

                        foreach (var obj in foundObjects)
                        {
                            try
                            {
                                // Select objects are added to the collection or removed from the
                                // selection here, and the actual selecting happens after the loop.
                                if (objectAction.ActionType == ObjectActionType.Select)
                                {
                                    string selectionMode = objectAction.Value;
                                    object selectObj = obj;
                                    if (targetOcc != null)
                                    {
                                        try
                                        {
                                            // For objects found inside an occurrence, a proxy
                                            // places them in the top assembly's context; if
                                            // creating the proxy throws, the object itself is used
                                            // unchanged.
                                            targetOcc.CreateGeometryProxy(obj, out selectObj);
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // "unselect" removes each object from the selection
                                    // immediately and ignores objects that cannot be removed; any
                                    // other value, including "select", "replace" or null, gathers
                                    // the object for selection.
                                    if (selectionMode == "unselect")
                                    {
                                        try
                                        {
                                            selectSet.Remove(selectObj);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                    else
                                    {
                                        objColl.Add(selectObj);
                                    }
                                }

                                // Each matched object receives the same requested name; an empty
                                // Value only logs a warning and leaves the object unchanged.
                                if (objectAction.ActionType == ObjectActionType.Rename)
                                {
                                    var newName = objectAction.Value?.ToString();
                                    if (string.IsNullOrEmpty(newName))
                                    {
                                        LoggerService.Get("DocumentTools").LogWarning("Rename action requires Value parameter to be provided with the new name");
                                    }
                                    else
                                    {
                                        // PutObjectName reports failure as false rather than by
                                        // throwing, and that failure is logged under the object's
                                        // current name.
                                        if (ObjectInfoUtil.PutObjectName(obj, newName))
                                        {
                                            LoggerService.Get("DocumentTools").LogInformation("Renamed object to: {NewName}", newName);
                                        }
                                        else
                                        {
                                            string objectName = ObjectInfoUtil.GetObjectTypeAndName(obj).name;
                                            LoggerService.Get("DocumentTools").LogWarning("Failed to rename object: {ObjectName}", objectName ?? "Unknown");
                                        }
                                    }
                                }
                                // GetBoolValue(true) makes suppress the default when Value is
                                // missing, so a bare Suppress action suppresses matched objects.
                                if (objectAction.ActionType == ObjectActionType.Suppress)
                                {
                                    bool suppress = objectAction.GetBoolValue(true);
                                    if (ObjectInfoUtil.PutObjectSuppression(obj, suppress))
                                    {
                                        LoggerService.Get("DocumentTools").LogInformation("{Action} object", suppress ? "Suppressed" : "Unsuppressed");
                                    }
                                    else
                                    {
                                        string objectName = ObjectInfoUtil.GetObjectTypeAndName(obj).name;
                                        LoggerService.Get("DocumentTools").LogWarning("Failed to {Action} object: {ObjectName}", suppress ? "suppress" : "unsuppress", objectName ?? "Unknown");
                                    }
                                }
                                // As with Suppress, a missing value defaults to true, which here
                                // means show.
                                if (objectAction.ActionType == ObjectActionType.Visibility)
                                {
                                    bool visible = objectAction.GetBoolValue(true);
                                    if (ObjectInfoUtil.PutObjectVisibility(obj, visible))
                                    {
                                        LoggerService.Get("DocumentTools").LogInformation("{Action} object", visible ? "Showed" : "Hid");
                                    }
                                    else
                                    {
                                        string objectName = ObjectInfoUtil.GetObjectTypeAndName(obj).name;
                                        LoggerService.Get("DocumentTools").LogWarning("Failed to {Action} object: {ObjectName}", visible ? "show" : "hide", objectName ?? "Unknown");
                                    }
                                }
                                // The appearance name is trimmed, so " Blue " and "Blue" look up
                                // the same appearance; an empty or whitespace value only logs a
                                // warning.
                                if (objectAction.ActionType == ObjectActionType.ApplyAppearance)
                                {
                                    var appearanceName = objectAction.Value?.Trim();
                                    if (string.IsNullOrEmpty(appearanceName))
                                    {
                                        LoggerService.Get("DocumentTools").LogWarning("ApplyAppearance action requires Value parameter to be provided with the appearance name");
                                    }
                                    else
                                    {
                                        // Occurrences are given appearance overrides in the top
                                        // document, while other objects found under an occurrence
                                        // use that component's document. When no occurrence was
                                        // resolved, targetDoc already equals doc, so the last two
                                        // branches give the same document.
                                        global::Inventor.Document appearanceApplyDoc;
                                        if (obj is global::Inventor.ComponentOccurrence)
                                        {
                                            appearanceApplyDoc = doc;
                                        }
                                        else if (targetOcc != null)
                                        {
                                            appearanceApplyDoc = targetDoc;
                                        }
                                        else
                                        {
                                            appearanceApplyDoc = doc;
                                        }

                                        // A false result from the appearance helper is logged as a
                                        // warning; the object still appears in the results below.
                                        if (MaterialUtil.ApplyAppearanceToObject(InvApp, appearanceApplyDoc, obj, appearanceName))
                                        {
                                            var objectName = ObjectInfoUtil.GetObjectTypeAndName(obj).name;
                                            LoggerService.Get("DocumentTools").LogInformation("Applied appearance '{AppearanceName}' to object '{ObjectName}'", appearanceName, objectName ?? "Unknown");
                                        }
                                        else
                                        {
                                            var objectName = ObjectInfoUtil.GetObjectTypeAndName(obj).name;
                                            LoggerService.Get("DocumentTools").LogWarning("Failed to apply appearance '{AppearanceName}' to object '{ObjectName}'", appearanceName, objectName ?? "Unknown");
                                        }
                                    }
                                }

                                // Info is read after any action has run, so the returned
                                // ObjectInfo shows the state after renaming, suppressing or
                                // hiding, which lets the caller check whether the action took
                                // effect.
                                ObjectInfo? objInfo = ObjectInfoUtil.GetObjectInfo(obj);

                                if (objInfo != null)
                                {
                                    allObjectsInfo.Add(objInfo);
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception while handling one object logs a warning and leaves
                                // that object out of the results; the loop continues with the
                                // rest.
                                string objectName = ObjectInfoUtil.GetObjectTypeAndName(obj).name;
                                LoggerService.Get("DocumentTools").LogWarning(ex, "Failed to process object: {ObjectName}", objectName ?? "Unknown");
                            }
                        }

                        // Collected objects are selected in one call per group, and only when at
                        // least one object was gathered, so non-Select actions and "unselect" skip
                        // this step.
                        if (objColl.Count > 0)
                        {
                            DocumentToolsUtil.ExpandBrowserAndSelectItems(doc, objColl);
                        }
                    }

                    // The cached list holds info captured right after the action, so later pages
                    // show that state even if the document changes afterwards.
                    FindDocumentObjectsCache.Set(cacheKey, allObjectsInfo);
                }

                // All matches from every group were collected before this point; only now is the
                // single requested page of 50 cut out.
                PaginatedItems<ObjectInfo> paginated = PaginationUtil.Paginate(
                    allObjectsInfo!,
                    new PaginationRequest(pageNumber, 50));

                string paginationInfo = paginated.Pagination.HasNextPage
                    ? $"More object details available on next pages (totalCount above is already COMPLETE for this query). Call find_document_objects with pageNumber={paginated.Pagination.NextPageNumber} ONLY if per-object details are needed. Remaining: {paginated.Pagination.RemainingCount}."
                    : "No additional pages.";

                string cacheStatus = cacheHit ? " (from cache)" : "";
                // The action text varies with the cache: on a hit it says the action was applied
                // earlier, on a miss it states that it was applied to every matched object.
                string actionStatus = objectAction.ActionType == ObjectActionType.None
                    ? string.Empty
                    : cacheHit
                        ? $" Action '{objectAction.ActionType}' was applied on the initial request; returning cached results."
                        : $" Action '{objectAction.ActionType}' applied to all {paginated.Pagination.TotalCount} matched object(s).";
                // The object type and the complete total are placed first so that a caller needing
                // only a count can stop at page 1.
                string message = $"Found {paginated.Pagination.TotalCount} {objectType} object(s){cacheStatus}.{actionStatus} Page {paginated.Pagination.PageNumber}/{Math.Max(1, paginated.Pagination.TotalPages)} returned {paginated.Items.Count} object(s). {paginationInfo}";
                LoggerService.Get("DocumentTools").LogInformation(
                    "find_document_objects {ObjectType}: {TotalCount} total{CacheStatus} - Page {PageNumber}/{TotalPages}",
                    objectType,
                    paginated.Pagination.TotalCount,
                    cacheStatus,
                    paginated.Pagination.PageNumber,
                    Math.Max(1, paginated.Pagination.TotalPages));

                // Success is true whenever the search ran, even if some actions failed; per-object
                // action failures appear only in the logs and in the returned ObjectInfo.
                return new ResultWithPages<DocumentObjectSearchData>
                {
                    Success = true,
                    Message = message,
                    Data = new DocumentObjectSearchData { Objects = paginated.Items },
                    Pagination = paginated.Pagination
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while finding document objects: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new ResultWithPages<DocumentObjectSearchData>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        };

        // Modifying actions run inside a named transaction; the name comes from this method
        // through GetToolTxnName.
        if (useTransaction)
        {
            return InventorContext.InvokeTransaction(InvApp =>
            {
                ResultWithPages<DocumentObjectSearchData>? result = executeLogic(InvApp);
                // A failed search, such as a document that was not found, aborts the transaction;
                // a successful one commits, including any partial action results.
                return (result.Success ? ETxnStatus.Success : ETxnStatus.Abort, result);
            }, InvMcpToolsUtil.GetToolTxnName(MethodBase.GetCurrentMethod()));
        }

        // None and Select run directly, without a transaction around them.
        return InventorContext.Invoke(executeLogic);
    }

    #endregion

    #region Update Out-Of-Date Components

    /// <summary>
    /// Resolves a document, possibly with a given model state, and asks Inventor to recompute its
    /// out-of-date entities.
    /// </summary>
    [McpServerTool(Name = "update_document")]
    [Description(@"Updates out-of-date entities in a document and forces a recompute of out-of-date entities. Entities become out-of-date when their referenced files or dependencies are modified. This includes components, geometry, and other document entities. Only entities that are out-of-date will be recomputed.")]
    public static Result<bool> UpdateDocument(
        [Description("The full path to the Inventor document. If empty, uses the active document. The document will be opened automatically if not already open.")] string filePath = "",
        [Description(@"Optional Model State name to use. If provided, the document will be opened with the specified Model State active. If empty or not provided, uses the currently active Model State. Model States allow different component configurations in the same assembly file.")] string modelStateName = "",
        [Description(@"If true, suppresses error messages and continues updating despite errors. If false (default), update stops on encountering errors.")] bool suppressErrors = false)
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                // Get document from file path, opening it if necessary
                global::Inventor.Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateName, false);

                // The message repeats filePath, which is empty when the active document was
                // requested and not found.
                if (doc == null)
                {
                    return new Result<bool>
                    {
                        Success = false,
                        Message = $"Document not found: {filePath}",
                        Data = false
                    };
                }

                // suppressErrors is passed straight through to Update2; whether the update then
                // stops or continues on errors is up to Inventor.
                doc.Update2(suppressErrors);

                return new Result<bool>
                {
                    Success = true,
                    Message = "Success",
                    Data = true
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while updating out-of-date components: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<bool>
                {
                    Success = false,
                    Message = message,
                    Data = false
                };
            }
        });
    }

    #endregion

    #region Export Document As PDF

    /// <summary>
    /// Exports a document to PDF, deriving the output path when none is given, and can open the
    /// result in the system viewer. A document the tool had to open is closed again after a
    /// successful export.
    /// </summary>
    [McpServerTool(Name = "export_document_as_pdf")]
    [Description(@"Export the specified or active Inventor document as a PDF file. Returns the PDF file path if successful, or empty if failed. Optionally specify the document path, output PDF path, export options, and whether to open the PDF after export.

DOCUMENT HANDLING:
• If filePath is provided and the document is not already open, it will be automatically opened for export and then closed after export completes.
• If filePath is empty, uses the active document (document must already be open).
• Documents that were opened automatically for export will be closed after export to avoid leaving documents open unnecessarily.")]
    public static Result<string> ExportDocumentAsPDF(
        [Description(@"The full path to the Inventor document to export. If empty, uses the active document. If the document is not already open, it will be automatically opened for export and closed afterward.")] string filePath = "",
        [Description(@"The full path for the output PDF file. If empty, saves next to the document with the same name and .pdf extension.")] string outputPdfPath = "",
        [Description(@"Optional PDF export options as a dictionary of string key-value pairs. 

Supported options (only effective for drawing documents):
- All_Color_AS_Black: ""true"" or ""false"" (bool) indicating whether all the Drawing colors should be black. Defaults to false.
- Remove_Line_Weights: ""true"" or ""false"" (bool) indicating whether the Drawing line weights should be removed. Defaults to false.
- Vector_Resolution: integer as string (e.g., ""400"") indicating the vector resolution for the PDF export. Default is 400 (DPI).
- Print_Excluded_Sheets: ""true"" or ""false"" (bool) indicating whether excluded sheets should be printed. Only available when Sheet_Range is set to All or Select. Defaults to false.
- Sheet_Range: ""All"", ""Current"", or ""Select"" indicating which sheets are to be printed. Defaults to Current (Print the current Sheet in the Drawing.).
    - If ""Select"" is used, also provide:
        - Custom_Begin_Sheet: 1-based index of the first sheet to export (positive integer as string)
        - Custom_End_Sheet: 1-based index of the last sheet to export (positive integer as string)
        - Both must be positive integers within the sheet count range.
        - It is recommended to check the sheet count of the drawing before calling this tool.

Options are ignored for non-drawing documents.")] Dictionary<string, string>? optionsDict = null,
        [Description(@"Optional Model State name or iComponent member name. If the document is an iComponent factory (iPart or iAssembly), this parameter is used as the iMember name. If the document is a Model State factory, this parameter is used as the Model State name to activate. If empty or not provided, uses the currently active Model State or iMember.")] string modelStateOrMemberName = "",
        [Description(@"If true (default), the PDF will be opened automatically with the default system viewer after export. If false, the PDF will not be opened.")] bool openAfterExport = true
    )
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                // Whether the file was open is captured before FileName2Doc runs, because that
                // call may open it; this flag later decides whether the document is closed again.
                bool wasAlreadyOpen = DocumentUtil.IsFileOpened(filePath);

                // The third argument is the same openVisible flag named in CloseDocuments; true is
                // passed here.
                global::Inventor.Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateOrMemberName, true);
                if (doc == null)
                {
                    return new Result<string>
                    {
                        Success = false,
                        Message = $"Document not found: {filePath}",
                        Data = string.Empty
                    };
                }

                // Without an output path, the PDF goes beside the document. For example,
                // "C:\Parts\Box.ipt" becomes "C:\Parts\Box.pdf". A document with no file name
                // cannot supply a path, so that case fails here.
                if (string.IsNullOrWhiteSpace(outputPdfPath))
                {
                    string docPath = doc.FullFileName;
                    if (string.IsNullOrWhiteSpace(docPath))
                    {
                        return new Result<string>
                        {
                            Success = false,
                            Message = "Document has no file path",
                            Data = string.Empty
                        };
                    }
                    outputPdfPath = System.IO.Path.ChangeExtension(docPath, ".pdf");
                }

                // Export options go to the helper as given; this method does not check them.
                bool isExportToPDFSuccess = DocumentToolsUtil.ExportAsPDF(
                    InvApp,
                    doc,
                    outputPdfPath,
                    optionsDict);

                if (!isExportToPDFSuccess)
                {
                    return new Result<string>
                    {
                        Success = false,
                        Message = "Failed to export document as PDF",
                        Data = string.Empty
                    };
                }

                // The viewer is started on a thread-pool thread, so the tool returns without
                // waiting for it; UseShellExecute makes the OS open the file with its associated
                // application.
                if (openAfterExport)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = outputPdfPath,
                                UseShellExecute = true
                            });
                        }
                        catch (Exception ex)
                        {
                            // A failure to open the viewer is only logged; the export result
                            // returned to the caller is unaffected.
                            LoggerService.Get("DocumentTools").LogError(ex, "Exception while opening exported PDF: {outputPdfPath}", outputPdfPath);
                        }
                    });
                }

                if (!wasAlreadyOpen)
                {
                    // In Inventor's Close, true skips saving, so a document opened only for this
                    // export is closed without saving anything.
                    doc.Close(true);
                }

                // Data carries the final PDF path, which may be the derived one rather than what
                // the caller passed.
                return new Result<string>
                {
                    Success = true,
                    Message = "Success",
                    Data = outputPdfPath
                };
            }
            catch (Exception ex)
            {
                string message = $"Exception while exporting document as PDF: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<string>
                {
                    Success = false,
                    Message = message,
                    Data = string.Empty
                };
            }
        });
    }

    #endregion

    #region Export Document As Image

    /// <summary>
    /// Exports the document's view as an image of the requested size, format and background,
    /// choosing or correcting the output path's extension first. It needs an open view of the
    /// document, and closes the document afterwards if the tool opened it.
    /// </summary>
    [McpServerTool(Name = "export_document_as_image")]
    [Description(@"Export the specified or active Inventor document as an image file. Supports BMP, JPEG, PNG, TIFF, and GIF formats. Returns the image file path if successful, or empty if failed. You can specify width, height, image type, whether the background should be transparent, and optional solid or gradient background color. Optionally open the image after export.

DOCUMENT HANDLING:
• If filePath is provided and the document is not already open, it will be automatically opened for export and then closed after export completes.
• If filePath is empty, uses the active document (document must already be open).
• Documents that were opened automatically for export will be closed after export to avoid leaving documents open unnecessarily.")]
    public static Result<string> ExportDocumentAsImage(
        [Description(@"The full path to the Inventor document to export. If empty, uses the active document. If the document is not already open, it will be automatically opened for export and closed afterward.")] string filePath = "",
        [Description(@"The full path for the output image file. The extension must match the image type. If not, it will be replaced automatically. If not specified, the image file will be generated next to the document, using the document name and the correct extension. ")] string outputImagePath = "",
        [Description(@"The width of the output image in pixels.")] int width = 1920,
        [Description(@"The height of the output image in pixels.")] int height = 1080,
        [Description(@"The image format type. Must be one of: BMP (Bitmap, .bmp), JPEG (Jpeg, .jpg), PNG (Png, .png), TIFF (Tiff, .tiff), GIF (Gif, .gif). Use the enum name exactly as shown.")] ImageExportType imageType = ImageExportType.PNG,
        [Description(@"If true, the background will be transparent (if supported by the format). Default is false.")] bool transparentBackground = false,
        [Description(@"Optional top background color as an RGB string (e.g. RGB(255,255,255)). If set without bottomBackgroundColor, the background is a solid color. If bottomBackgroundColor is also set, the background is a gradient from this color at the top to the bottom color.")] string topBackgroundColor = "",
        [Description(@"Optional bottom background color for a vertical gradient; only valid when topBackgroundColor is supplied. Same RGB string format as topBackgroundColor (e.g. RGB(200,200,255)).")] string bottomBackgroundColor = "",
        [Description(@"Optional Model State name or iComponent member name. If the document is an iComponent factory (iPart or iAssembly), this parameter is used as the iMember name. If the document is a Model State factory, this parameter is used as the Model State name to activate. If empty or not provided, uses the currently active Model State or iMember.")] string modelStateOrMemberName = "",
        [Description(@"If true (default), the image will be opened automatically with the default system viewer after export. If false, the image will not be opened.")] bool openAfterExport = true
    )
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                // As in the PDF export, the open state is captured before resolving the document,
                // so only a document the tool itself opened gets closed.
                bool wasAlreadyOpen = DocumentUtil.IsFileOpened(filePath);

                global::Inventor.Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateOrMemberName, true);
                if (doc == null)
                {
                    return new Result<string>
                    {
                        Success = false,
                        Message = $"Document not found: {filePath}",
                        Data = string.Empty
                    };
                }

                // Each format maps to one extension; the discard arm covers numeric values outside
                // the enum, which then fail as an invalid image type.
                string ext = imageType switch
                {
                    ImageExportType.BMP => ".bmp",
                    ImageExportType.JPEG => ".jpg",
                    ImageExportType.PNG => ".png",
                    ImageExportType.TIFF => ".tiff",
                    ImageExportType.GIF => ".gif",
                    _ => null!
                };
                if (ext == null)
                {
                    return new Result<string>
                    {
                        Success = false,
                        Message = $"Invalid image type: {imageType}",
                        Data = string.Empty
                    };
                }

                // A given path keeps its name, but its extension is forced to match the format.
                // For example, "C:\out\shot.jpeg" with PNG becomes "C:\out\shot.png", and
                // "C:\out\shot" gains ".png".
                if (!string.IsNullOrWhiteSpace(outputImagePath))
                {
                    string currentExt = System.IO.Path.GetExtension(outputImagePath)?.ToLower();
                    // The comparison ignores case, so "shot.PNG" with PNG is kept as it is.
                    if (string.IsNullOrWhiteSpace(currentExt) || !string.Equals(currentExt, ext, StringComparison.OrdinalIgnoreCase))
                    {
                        outputImagePath = System.IO.Path.ChangeExtension(outputImagePath, ext);
                    }
                }
                else
                {
                    // With no path given, the image goes beside the document: "C:\Parts\Box.ipt"
                    // with JPEG gives "C:\Parts\Box.jpg".
                    string docPath = doc.FullFileName;
                    if (string.IsNullOrWhiteSpace(docPath))
                    {
                        return new Result<string>
                        {
                            Success = false,
                            Message = "Document has no file path",
                            Data = string.Empty
                        };
                    }
                    string imgFileNameWithoutImgExt = System.IO.Path.GetFileNameWithoutExtension(docPath);
                    string docDir = System.IO.Path.GetDirectoryName(docPath);
                    outputImagePath = System.IO.Path.Combine(docDir, imgFileNameWithoutImgExt + ext);
                }

                // The export works from a view, not from the document, so the first view in the
                // application that shows this document is used.
                View? viewToExport = null;

                foreach (View v in InvApp.Views)
                {
                    Document? vDoc = v.Document;
                    // Views are matched by an exact, case-sensitive comparison of full file names,
                    // and the first match wins.
                    if (vDoc != null && vDoc.FullFileName == doc.FullFileName)
                    {
                        viewToExport = v;
                        break;
                    }
                }

                // A document with no matching view, for example one with no window, fails here
                // before any file is written.
                if (viewToExport == null)
                {
                    return new Result<string>
                    {
                        Success = false,
                        Message = "No view found in document",
                        Data = string.Empty
                    };
                }

                // Size, transparency and the two color strings go to the helper as given; no range
                // or format check happens in this method.
                bool isExportViewAsImageSuccess = DocumentToolsUtil.ExportViewAsImage(
                    InvApp,
                    viewToExport,
                    outputImagePath,
                    width,
                    height,
                    transparentBackground,
                    topBackgroundColor,
                    bottomBackgroundColor);

                if (!isExportViewAsImageSuccess)
                {
                    return new Result<string>
                    {
                        Success = false,
                        Message = "Failed to export view as image",
                        Data = string.Empty
                    };
                }

                // The image opens on a thread-pool thread, exactly as in the PDF export, so the
                // tool returns without waiting for the viewer.
                if (openAfterExport)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo
                            {
                                FileName = outputImagePath,
                                UseShellExecute = true
                            });
                        }
                        catch (Exception ex)
                        {
                            LoggerService.Get("DocumentTools").LogError(ex, "Exception while opening exported image: {ImagePath}", outputImagePath);
                        }
                    });
                }

                // In Inventor's Close, true skips saving, so a document opened only for this
                // export is closed without saving anything.
                if (!wasAlreadyOpen)
                {
                    doc.Close(true);
                }

                // Data carries the final image path, including any extension correction made
                // above.
                return new Result<string>
                {
                    Success = true,
                    Message = "Success",
                    Data = outputImagePath
                };
            }
            catch (Exception ex)
            {
                string message = $"Exception while exporting document as image: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<string>
                {
                    Success = false,
                    Message = message,
                    Data = string.Empty
                };
            }
        });
    }

    #endregion

    #region Document Settings

    /// <summary>
    /// Image formats accepted by ExportDocumentAsImage; each value maps to one file extension in
    /// that method's switch.
    /// </summary>
    public enum ImageExportType
    {
        BMP,    // Bitmap
        JPEG,   // JPEG
        PNG,    // PNG
        TIFF,   // TIFF
        GIF     // GIF
    }

    /// <summary>
    /// Reads settings from a document resolved by path and model state and wraps them with the
    /// document's path and type; it changes nothing.
    /// </summary>
    [McpServerTool(Name = "get_document_settings")]
    [Description(@"Gets all document settings. Use this to inspect current configuration before calling edit_document_settings.

RETURNED SETTINGS
• Units (all docs): lengthUnits, angleUnits, massUnits, timeUnits
• Styles (part/assembly): activeLightingStyle, activeMaterial (part only), activeAppearance (part only), activeStandardStyle
• BOM Settings (part/assembly): bomSettings.bomStructure, bomSettings.bomQuantityType (kEachBOMQuantity, kParameterBOMQuantity), bomSettings.bomBaseQuantity, bomSettings.bomBaseUnits
• Sketch Settings (part/assembly/drawing): sketchSettings.xSnapSpacing, sketchSettings.ySnapSpacing, sketchSettings.minorLinesPerMajorGridLine, sketchSettings.snapsPerMinorGrid, sketchSettings.displayLineWeights (drawing), sketchSettings.lineWeightType (drawing)
• Display Settings (part/assembly/presentation): displaySettings.displayMode, displaySettings.projectionType, displaySettings.rayTracingEnabled, displaySettings.rayTracingQuality, displaySettings.depthDimmingEnabled, displaySettings.showAmbientShadows, displaySettings.showGroundPlane, displaySettings.showGroundReflections, displaySettings.showGroundShadows, displaySettings.showObjectShadows, displaySettings.texturesEnabled, displaySettings.displaySilhouettes, displaySettings.edgeColor, displaySettings.hiddenLineDimmingPercent
• Parameter Settings (part/assembly/drawing): parameterSettings.angularDimensionPrecision, parameterSettings.linearDimensionPrecision, parameterSettings.dimensionDisplayType, parameterSettings.displayParameterAsExpression
• Drawing Settings (drawing): drawingSettings.alwaysUseBitmapsForShadedViews, drawingSettings.applySpecularEffect, drawingSettings.bitmapResolution, drawingSettings.crossHatchClipping, drawingSettings.customPropertySourceFile, drawingSettings.deferUpdates, drawingSettings.dimensionTextAlignment, drawingSettings.highlightInvalidAnnotations, drawingSettings.invalidFeatureBasedAnnotationsColor, drawingSettings.preserveOrphanedAnnotations, drawingSettings.reflectionEnvironmentFilePath, drawingSettings.reflectionEnvironmentUseApplicationOptions
• Sheet Settings (drawing): drawingSettings.sheetSettings.sheetLabel, drawingSettings.sheetSettings.sheetColor, drawingSettings.sheetSettings.sheetOutlineColor, drawingSettings.sheetSettings.sheetEntityHighlightColor, drawingSettings.sheetSettings.sheetEntitySelectionColor

DIMENSION TEXT ALIGNMENT VALUES (drawingSettings.dimensionTextAlignment):
• kMaintainAllTextAlignment: 'Percentage of dimension line'
• kMaintainViewPositionAlignment: 'View Position'
• kMaintainCenteredTextAlignment: 'View Position and Maintain Centered'

USAGE
• get_document_settings() — Inspect the active document
• get_document_settings(filePath: ""C:\Parts\Box.ipt"") — Inspect a specific file
• get_document_settings(filePath: ""C:\Parts\Box.ipt"", modelStateName: ""Simplified"") — Inspect a specific model state")]
    public static Result<DocumentSettings?> GetDocumentSettings(
        [Description("Full path to the Inventor document. If empty, uses the active document.")] string filePath = "",
        [Description("Optional Model State name. If empty, uses the currently active Model State.")] string modelStateName = "")
    {
        return InventorContext.Invoke(InvApp =>
        {
            try
            {
                // Filled only after a document is found; on failure the caller gets null Data
                // instead.
                DocumentSettings settings = new();

                // Get document
                Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                // A document that cannot be resolved is logged as an error and returned as a
                // failure, whether or not a path was given.
                if (doc == null)
                {
                    string message = $"No document found for path: {filePath}";
                    LoggerService.Get("DocumentTools").LogError(message);
                    return new Result<DocumentSettings?>
                    {
                        Success = false,
                        Message = message,
                        Data = null
                    };
                }

                // The document type is returned as the enum's name in text form.
                settings.DocumentPath = doc.FullFileName;
                settings.DocumentType = doc.DocumentType.ToString();

                // Gathering the settings is done entirely in DocumentSettingsUtil, which receives
                // only the document.
                settings.GeneralSettings = DocumentSettingsUtil.GetGeneralSettings(doc);

                return new Result<DocumentSettings?>
                {
                    Success = true,
                    Message = "Success",
                    Data = settings
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while getting document settings: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                return new Result<DocumentSettings?>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// The object returned by get_document_settings; the JsonPropertyName attributes fix the
    /// camelCase names in the output regardless of serializer defaults.
    /// </summary>
    public class DocumentSettings
    {
        [JsonPropertyName("documentPath")]
        public string? DocumentPath { get; set; }

        [JsonPropertyName("documentType")]
        public string? DocumentType { get; set; }

        /// <summary>
        /// Holds the same DocumentSettingsInfo type that edit_document_settings accepts, so a
        /// returned block can serve as a template for an edit.
        /// </summary>
        [JsonPropertyName("generalSettings")]
        public DocumentSettingsInfo? GeneralSettings { get; set; }
    }

    /// <summary>
    /// Applies a partial settings payload to a document inside a named transaction and reports
    /// which settings changed and which produced warnings. The payload is checked before any
    /// transaction starts.
    /// </summary>
    [McpServerTool(Name = "edit_document_settings")]
    [Description(@"Edits document settings. Only provided fields are modified; others remain unchanged.

SUPPORTED SETTINGS
• Units (all docs): lengthUnits, angleUnits, massUnits, timeUnits (e.g., ""centimeter"", ""degree"", ""kilogram"", ""second"")
• Styles (part/assembly): activeLightingStyle, activeMaterial (part only), activeAppearance (part only), activeStandardStyle
• BOM Settings (part/assembly): bomSettings.bomStructure (Normal, Phantom, Reference, Inseparable, Purchased), bomSettings.bomQuantityType (kEachBOMQuantity, kParameterBOMQuantity), bomSettings.bomBaseQuantity (parameter name when type is kParameterBOMQuantity), bomSettings.bomBaseUnits (e.g., ""cm"", ""in"")
• Sketch Settings (part/assembly/drawing): sketchSettings.xSnapSpacing, sketchSettings.ySnapSpacing, sketchSettings.minorLinesPerMajorGridLine, sketchSettings.snapsPerMinorGrid, sketchSettings.displayLineWeights, sketchSettings.lineWeightType
• Display Settings (part/assembly/presentation): displaySettings.displayMode, displaySettings.projectionType, displaySettings.rayTracingEnabled, displaySettings.rayTracingQuality, displaySettings.depthDimmingEnabled, displaySettings.showAmbientShadows, displaySettings.showGroundPlane, displaySettings.showGroundReflections, displaySettings.showGroundShadows, displaySettings.showObjectShadows, displaySettings.texturesEnabled, displaySettings.displaySilhouettes, displaySettings.edgeColor, displaySettings.hiddenLineDimmingPercent
• Parameter Settings (part/assembly/drawing): parameterSettings.angularDimensionPrecision (0-8), parameterSettings.linearDimensionPrecision (0-8), parameterSettings.dimensionDisplayType, parameterSettings.displayParameterAsExpression
• Drawing Settings (drawing): drawingSettings.alwaysUseBitmapsForShadedViews, drawingSettings.applySpecularEffect, drawingSettings.bitmapResolution, drawingSettings.crossHatchClipping, drawingSettings.deferUpdates, drawingSettings.dimensionTextAlignment, drawingSettings.highlightInvalidAnnotations, drawingSettings.preserveOrphanedAnnotations
• Sheet Settings (drawing): drawingSettings.sheetSettings.sheetLabel, drawingSettings.sheetSettings.sheetColor, drawingSettings.sheetSettings.sheetOutlineColor, drawingSettings.sheetSettings.sheetEntityHighlightColor, drawingSettings.sheetSettings.sheetEntitySelectionColor

DIMENSION TEXT ALIGNMENT VALUES (drawingSettings.dimensionTextAlignment):
• kMaintainAllTextAlignment: 'Percentage of dimension line'
• kMaintainViewPositionAlignment: 'View Position'
• kMaintainCenteredTextAlignment: 'View Position and Maintain Centered'

USAGE
• edit_document_settings(generalSettings: { ""lengthUnits"": ""centimeter"" }) — Change length units on active document
• edit_document_settings(generalSettings: { ""activeMaterial"": ""Steel"" }, filePath: ""C:\Parts\Box.ipt"") — Set material on a specific part
• edit_document_settings(generalSettings: { ""activeAppearance"": ""Brushed Steel"" }, filePath: ""C:\Parts\Box.ipt"") — Set appearance on a specific part
• edit_document_settings(generalSettings: { ""displaySettings"": { ""showGroundPlane"": true, ""showGroundShadows"": true } }) — Enable ground plane and shadows
• edit_document_settings(generalSettings: { ""parameterSettings"": { ""linearDimensionPrecision"": 4, ""displayParameterAsExpression"": true } }) — Set parameter display settings
• edit_document_settings(generalSettings: { ""drawingSettings"": { ""sheetSettings"": { ""sheetColor"": ""RGB(255,255,255)"" } } }, filePath: ""C:\Drawings\Layout.idw"") — Set sheet color to white")]
    public static Result<UpdateDocumentSettings?> EditDocumentSettings(
        [Description("Settings payload to apply. Only provided fields are modified; others remain unchanged.")]
        DocumentSettingsInfo generalSettings,
        [Description("Full path to the Inventor document. If empty, uses the active document.")] string filePath = "",
        [Description("Optional Model State name. If empty, uses the currently active Model State.")] string modelStateName = "")
    {
        // A null payload is rejected before InvokeTransaction, so no transaction is opened for it.
        if (generalSettings == null)
        {
            return new Result<UpdateDocumentSettings?>
            {
                Success = false,
                Message = "generalSettings payload is required.",
                Data = null
            };
        }

        return InventorContext.InvokeTransaction(invApp =>
        {
            try
            {
                // This lookup passes no openVisible argument, unlike the export tools.
                Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                if (doc == null)
                {
                    // A missing document rolls the transaction back, since nothing was changed.
                    return (ETxnStatus.Rollback, new Result<UpdateDocumentSettings?>
                    {
                        Success = false,
                        Message = $"No document found for path: {filePath}",
                        Data = null
                    });
                }

                // The result is created before the updates so the helper can fill its
                // UpdatedSettings and Warnings as it applies each field.
                UpdateDocumentSettings result = new()
                {
                    DocumentPath = doc.FullFileName,
                    DocumentType = doc.DocumentType.ToString()
                };

                DocumentSettingsUtil.ApplyGeneralSettingsUpdates(
                    invApp,
                    doc,
                    generalSettings,
                    result);

                string summaryMessage;
                bool success;
                // Any applied setting makes the call a success even if others warned. For example,
                // 2 updates with 1 warning gives Success true and "Updated 2 setting(s).".
                if (result.UpdatedSettings.Count > 0)
                {
                    success = true;
                    summaryMessage = $"Updated {result.UpdatedSettings.Count} setting(s).";
                }
                else
                {
                    // With nothing applied, warnings mean failure, and no warnings means the
                    // payload asked for nothing, which counts as success.
                    success = result.Warnings.Count == 0;
                    summaryMessage = result.Warnings.Count > 0
                        ? "No settings were modified due to warnings."
                        : "No changes were requested.";
                }

                // The two logs are exclusive: when some settings were applied, warnings from the
                // same call are not logged here, although they are still returned in Data.
                if (success && result.UpdatedSettings.Count > 0)
                {
                    LoggerService.Get("DocumentTools").LogInformation(
                        "Updated document settings for {DocumentPath}: {Settings}",
                        result.DocumentPath,
                        string.Join(", ", result.UpdatedSettings.Keys));
                }
                else if (result.Warnings.Count > 0)
                {
                    // The path falls back to the requested filePath or "<unknown>" for the log
                    // when the result carries no document path.
                    LoggerService.Get("DocumentTools").LogWarning(
                        "Document settings update produced warnings for {DocumentPath}: {Warnings}",
                        result.DocumentPath ?? filePath ?? "<unknown>",
                        string.Join("; ", result.Warnings));
                }

                // The transaction is committed even when success is false because of warnings, so
                // any changes the helper made are kept.
                return (ETxnStatus.Success, new Result<UpdateDocumentSettings?>
                {
                    Success = success,
                    Message = summaryMessage,
                    Data = result
                });
            }
            catch (Exception ex)
            {
                string message = $"Exception while updating document settings: {ex.Message}";
                LoggerService.Get("DocumentTools").LogError(ex, "{Message}", message);
                // An exception aborts the transaction, so partial setting changes made before the
                // throw are not kept.
                return (ETxnStatus.Abort, new Result<UpdateDocumentSettings?>
                {
                    Success = false,
                    Message = message,
                    Data = null
                });
            }
        }, InvMcpToolsUtil.GetToolTxnName(MethodBase.GetCurrentMethod()));
    }
    #endregion

}
