using System.Text.Json.Serialization;

namespace JalbeMex.Mcp.Tools
{
    /// <summary>
    /// MCP output result for update representation operation.
    /// Contains only LLM-relevant fields for Model Context Protocol serialization.
    /// </summary>
    public class UpdateRepresentationResult
    {
        /// <summary>
        /// Complete sentence describing the result of the operation.
        /// Example: "Created 'Construction' representation for active Component" or "Deleted 'Construction' representation with related representations for active Component"
        /// </summary>
        [JsonPropertyName("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// Operation that was performed: "Created" or "Deleted"
        /// </summary>
        [JsonPropertyName("operation")]
        public string Operation { get; set; }

        /// <summary>
        /// Type of representation: "Level of Detail" or "Positional"
        /// </summary>
        [JsonPropertyName("representationType")]
        public string RepresentationType { get; set; }

        /// <summary>
        /// Name of the representation that was created or deleted
        /// </summary>
        [JsonPropertyName("representationName")]
        public string RepresentationName { get; set; }

        /// <summary>
        /// Previous name of the representation before rename (only populated when Operation is "Renamed")
        /// </summary>
        [JsonPropertyName("previousName")]
        public string PreviousName { get; set; }

        // ========================================================================
        // INTERNAL FIELDS - NOT SERIALIZED (used by code only, never sent to LLM)
        // ========================================================================

        /// <summary>
        /// Human-readable message describing what happened.
        ///  NOT serialized to LLM.
        /// </summary>
        [JsonIgnore]
        public string Message { get; set; }

        /// <summary>
        /// Indicates whether the deleted representation was the active one.
        ///  NOT serialized to LLM.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get; set; }
    }
}
