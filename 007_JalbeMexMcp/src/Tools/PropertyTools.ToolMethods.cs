/*
 * Exposes reading, editing and deleting of Inventor iProperties as MCP server tools. Each tool
 * runs its body through InventorContext: the read tools use Invoke, and the edit and delete tools
 * use InvokeTransaction, which also receives a transaction status. DocumentUtil.FileName2Doc turns
 * a path and an optional model state into a Document, and PropertyUtil.CreatePropertyItem turns
 * each readable property into a PropertyItem. When a single property fails to read, the read tools
 * log it and continue. Edit and delete stop at the first failed request and return a failure
 * status for the whole call.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;
using JalbeMex.Mcp.Utilities;
using Inventor;
using Microsoft.Extensions.Logging;
using ModelContextProtocol.Server;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// The McpServerToolType attribute marks this static container so the MCP server can find the
/// McpServerTool methods below. The Description texts are the tool and parameter documentation that
/// clients see, so editing them changes the contract advertised to callers.
/// </summary>
[McpServerToolType]
internal class PropertyTools
{
    /// <summary>
    /// Builds a BatchPropertyQueryResult with one DocumentPropertyResult per request, in request
    /// order. The filters are prepared once. For each document the property sets are walked, a set
    /// is skipped when a set filter exists and does not name it, and a property is kept only when
    /// some pattern matches its DisplayName or Name. Overall Success only needs one document to
    /// succeed, so callers must check the per-document entries to see partial failures.
    /// </summary>
    [McpServerTool(Name = "get_document_properties")]
    [Description(@"Retrieves properties from one or more Inventor documents.

DOCUMENT SELECTION:
• Use documents to query one or more documents in a single call
• Omit documents (or pass empty) to query the active document

DOCUMENT REQUESTS:
• Each document request supports filePath and optional modelStateName
• If filePath is empty, the active document is used

BATCH SIZE GUIDANCE:
• You can query 50-100 documents in a single call for efficiency
• For assemblies with many components, prefer larger batches to minimize round-trips
• Using propertyNames or propertySetNames filter is strongly recommended when querying multiple documents
• Without filters, each document returns 50+ properties which can result in very large responses

FILTERING (applies to all documents):
• Use propertyNames to filter by property name patterns (regex supported)
• Use propertySetNames to filter by property set names

COMMON PROPERTY SETS:
• 'Design Tracking Properties' - Material, Mass, Part Number, Description, Density, etc.
• 'Summary Information' - Title, Author, Keywords, Comments
• 'User Defined Properties' - Custom properties

EXAMPLES:
• Active: get_document_properties(propertyNames: ['Material'])
• Single: get_document_properties(documents: [{ filePath: 'Part.ipt' }], propertyNames: ['Material'])
• Batch: get_document_properties(documents: [{ filePath: 'Part1.ipt' }, { filePath: 'Part2.ipt', modelStateName: 'Compact' }], propertyNames: ['Material'])")]
    public static Result<BatchPropertyQueryResult> GetDocumentProperties(
        [Description(@"Optional list of document requests. Each request specifies a filePath and optional modelStateName.
If omitted or empty, queries the active document.
Example (single): [{ 'filePath': 'C:\\Parts\\Part1.ipt' }]
Example (batch): [{ 'filePath': 'C:\\Parts\\Part1.ipt' }, { 'filePath': 'C:\\Parts\\Part2.ipt', 'modelStateName': 'Compact' }]")]
        List<DocumentPropertyQueryRequest>? documents = null,
        [Description(@"Optional list of property name patterns to filter. Patterns are matched case-insensitively against property DisplayName. Supports regex patterns.
Examples:
- ['Material', 'Mass'] - exact matches for Material and Mass
- ['^Material.*'] - regex pattern for names starting with 'Material'
- ['.*Cost.*'] - regex pattern for names containing 'Cost'
If empty or not provided, returns all properties.")]
        List<string>? propertyNames = null,
        [Description(@"Optional list of property set names to filter. Matched case-insensitively.
Common property sets:
- 'Design Tracking Properties' - Material, Mass, Part Number, Description, Density, etc.
- 'Summary Information' - Title, Author, Keywords, Comments
- 'Document Summary Information' - Category, Manager, Company
- 'User Defined Properties' - Custom properties
If empty or not provided, returns properties from all sets.")]
        List<string>? propertySetNames = null)
    {
        // All Inventor access happens inside the delegate passed to InventorContext.Invoke, which
        // supplies the Application as invApp. The Result built here is what the tool returns to
        // the caller.
        return InventorContext.Invoke(invApp =>
        {
            // This outer catch handles failures outside the per-document loop, such as an
            // exception while compiling the name patterns. It replaces the whole batch with a
            // failed Result whose Data is null.
            try
            {
                // The tool accepts either multiple documents or a single empty request (active doc).
                List<DocumentPropertyQueryRequest> queryRequests = documents?.Count > 0
                    ? documents
                    : new List<DocumentPropertyQueryRequest> { new() };

                // Compile optional name patterns once for all documents.
                // No patterns means "return every property".
                var namePatterns = propertyNames == null
                    ? null
                    : ObjectFinderUtil.CompileNamePatterns(propertyNames);

                // Property sets are matched case-insensitively and consumers can use either
                // the display name shown in Inventor UI or the set's name.
                HashSet<string>? propertySetNameSet = null;
                // Blank and whitespace-only set names are dropped and the rest are trimmed, so '
                // Summary Information ' matches 'Summary Information'. If every supplied name is
                // blank, the set is non-null but empty. Every property set is then skipped, and
                // each document reports success with zero properties.
                if (propertySetNames?.Count > 0)
                {
                    propertySetNameSet = new HashSet<string>(
                        propertySetNames
                            .Where(s => !string.IsNullOrWhiteSpace(s))
                            .Select(s => s.Trim()),
                        StringComparer.OrdinalIgnoreCase
                    );
                }

                // Preserve per-document results so callers can inspect partial failures in batches.
                var result = new BatchPropertyQueryResult
                {
                    TotalDocuments = queryRequests.Count,
                    Results = []
                };

                // Requests are handled independently. Each result is appended exactly once: either
                // in the not-found branch before continue, or after the try/catch below.
                foreach (var request in queryRequests)
                {
                    // FilePath starts as the requested path, which may be empty. It is replaced by
                    // the resolved full file name once the document opens, so failed entries echo
                    // what the caller sent.
                    var documentResult = new DocumentPropertyResult
                    {
                        FilePath = request.FilePath,
                        Properties = []
                    };

                    // An exception while resolving or walking this document, other than one from a
                    // single property read, lands in the catch below. It marks only this document
                    // as failed.
                    try
                    {
                        // Report the opened document path when Inventor resolves a relative/defaulted path.
                        var doc = DocumentUtil.FileName2Doc(request.FilePath, request.ModelStateName);
                        // A null document is an expected outcome, not an exception. The error text
                        // tells an empty path, meaning there was no active document, apart from a
                        // named path that could not be found.
                        if (doc == null)
                        {
                            documentResult.Success = false;
                            documentResult.Error = string.IsNullOrWhiteSpace(request.FilePath)
                                ? "No active document"
                                : $"Document not found: {request.FilePath}";
                            // The failure is counted and the result added here because continue
                            // skips the shared Add at the end of the loop body.
                            result.FailureCount++;
                            result.Results.Add(documentResult);
                            continue;
                        }

                        documentResult.FilePath = doc.FullFileName;
                        // PropertySets is a COM collection enumerated without a generic type, so
                        // foreach casts each element to PropertySet. Sets are read in the order
                        // the collection yields them.
                        foreach (PropertySet propSet in doc.PropertySets)
                        {
                            // Apply the optional property-set filter before reading individual property values.
                            if (propertySetNameSet != null &&
                                !propertySetNameSet.Contains(propSet.DisplayName) &&
                                !propertySetNameSet.Contains(propSet.Name))
                            {
                                continue;
                            }

                            // Each property is checked against the name filter first. Properties
                            // that are filtered out never reach CreatePropertyItem, so they cannot
                            // cause a read failure.
                            foreach (Property prop in propSet)
                            {
                                // With no compiled patterns, or an empty list, every property
                                // passes. Otherwise a property is kept when any pattern matches
                                // its DisplayName or its Name. For example, ['^Material.*'] keeps
                                // a property displayed as 'Material' but drops 'Mass'.
                                try
                                {
                                    // Match either the UI display name or internal property name.
                                    if (namePatterns != null && namePatterns.Count > 0 &&
                                        !namePatterns.Any(pattern =>
                                            pattern.IsMatch(prop.DisplayName) ||
                                            pattern.IsMatch(prop.Name)))
                                    {
                                        continue;
                                    }

                                    // CreatePropertyItem is given the application, the document
                                    // and the owning set along with the property. Items are
                                    // appended in set order, then property order.
                                    documentResult.Properties.Add(
                                        PropertyUtil.CreatePropertyItem(invApp, doc, propSet, prop)
                                    );
                                }
                                catch (Exception ex)
                                {
                                    // Keep returning other readable properties when one property is unsupported
                                    // or temporarily inaccessible through the Inventor COM interop.
                                    LoggerService.Get(nameof(PropertyTools))
                                        .LogWarning(ex, $"Error accessing property {prop.Name} in {request.FilePath}");
                                }
                            }
                        }

                        // A document counts as successful once its sets have been walked, even if
                        // every property was filtered out or failed to read. Those property
                        // failures appear only in the log.
                        documentResult.Success = true;
                        result.SuccessCount++;
                    }
                    catch (Exception ex)
                    {
                        // Batch execution keeps going so one bad file does not hide useful data
                        // from valid documents in the same response.
                        documentResult.Success = false;
                        // Only the exception message goes back to the client; the full exception
                        // with its stack goes to the error log below.
                        documentResult.Error = ex.Message;
                        result.FailureCount++;
                        LoggerService.Get(nameof(PropertyTools))
                            .LogError(ex, $"Error querying properties from {request.FilePath}");
                    }

                    // Successful results and results that failed with an exception are appended
                    // here. Together with the not-found branch, this keeps Results in the same
                    // order as queryRequests.
                    result.Results.Add(documentResult);
                }

                // Include filter details in the human-readable message for quick MCP client diagnostics.
                string filterInfo = "";
                // The note counts the caller's propertyNames list as given, but counts set names
                // after blank entries were removed. For example, propertyNames ['Material','Mass']
                // with propertySetNames ['Summary Information',' '] gives ' (filtered by
                // propertyNames: 2 pattern(s), propertySetNames: 1 set(s))'.
                if (namePatterns != null || propertySetNameSet != null)
                {
                    var filters = new List<string>();
                    if (namePatterns != null)
                        filters.Add($"propertyNames: {propertyNames!.Count} pattern(s)");
                    if (propertySetNameSet != null)
                        filters.Add($"propertySetNames: {propertySetNameSet.Count} set(s)");
                    filterInfo = $" (filtered by {string.Join(", ", filters)})";
                }

                // With exactly one document, the message is either that document's property count
                // and resolved path, or its error text. Error is non-null on failure because both
                // failure branches set it. With several documents, a summary such as 'Queried 3
                // documents: 2 succeeded, 1 failed' is produced, followed by any filter note.
                var message = result.TotalDocuments == 1
                    ? (result.Results[0].Success
                        ? $"Retrieved {result.Results[0].Properties.Count} properties from {result.Results[0].FilePath}{filterInfo}"
                        : result.Results[0].Error!)
                    : $"Queried {result.TotalDocuments} documents: {result.SuccessCount} succeeded, {result.FailureCount} failed{filterInfo}";

                // Success is true when at least one document succeeded. A batch of three with one
                // success still reports true, while a single failed document reports false with
                // its error as the message.
                return new Result<BatchPropertyQueryResult>
                {
                    Success = result.SuccessCount > 0 || result.TotalDocuments == 0,
                    Message = message,
                    Data = result
                };
            }
            catch (Exception ex)
            {
                // Any per-document results gathered before the exception are discarded, because
                // Data is returned as null.
                var message = $"Exception while getting document properties: {ex.Message}";
                LoggerService.Get(nameof(PropertyTools)).LogError(ex, message);
                return new Result<BatchPropertyQueryResult>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// Lists the name, internal name and display name of each property set on the document, without
    /// reading any property values. No model state is passed to FileName2Doc, which matches the
    /// tool description that sets do not differ between model states.
    /// </summary>
    [McpServerTool(Name = "get_document_property_sets")]
    [Description("Retrieves all iProperty sets available in an Inventor document. Property sets do not differ between model states.")]
    public static Result<List<PropertySetItem>> GetDocumentPropertySets(
        [Description("The full path to the Inventor document to query. If empty, uses the active document.")]
        string filePath = "")
    {
        return InventorContext.Invoke(invApp =>
        {
            try
            {
                var outputData = new List<PropertySetItem>();

                Document? doc = DocumentUtil.FileName2Doc(filePath);
                // When FileName2Doc returns null, the loop is skipped and the call still returns
                // Success with an empty list. Only an exception produces a failed Result.
                if (doc != null)
                {
                    foreach (PropertySet propSet in doc.PropertySets)
                    {
                        outputData.Add(new PropertySetItem
                            {
                                Name = propSet.Name,
                                InternalName = propSet.InternalName,
                                DisplayName = propSet.DisplayName
                            }
                        );
                    }
                }

                return new Result<List<PropertySetItem>>
                {
                    Success = true,
                    Message = "Success",
                    Data = outputData
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while getting document property sets: {ex.Message}";
                LoggerService.Get(nameof(PropertyTools)).LogError(ex, message);
                return new Result<List<PropertySetItem>>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// Resolves the assembly document at filePath in the given model state, finds the occurrence by
    /// its path among the assembly's top-level Occurrences, and returns every property in the
    /// occurrence's own property sets. Each precondition returns a failed Result with its own
    /// message instead of throwing: document found, document is an assembly, occurrence found, and
    /// occurrence property sets enabled.
    /// </summary>
    [McpServerTool(Name = "get_occurrence_properties")]
    [Description(
        "Retrieves all instance properties for a component occurrence. Instance Properties can differ from the document properties. Property values may vary by Model State, so you can optionally query properties using a specific Model State. " +
        "IMPORTANT - FilePath: The filePath parameter must refer to the TOP-LEVEL ASSEMBLY document (.iam file) containing the occurrence, NOT the component's own document file. " +
        "Example: To get instance properties for a component 'Part1.ipt' that is used in assembly 'MainAssembly.iam', use filePath='C:\\Projects\\MainAssembly.iam' (not 'C:\\Projects\\Part1.ipt')."
    )]
    public static Result<List<PropertyItem>> GetOccurrenceProperties(
        [Description("The path of the component occurrence to query. This should come from OccurrencePath, as defined in OccurrenceInfo.")]
        string occurrencePath,
        [Description("The full path to the Inventor assembly document (.iam file) containing the occurrence. This MUST be the path to the TOP-LEVEL ASSEMBLY document where the component occurrence is located, NOT the component's own document file. " +
                     "Example: If 'Part1.ipt' is used in 'MainAssembly.iam', use filePath='C:\\Projects\\MainAssembly.iam' (NOT 'C:\\Projects\\Part1.ipt'). " +
                     "If empty, uses the active document (must be an assembly).")]
        string filePath = "",
        [Description("Optional Model State name to query. This should be the Model State of the TOP-LEVEL ASSEMBLY document where the component is found, NOT the Model State of the component's own document. " +
                     "Example: If 'MainAssembly.iam' has Model State 'Configuration1' and contains 'Part1.ipt', use modelStateName='Configuration1' (from the assembly, not from the part). " +
                     "If provided, returns properties for the specified Model State. If empty or not provided, uses the currently active Model State. Model States allow different property values in the same assembly.")]
        string modelStateName = "")
    {
        return InventorContext.Invoke(invApp =>
        {
            try
            {
                // GetOccurrenceProperties must run against the assembly that owns the occurrence.
                Document? doc = DocumentUtil.FileName2Doc(filePath, modelStateName);
                // No separate message is used for an empty path. An unresolved active document is
                // also reported as 'Document not found: ' followed by the empty filePath.
                if (doc == null)
                {
                    return new Result<List<PropertyItem>>
                    {
                        Success = false,
                        Message = $"Document not found: {filePath}",
                        Data = null
                    };
                }

                // The cast to AssemblyDocument below relies on this check. A part or drawing
                // returns a failed Result here instead of failing the cast.
                if (doc.DocumentType != DocumentTypeEnum.kAssemblyDocumentObject)
                {
                    var notAssemblyMessage = $"Document is not an assembly: {filePath}";
                    LoggerService.Get(nameof(PropertyTools)).LogWarning(notAssemblyMessage);
                    return new Result<List<PropertyItem>>
                    {
                        Success = false,
                        Message = notAssemblyMessage,
                        Data = null
                    };
                }

                // The search starts from the top-level assembly's Occurrences collection. It uses
                // occurrencePath in the OccurrencePath format produced elsewhere, for example
                // 'SubAssembly1:1/Part1:1'.
                ComponentOccurrence? occurrence = ComponentUtil.FindOccurrenceByPath(
                    ((AssemblyDocument)doc).ComponentDefinition.Occurrences, occurrencePath);

                if (occurrence == null)
                {
                    var notFoundMessage = $"Occurrence not found: {occurrencePath} in assembly: {filePath}";
                    LoggerService.Get(nameof(PropertyTools)).LogWarning(notFoundMessage);
                    return new Result<List<PropertyItem>>
                    {
                        Success = false,
                        Message = notFoundMessage,
                        Data = null
                    };
                }

                // A ComponentOccurrenceProxy is replaced by its NativeObject. The enablement check
                // and the property sets below are read from that native occurrence.
                if (occurrence is ComponentOccurrenceProxy proxy)
                {
                    occurrence = proxy.NativeObject;
                }

                // Reading does not turn instance property sets on. An occurrence whose
                // OccurrencePropertySetsEnabled is false gives a failed Result rather than an
                // empty list.
                if (!occurrence.OccurrencePropertySetsEnabled)
                {
                    return new Result<List<PropertyItem>>
                    {
                        Success = false,
                        Message = $"Occurrence property sets are not enabled for: {occurrencePath}",
                        Data = null
                    };
                }

                var outputData = new List<PropertyItem>();

                // Every set and every property is returned with no filtering. The PropertyItems
                // are built with the assembly document doc, not the component's own document.
                foreach (PropertySet propSet in occurrence.OccurrencePropertySets)
                {
                    foreach (Property prop in propSet)
                    {
                        try
                        {
                            PropertyItem item = PropertyUtil.CreatePropertyItem(invApp, doc, propSet, prop);
                            outputData.Add(item);
                        }
                        catch (Exception ex)
                        {
                            // A property that cannot be read is logged as an error and left out,
                            // while the rest of the list is still returned with Success true.
                            LoggerService.Get(nameof(PropertyTools)).LogError(ex,
                                $"Error accessing property {prop.Name} on occurrence {occurrencePath}");
                        }
                    }
                }

                return new Result<List<PropertyItem>>
                {
                    Success = true,
                    Message = "Success",
                    Data = outputData
                };
            }
            catch (Exception ex)
            {
                var message = $"Exception while getting occurrence properties: {ex.Message}";
                LoggerService.Get(nameof(PropertyTools)).LogError(ex, message);
                return new Result<List<PropertyItem>>
                {
                    Success = false,
                    Message = message,
                    Data = null
                };
            }
        });
    }

    /// <summary>
    /// Runs all requests inside one Inventor transaction through InvokeTransaction. Each request
    /// goes to PropertyUtil.HandleUpdatePropertiesRequest, and the returned items are joined in
    /// request order. The loop stops at the first request that returns null, so later requests are
    /// not attempted. That case returns a failed Result with null Data together with
    /// kFailedToRollback.
    /// </summary>
    [McpServerTool(Name = "edit_properties")]
    [Description(
        "Edits one or more properties in Inventor documents or component occurrences.\n\n" +
        "PROPERTY TYPES:\n" +
        "• CustomDocumentProperty: Custom properties stored in the document itself. " +
        "Apply to the document as a whole and are the same for all instances.\n" +
        "• InstanceProperty: Properties stored on specific component occurrences within assemblies. " +
        "Can have different values for each occurrence of the same component.\n" +
        "• StandardDocumentProperty: Standard document properties (e.g., author, title, material, mass) from any property set. " +
        "Identified by property set internal name (SetInternalName) and property ID or DisplayName.\n\n" +
        "PHYSICAL PROPERTY OVERRIDES:\n" +
        "When editing StandardDocumentProperty types, certain physical properties can be overridden to set manual values instead of calculated values:\n" +
        "• Mass: Can be overridden by providing a value. Use PropertyType=StandardDocumentProperty with SetInternalName='Design Tracking Properties' and identify by ID (kMassDesignTrackingProperties) or DisplayName='Mass'.\n" +
        "• Volume: Can be overridden by providing a value. Use PropertyType=StandardDocumentProperty with SetInternalName='Design Tracking Properties' and identify by ID (kVolumeDesignTrackingProperties) or DisplayName='Volume'.\n" +
        "• Values are automatically parsed and converted to the document's units.\n" +
        "• Note: Surface Area is detected as a physical property but override is not currently supported.\n\n" +
        "BATCH OPERATIONS:\nThis method accepts an array of requests, allowing you to edit properties across multiple documents, occurrences, or property types in a single call. " +
        "Each request can target different documents, Model States, PropertyTypes, or occurrences.\n" +
        "Example: Edit custom properties in 'Part1.ipt', instance properties for 'Part2:1' in 'Assembly.iam', and standard properties in 'Part3.ipt' all in one call.\n\n" +
        "PROPERTY IDENTIFICATION:\n" +
        "• CustomDocumentProperty and InstanceProperty: Properties identified by DisplayName. " +
        "If the property exists, its value is changed; otherwise, a new property is added. DisplayName is required, Value is optional.\n" +
        "• StandardDocumentProperty: Properties identified by ID or DisplayName. SetInternalName is required in PropertyItem to identify which property set to use.\n\n" +
        "INSTANCE PROPERTIES - IMPORTANT:\n" +
        "When PropertyType is InstanceProperty:\n" +
        "• FilePath must refer to the TOP-LEVEL ASSEMBLY document (.iam file) where the component occurrence is located, NOT the component's own document file.\n" +
        "• ModelStateName must refer to the Model State of the TOP-LEVEL ASSEMBLY, not the component's document.\n" +
        "• OccurrencePath identifies which specific occurrence to edit (e.g., 'Part1:1' or 'SubAssembly1:1/Part1:1').\n" +
        "Example: To edit instance properties for 'Part1.ipt' used in 'MainAssembly.iam', use FilePath='C:\\Projects\\MainAssembly.iam' (NOT 'C:\\Projects\\Part1.ipt').\n\n" +
        "ERROR HANDLING:\nIf ANY request fails, the entire operation fails and returns null. All requests are processed, but if one fails, no changes are committed.\n\n" +
        "PERFORMANCE TIP:\nGroup multiple property edits that target the same document, Model State, PropertyType, and OccurrencePath (if applicable) into a single request object with multiple Properties, rather than creating separate requests for each property.\n" +
        "Example: Instead of 3 separate requests for 'Part1.ipt' custom properties, create 1 request with 3 properties in the Properties array.\n\n" +
        "RETURNS:\nA list of PropertyItem objects representing the edited or added properties from all requests."
    )]
    public static Result<List<PropertyItem>> EditProperties(
        [Description("Array of request objects, each containing all parameters for editing properties: PropertyType, Properties, OccurrencePath, FilePath, and ModelStateName. " +
                     "You can provide multiple requests to edit properties across different documents, Model States, PropertyTypes, or occurrences in a single call. " +
                     "Each request should group properties that share the same FilePath, ModelStateName, PropertyType, and OccurrencePath (if applicable). " +
                     "Example: [Request1: CustomDocumentProperty for 'Part1.ipt', Request2: InstanceProperty for 'Part2:1' in 'Assembly.iam', Request3: StandardDocumentProperty for 'Part3.ipt']. " +
                     "For optimal performance, minimize the number of requests by grouping properties that target the same document/ModelState/PropertyType/OccurrencePath into a single request with multiple Properties.")]
        List<PropertyRequest> requests)
    {
        // The delegate returns a tuple of ETxnStatus and Result. The transaction name comes from
        // GetToolTxnName applied to GetCurrentMethod. That call is evaluated as an argument inside
        // EditProperties, outside the lambda, so the name reflects this tool method.
        return InventorContext.InvokeTransaction(invApp =>
            {
                try
                {
                    // A null or empty request list returns kAborted before any document is
                    // touched. This marks a no-op differently from a failed edit.
                    if (requests == null || requests.Count == 0)
                    {
                        const string message = "No update requests provided";
                        LoggerService.Get(nameof(PropertyTools)).LogWarning(message);
                        return (ETxnStatus.kAborted,
                            new Result<List<PropertyItem>>
                            {
                                Success = false,
                                Message = message,
                                Data = null
                            });
                    }

                    // Collects PropertyItems from all successful requests. It is returned only if
                    // every request succeeds.
                    var resultList = new List<PropertyItem>();

                    foreach (var request in requests)
                    {
                        // A null return is the only failure signal checked here. A non-null list
                        // counts as success, even when it is empty.
                        List<PropertyItem>? handleResult = PropertyUtil.HandleUpdatePropertiesRequest(invApp, request);
                        if (handleResult != null)
                        {
                            resultList.AddRange(handleResult);
                        }
                        else
                        {
                            const string message = "One or more property update requests failed";
                            // The status travels back to InvokeTransaction alongside the Result.
                            // Items already gathered from earlier requests are not included in the
                            // response.
                            return (ETxnStatus.kFailedToRollback,
                                new Result<List<PropertyItem>>
                                {
                                    Success = false,
                                    Message = message,
                                    Data = null
                                });
                        }
                    }

                    // kEndedSuccessfully is reached only after every request has produced a list.
                    return (ETxnStatus.kEndedSuccessfully,
                        new Result<List<PropertyItem>>
                        {
                            Success = true,
                            Message = "Success",
                            Data = resultList
                        }
                    );
                }
                catch (Exception ex)
                {
                    var message = $"Exception while editing properties: {ex.Message}";
                    LoggerService.Get(nameof(PropertyTools)).LogError(ex, message);
                    // An exception from any request ends processing the same way as a null result,
                    // returning the same status but with the exception message in the Result.
                    return (ETxnStatus.kFailedToRollback,
                        new Result<List<PropertyItem>>
                        {
                            Success = false,
                            Message = message,
                            Data = null
                        });
                }
            }
            , InvMcpToolsUtil.GetToolTxnName(System.Reflection.MethodBase.GetCurrentMethod()!));
    }

    /// <summary>
    /// Follows the same transaction and stop-at-first-failure pattern as EditProperties.
    /// Per-request validation and deletion happen in HandleDeletePropertiesRequest, and the Result
    /// carries only a bool, which is true only together with kEndedSuccessfully.
    /// </summary>
    [McpServerTool(Name = "delete_properties")]
    [Description("Deletes one or more properties from Inventor documents or component occurrences. " +
        "Supports two types of properties: Custom document properties are stored in the document itself and apply to the document as a whole. Instance properties are stored on specific component occurrences within assemblies and are distinct from custom properties - they can have different values for each occurrence of the same component. " +
        "BATCH OPERATIONS: This method accepts an array of requests, allowing you to delete properties across multiple documents, occurrences, or property types in a single call. Each request in the array can target different documents, Model States, PropertyTypes, or occurrences. Example: You can delete custom properties from 'Part1.ipt' and instance properties from 'Part2:1' in 'Assembly.iam' all in one call by providing multiple requests. " +
        "IMPORTANT - Error Handling: If ANY request fails, the entire operation fails and returns false. All requests are processed, but if one fails, no deletions are committed. " +
        "Each property requires a DisplayName to delete. " +
        "Returns true if all requests were successfully processed and all properties were deleted. Returns false if any request fails. Supports optional Model State parameter. " +
        "IMPORTANT - Instance Properties FilePath/ModelStateName: When PropertyType is InstanceProperty, FilePath and ModelStateName must refer to the TOP-LEVEL ASSEMBLY document (.iam file) where the component occurrence is located, NOT the component's own document file. " +
        "Example: To delete instance properties for a component 'Part1.ipt' that is used in assembly 'MainAssembly.iam', use FilePath='C:\\Projects\\MainAssembly.iam' (not 'C:\\Projects\\Part1.ipt'). If the assembly has Model States, use ModelStateName from the assembly (e.g., 'Default' or 'Configuration1'), not from the part. " +
        "The OccurrencePath identifies which specific occurrence in the assembly to delete from (e.g., 'Part1:1' or 'SubAssembly1:1/Part1:1'). " +
        "PERFORMANCE TIP: Group multiple property deletions that target the same document, Model State, PropertyType, and OccurrencePath (if applicable) into a single request object with multiple Properties, rather than creating separate requests for each property. " +
        "Example: Instead of 3 separate requests for 'Part1.ipt' custom properties, create 1 request with 3 properties in the Properties array.")]
    public static Result<bool> DeleteProperties(
        [Description("Array of request objects, each containing all parameters for deleting properties: PropertyType, Properties, OccurrencePath, FilePath, and ModelStateName. " +
                     "You can provide multiple requests to delete properties across different documents, Model States, PropertyTypes, or occurrences in a single call. " +
                     "Each request should group properties that share the same FilePath, ModelStateName, PropertyType, and OccurrencePath (if applicable). " +
                     "Example: [Request1: CustomDocumentProperty for 'Part1.ipt', Request2: InstanceProperty for 'Part2:1' in 'Assembly.iam']. " +
                     "For optimal performance, minimize the number of requests by grouping properties that target the same document/ModelState/PropertyType/OccurrencePath into a single request with multiple Properties.")]
        List<PropertyRequest> requests)
    {
        return InventorContext.InvokeTransaction(invApp =>
        {
            try
            {
                if (requests == null || requests.Count == 0)
                {
                    const string message = "No delete requests provided";
                    LoggerService.Get(nameof(PropertyTools)).LogWarning(message);
                    // Empty input gives kAborted with Data false, before any document is resolved.
                    return (ETxnStatus.kAborted,
                        new Result<bool>
                        {
                            Success = false,
                            Message = message,
                            Data = false
                        });
                }

                foreach (var request in requests)
                {
                    // The first request that returns false stops the loop, so requests after it
                    // are not attempted. The specific reason is in the log written by the handler,
                    // not in this message.
                    if (!HandleDeletePropertiesRequest(request))
                    {
                        const string message = "One or more property delete requests failed";
                        return (ETxnStatus.kFailedToRollback,
                            new Result<bool>
                            {
                                Success = false,
                                Message = message,
                                Data = false
                            });
                    }
                }

                return (ETxnStatus.kEndedSuccessfully,
                    new Result<bool>
                    {
                        Success = true,
                        Message = "Success",
                        Data = true
                    }
                );
            }
            catch (Exception ex)
            {
                var message = $"Exception while deleting properties: {ex.Message}";
                LoggerService.Get(nameof(PropertyTools)).LogError(ex, message);
                return (ETxnStatus.kFailedToRollback,
                    new Result<bool>
                    {
                        Success = false,
                        Message = message,
                        Data = false
                    });
            }
        }, InvMcpToolsUtil.GetToolTxnName(System.Reflection.MethodBase.GetCurrentMethod()!));
    }

    /// <summary>
    /// Deletes the listed properties for one request and returns false when the request is invalid
    /// or any deletion fails. Checks run in this order: null request, StandardDocumentProperty
    /// type, empty Properties, unresolved document, missing property set. Only the first three and
    /// a failed deletion are logged here. Properties are then deleted one at a time by DisplayName.
    /// </summary>
    private static bool HandleDeletePropertiesRequest(PropertyRequest request)
    {
        if (request == null)
        {
            LoggerService.Get(nameof(PropertyTools)).LogError("PropertyRequest is null");
            return false;
        }

        // Standard property sets are rejected before any document is opened. Only custom document
        // properties and instance properties can be deleted.
        if (request.PropertyType == PropertyRequestType.StandardDocumentProperty)
        {
            LoggerService.Get(nameof(PropertyTools)).LogError(
                "StandardDocumentProperty type is not supported for delete operations. Use CustomDocumentProperty or InstanceProperty instead.");
            return false;
        }

        // An empty Properties list counts as a failed request, so it also fails the whole
        // delete_properties call.
        if (request.Properties == null || request.Properties.Count == 0)
        {
            LoggerService.Get(nameof(PropertyTools)).LogWarning("No properties specified in delete request");
            return false;
        }

        // For instance properties, FilePath and ModelStateName must point at the top-level
        // assembly, as the tool description requires. For custom properties they point at the
        // document itself.
        Document? doc = DocumentUtil.FileName2Doc(request.FilePath, request.ModelStateName);
        if (doc == null)
        {
            return false;
        }

        ComponentOccurrence? occurrence;
        // GetPropertySetForRequest picks the set for the request's PropertyType and returns,
        // through the out parameter, any occurrence it resolved. The null argument is passed as
        // given, and occurrence is used again after the loop.
        PropertySet? propSet = PropertyUtil.GetPropertySetForRequest(request, doc, null, out occurrence);
        if (propSet == null)
        {
            return false;
        }

        foreach (PropertyItem propItem in request.Properties)
        {
            // Entries without a DisplayName are skipped with a warning and do not fail the
            // request. A name that cannot be found, by contrast, does fail it.
            if (string.IsNullOrEmpty(propItem.DisplayName))
            {
                LoggerService.Get(nameof(PropertyTools)).LogWarning(
                    $"Skipping property with empty DisplayName in document: {request.FilePath}");
                continue;
            }

            try
            {
                // Lookup by DisplayName and Delete share one try. An exception from either step is
                // logged and fails the request.
                Property property = propSet[propItem.DisplayName!];
                property.Delete();
            }
            catch (Exception ex)
            {
                var occurrenceInfo = request.PropertyType == PropertyRequestType.InstanceProperty
                    ? $" on occurrence: {request.OccurrencePath}"
                    : "";
                LoggerService.Get(nameof(PropertyTools)).LogError(ex,
                    $"Error retrieving or deleting property: {propItem.DisplayName}{occurrenceInfo}");
                // Properties deleted earlier in this request are not restored here. The caller
                // turns this false into a failure status for the whole call.
                return false;
            }
        }

        // When an occurrence's set ends up empty, its instance property sets are switched off. For
        // example, deleting the only two instance properties of 'Part1:1' leaves Count at 0 and
        // clears OccurrencePropertySetsEnabled. get_occurrence_properties then reports them as not
        // enabled.
        if (occurrence != null && propSet.Count == 0)
        {
            occurrence.OccurrencePropertySetsEnabled = false;
        }

        return true;
    }
}
