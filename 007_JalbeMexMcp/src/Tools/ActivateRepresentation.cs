using System.Text.Json.Serialization;

namespace JalbeMex.Mcp.Tools
{
    /// <summary>
    /// One representation that was activated or deactivated during component state setting.
    /// </summary>
    public class ActivateRepresentation
    {
        /// <summary>
        /// Complete sentence describing what was done to this representation.
        /// Example: "Activated 'Construction' representation." or "Deactivated 'Simplified' representation."
        /// </summary>
        [JsonPropertyName("summary")]
        public string Summary { get; set; }

        /// <summary>
        /// Type of representation: "Level of Detail" or "Positional" or "DesignView".
        /// </summary>
        [JsonPropertyName("representationType")]
        public string RepresentationType { get; set; }

        /// <summary>
        /// Name of the representation that was activated.
        /// </summary>
        [JsonPropertyName("activatedName")]
        public string? ActivatedName { get; set; }

        /// <summary>
        /// Name of the representation that was deactivated.
        /// </summary>
        [JsonPropertyName("previousName")]
        public string? PreviousName { get; set; }

        // ========================================================================
        // INTERNAL FIELDS - NOT SERIALIZED (used by code only, never sent to LLM)
        // ========================================================================

        /// <summary>
        /// Human-readable message describing what happened.
        /// NOT serialized to LLM.
        /// </summary>
        [JsonIgnore]
        public string? Message { get; set; }
    }
}
