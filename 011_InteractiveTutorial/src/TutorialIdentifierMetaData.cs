/*
 * Carries six string fields that identify a tutorial. The DataContract and System.Text.Json
 * attributes give each field the same wire name, so both serializers produce one JSON shape. Order
 * sets the member order only for the DataContract serializer. Properties that are never set stay
 * null.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial
{
    [DataContract]
    public class TutorialIdentifierMetaData
    {
        [DataMember(Name = "Upi_line", Order = 1)]
        [JsonPropertyName("Upi_line")]
        public string Upi_line { get; set; }

        [DataMember(Name = "Upi_release", Order = 2)]
        [JsonPropertyName("Upi_release")]
        public string Upi_release { get; set; }

        [DataMember(Name = "Language", Order = 3)]
        [JsonPropertyName("Language")]
        public string Language { get; set; }

        [DataMember(Name = "Id", Order = 4)]
        [JsonPropertyName("Id")]
        public string Id { get; set; }

        [DataMember(Name = "ClientId", Order = 5)]
        [JsonPropertyName("ClientId")]
        public string ClientId { get; set; }

        [DataMember(Name = "Type", Order = 6)]
        [JsonPropertyName("Type")]
        public string Type { get; set; }
    }
}
