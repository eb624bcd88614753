/*
 * Carries a tutorial's metadata with a language code and a name suffix. The DataContract and
 * System.Text.Json attributes give each property the same wire name, so both serializers read and
 * write one JSON shape.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial
{
    [DataContract]
    public class DuplicateTutorialMetaData
    {
        [DataMember(Name = "tutorialMetaData", Order = 1)]
        [JsonPropertyName("tutorialMetaData")]
        public TutorialMetadata TutorialMetadata { get; set; }

        [DataMember(Name = "dupLangCode", Order = 2)]
        [JsonPropertyName("dupLangCode")]
        public string DupLangCode { get; set; }

        [DataMember(Name = "nameSuffix", Order = 3)]
        [JsonPropertyName("nameSuffix")]
        public string NameSuffix { get; set; }
    }
}
