/*
 * Defines the data shapes used by the property tools: descriptions of property sets and single
 * properties, a request that targets custom, instance or standard properties of a document, and
 * per-file and aggregate results for queries over several documents. JsonPropertyName attributes
 * fix the wire keys of most members. The Description texts tell MCP clients which fields each
 * request type needs. A PropertyRequest locates its document through FilePath and ModelStateName,
 * plus an OccurrencePath for instance properties.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;

using Microsoft.Extensions.Logging;

using Inventor;

using JalbeMex.McpFramework;
using JalbeMex.McpFramework.Utilities;

using JalbeMex.Mcp.Utilities;

using ModelContextProtocol.Server;
using ModelContextProtocol;

using PropertySet = Inventor.PropertySet;
using Property = Inventor.Property;
using PropertyExtension = JalbeMex.McpFramework.Utilities.PropertyExtension;

namespace JalbeMex.Mcp.Tools;

#region Internal Classes
/// <summary>
/// Has no JsonPropertyName attributes, so its keys follow the serializer's naming policy; all three
/// names are nullable and start as null.
/// </summary>
public class PropertySetItem
{
    public string? Name { get; set; }

    public string? InternalName { get; set; }

    public string? DisplayName { get; set; }
}

/// <summary>
/// Used both inside a PropertyRequest and inside a DocumentPropertyResult, so every member is
/// nullable and a request fills only what its PropertyType needs, for example just DisplayName and
/// Value for a custom property.
/// </summary>
public class PropertyItem
{
    /// <summary>
    /// Nullable so a standard-property request can identify a property by DisplayName alone; a null
    /// ID stays distinct from an ID of 0.
    /// </summary>
    [JsonPropertyName("property_id")]
    public int? ID { get; set; }

    [JsonPropertyName("property_name")]
    public string? Name { get; set; }

    /// <summary>
    /// For custom and instance properties this is the key used to match an existing property or to
    /// name a new one.
    /// </summary>
    [JsonPropertyName("display_name")]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Property value. This is the actual value of the property.
    /// </summary>
    [JsonPropertyName("property_value")]
    public string? Value { get; set; }

    /// <summary>
    /// Expression. This is the expression that is used to calculate the property value.
    /// Can be Empty in case of simple values, but have a non-empty value.
    /// </summary>
    [JsonPropertyName("Expression")]
    public string? Expression { get; set; }

    /// <summary>
    /// Property set internal name. This is the internal name of the property set that contains the property.
    /// </summary>
    [JsonPropertyName("property_set_internal_name")]
    public string? SetInternalName { get; set; }

    /// <summary>
    /// Property set display name. This is the display name of the property set that contains the property.
    /// </summary>
    [JsonPropertyName("property_set_display_name")]
    public string? SetDisplayName { get; set; }
}

/// <summary>
/// Which of OccurrencePath, FilePath and ModelStateName matter depends on PropertyType. The three
/// strings default to empty rather than null, and empty stands for the active document or active
/// Model State.
/// </summary>
public class PropertyRequest
{
    /// <summary>
    /// StandardDocumentProperty is described as update-only, so a delete request of this type falls
    /// outside the documented contract.
    /// </summary>
    [Description("The type of property to operate on. CustomDocumentProperty: Custom properties stored in the document itself. These properties apply to the document as a whole and are the same for all instances of that document. InstanceProperty: Instance properties stored on a specific component occurrence within an assembly. These are distinct from Custom Properties. These properties are instance-specific and can have different values for each occurrence of the same component in an assembly, which are different from Custom Properties stored with the document. StandardDocumentProperty: Standard document properties (e.g., author, title, material, mass) from any property set. These properties are identified by their property set internal name and property ID, not by DisplayName. This type is only supported for update operations, not delete operations.")]
    public PropertyRequestType PropertyType { get; set; }
    
    /// <summary>
    /// Nullable, so a request may arrive with no list at all; code reading it has to handle null as
    /// well as an empty list.
    /// </summary>
    [Description("List of PropertyItem objects. For CustomDocumentProperty and InstanceProperty: DisplayName is required. For update operations, Value is optional. Properties are identified by DisplayName and will be updated if they exist, or created if they don't exist (for update operations). For StandardDocumentProperty: SetInternalName is required to identify which property set to use. Properties are identified by ID or DisplayName (at least one must be provided). Value is optional. This type is only supported for update operations, not delete operations.")]
    public List<PropertyItem>? Properties { get; set; }
    
    /// <summary>
    /// This works together with FilePath on the assembly side. For Part1.ipt placed in
    /// MainAssembly.iam, FilePath names MainAssembly.iam and this field holds Part1's occurrence
    /// path within it.
    /// </summary>
    [Description("Required when PropertyType = InstanceProperty: The path of the component occurrence to operate on. This identifies which specific occurrence in the assembly to work with, since instance properties are occurrence-specific. This should come from OccurrencePath, as defined in OccurrenceInfo. Ignored when PropertyType = CustomDocumentProperty or StandardDocumentProperty (these are not occurrence-specific).")]
    public string OccurrencePath { get; set; } = "";

    [Description("The full path to the Inventor document containing the properties. For custom document properties (PropertyType = CustomDocumentProperty): This is the path to the document file (.ipt, .iam, etc.) containing the properties. Example: 'C:\\Projects\\Part1.ipt'. For instance properties (PropertyType = InstanceProperty): This MUST be the path to the TOP-LEVEL ASSEMBLY document (.iam file) where the component occurrence is located, NOT the component's own document file. Example: If updating instance properties for 'Part1.ipt' used in 'MainAssembly.iam', use FilePath='C:\\Projects\\MainAssembly.iam' (NOT 'C:\\Projects\\Part1.ipt'). For standard document properties (PropertyType = StandardDocumentProperty): This is the path to the document file (.ipt, .iam, etc.) containing the properties. Example: 'C:\\Projects\\Part1.ipt'. If empty, uses the active document.")]
    public string FilePath { get; set; } = "";

    [Description("Optional Model State name to operate on. For instance properties (PropertyType = InstanceProperty): This MUST be the Model State of the TOP-LEVEL ASSEMBLY document where the component is found, NOT the Model State of the component's own document. Example: If 'MainAssembly.iam' has Model State 'Configuration1' and contains 'Part1.ipt', use ModelStateName='Configuration1' (from the assembly, not from the part). For custom document properties (PropertyType = CustomDocumentProperty): This is the Model State of the document containing the properties. Example: If updating properties in 'Part1.ipt' with Model State 'Default', use ModelStateName='Default'. For standard document properties (PropertyType = StandardDocumentProperty): This is the Model State of the document containing the properties. Example: If updating properties in 'Part1.ipt' with Model State 'Default', use ModelStateName='Default'. If provided, operates on properties for the specified Model State. If empty or not provided, uses the currently active Model State. Model States allow different property values in the same document.")]
    public string ModelStateName { get; set; } = "";
    }

/// <summary>
/// Represents a request to query document properties from one or more Inventor files.
/// </summary>
public class DocumentPropertyQueryRequest
{
    /// <summary>
    /// These keys are camelCase, unlike the snake_case keys of PropertyItem, so clients must use
    /// each class's own spelling.
    /// </summary>
    [Description("The full path to the Inventor document to query properties from.")]
    [JsonPropertyName("filePath")]
    public string FilePath { get; set; } = "";
    
    /// <summary>
    /// Empty selects the document's currently active Model State, the same convention
    /// PropertyRequest uses.
    /// </summary>
    [Description("Optional Model State name. If empty, uses the currently active Model State.")]
    [JsonPropertyName("modelStateName")]
    public string ModelStateName { get; set; } = "";
}

/// <summary>
/// Represents the result of querying document properties for a single file.
/// </summary>
public class DocumentPropertyResult
{
    /// <summary>
    /// Nullable and unset by default; matching a result back to its input file relies on this being
    /// filled.
    /// </summary>
    [Description("The full path to the document that was queried.")]
    [JsonPropertyName("filePath")]
    public string? FilePath { get; set; }
    
    /// <summary>
    /// Success and Error go together: a failed entry carries its reason in Error, and a successful
    /// one leaves Error empty.
    /// </summary>
    [Description("Whether the query was successful for this document.")]
    [JsonPropertyName("success")]
    public bool Success { get; set; }
    
    [Description("Error message if the query failed, otherwise empty.")]
    [JsonPropertyName("error")]
    public string? Error { get; set; }
    
    /// <summary>
    /// Starts as an empty list, so a failed document serializes as [] rather than null and callers
    /// can iterate without a null check.
    /// </summary>
    [Description("List of properties retrieved from the document.")]
    [JsonPropertyName("properties")]
    public List<PropertyItem> Properties { get; set; } = [];
}

/// <summary>
/// Represents the aggregated result of batch property queries.
/// </summary>
public class BatchPropertyQueryResult
{
    /// <summary>
    /// The three counts are plain settable fields, not computed from Results, so whoever builds
    /// this must keep them in agreement. For example, three files with one failure give
    /// TotalDocuments 3, SuccessCount 2, FailureCount 1 and three entries in Results.
    /// </summary>
    [Description("Total number of documents queried.")]
    [JsonPropertyName("totalDocuments")]
    public int TotalDocuments { get; set; }
    
    [Description("Number of documents successfully queried.")]
    [JsonPropertyName("successCount")]
    public int SuccessCount { get; set; }
    
    [Description("Number of documents that failed to query.")]
    [JsonPropertyName("failureCount")]
    public int FailureCount { get; set; }
    
    /// <summary>
    /// Initialized empty, so an aggregate covering no documents still serializes a results array.
    /// </summary>
    [Description("Results for each document queried.")]
    [JsonPropertyName("results")]
    public List<DocumentPropertyResult> Results { get; set; } = [];
}

    #endregion
