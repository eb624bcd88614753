/*
 * Holds the result of a sketch operation as plain properties, each mapped by a System.Text.Json
 * attribute to a fixed camelCase JSON key.
 */
using JalbeMex.Mcp;
using ModelContextProtocol;
using ModelContextProtocol.Server;
using System.Text.Json;

namespace JalbeMex.Mcp.Tools;

/// <summary>
/// Response helper for sketch feature operations
/// </summary>
public class SketchFeature
{
    /// <summary>
    /// Has no initializer, so it stays null unless assigned.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("featureType")]
    public string FeatureType { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("plane")]
    public string Plane { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("geometryCount")]
    public int GeometryCount { get; set; } = 0;

    [System.Text.Json.Serialization.JsonPropertyName("profileCount")]
    public int ProfileCount { get; set; } = 0;

    [System.Text.Json.Serialization.JsonPropertyName("dimensionsAdded")]
    public bool DimensionsAdded { get; set; } = false;

    /// <summary>
    /// Starts as an empty dictionary, so callers can add entries without creating one first.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("details")]
    public Dictionary<string, object?> Details { get; set; } = new();
}
