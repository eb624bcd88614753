/*
 * Pairs pagination metadata with component state data, serialized as the JSON properties
 * "pagination" and "data".
 */
using System.Text.Json.Serialization;
using JalbeMex.Mcp.Utilities;

namespace JalbeMex.Mcp.Tools
{
    public class ComponentState
    {
        [JsonPropertyName("pagination")]
        public PaginationMetadata? Pagination { get; set; }

        [JsonPropertyName("data")]
        public ComponentStateData? Data { get; set; }
    }
}
