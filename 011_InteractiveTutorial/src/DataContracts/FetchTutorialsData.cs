/*
 * Request filters sent when fetching tutorials: page size and number, sort key, location, skill
 * levels, languages and keywords. Each member has the same key for the data-contract serializer
 * and for System.Text.Json, and Order fixes the member order for the data-contract serializer.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class FetchTutorialsData
    {
        [DataMember(Name = "paginationSize", Order = 1)]
        [JsonPropertyName("paginationSize")]
        public int PaginationSize { get; set; }

        [DataMember(Name = "pageNumber", Order = 2)]
        [JsonPropertyName("pageNumber")]
        public int PageNumber { get; set; }

        [DataMember(Name = "sortBy", Order = 3)]
        [JsonPropertyName("sortBy")]
        public string SortBy { get; set; }

        /// <summary>
        /// OnFetchTutorialsChangePayload uses this to choose the source. Installed lists only local
        /// tutorials, and MyTutorials merges the backend list with the user's own local ones.
        /// </summary>
        [DataMember(Name = "location", Order = 4)]
        [JsonPropertyName("location")]
        public TutorialType Location { get; set; }

        [DataMember(Name = "skillLevel", Order = 5)]
        [JsonPropertyName("skillLevel")]
        public SkillLevel[] SkillLevel { get; set; }

        [DataMember(Name = "languages", Order = 6)]
        [JsonPropertyName("languages")]
        public string[] Langauges { get; set; }

        [DataMember(Name = "keywords", Order = 7)]
        [JsonPropertyName("keywords")]
        public string Keywords { get; set; }
    }

    /// <summary>
    /// Has no DataContract attribute, so its one property is serialized under its own name,
    /// localeCode. OnLocaleChangePayload sends it.
    /// </summary>
    public class Locale
    {
        public string localeCode { get; set; }
    }
}
