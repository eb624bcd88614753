using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using AddinNETFramework;

namespace InteractiveTutorial.DataContracts
{
    /// <summary>
    /// Sends popup message to UI to show on the indicated Markers. MarkerData is stored as an array in order, first element always belongs to 'h'
    /// </summary>
    [DataContract]
    public class MarkerData
    {
        [DataMember(Name = "title")]
        [JsonPropertyName("title")]
        public string Title { get; set;}

        [DataMember(Name = "val")]
        [JsonPropertyName("val")]
        public string Value { get; set; }
    }

    [DataContract]
    public class ShowMarkers : PacketBase
    {
        /// <summary>
        /// The list order carries meaning, so do not reorder or sort it.
        /// </summary>
        [DataMember(Name = "data")]
        [JsonPropertyName("data")]
        public List<MarkerData> Data { get; set;}
    }
}
