using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{
    /// <summary>
    /// Class for Returning the status of Share Tutorial service in response to metadata data of type ShareTutorialMetaData
    /// </summary>
    [DataContract]
    public class ShareTutorialResult
    {
        [DataMember(Name = "clientId", Order = 1)]
        [JsonPropertyName("clientId")]
        public string ClientId { get; set; }

        [DataMember(Name = "isShare", Order = 2)]
        [JsonPropertyName("isShare")]
        public bool IsShare { get; set; }

        /// <summary>
        /// Has the same Order as IsShare, so the data contract serializer orders these two by name.
        /// </summary>
        [DataMember(Name = "isProcessing", Order = 2)]
        [JsonPropertyName("isProcessing")]
        public bool IsProcessing { get; set; }

        [DataMember(Name = "status", Order = 3)]
        [JsonPropertyName("status")]
        public bool Status { get; set; }
    }
}
