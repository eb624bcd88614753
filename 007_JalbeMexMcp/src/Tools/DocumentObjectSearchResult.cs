using System.Text.Json.Serialization;
using JalbeMex.Mcp.Utilities;

namespace JalbeMex.Mcp.Tools
{
    /// <summary>
    /// Top-level container for the object search results.
    /// </summary>
    public class DocumentObjectSearchResult
    {
        /// <summary>
        /// Search results are sent a page at a time, with pagination kept beside the data under
        /// fixed JSON names.
        /// </summary>
        [JsonPropertyName("pagination")]
        public PaginationMetadata? Pagination { get; set; }

        [JsonPropertyName("data")]
        public DocumentObjectSearchData? Data { get; set; }
    }
}
