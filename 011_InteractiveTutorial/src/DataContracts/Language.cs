/*
 * A language choice: a code in val and a display name in text. CreateUserSettings fills it, for
 * example, with ENU and English.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class Language
    {
        [DataMember(Name = "val", Order = 1)]
        [JsonPropertyName("val")]
        public string Val { get; set; }

        [DataMember(Name = "text", Order = 2)]
        [JsonPropertyName("text")]
        public string Text { get; set; }
    }
}
