/*
 * Filter and display preferences stored inside each user's settings file. CreateUserSettings seeds
 * them with empty type and skill filters, English plus the tutorial language, sort by Title, 90
 * results per page and the block view.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class PersistedSettings //the settings used for the FetchTutorialsView and stored in persited storage
    {
        [DataMember(Name = "type", Order = 1)]
        [JsonPropertyName("type")]
        public TutorialType[] Type { get; set; }

        [DataMember(Name = "skillLevel", Order = 2)]
        [JsonPropertyName("skillLevel")]
        public SkillLevel[] SkillLevel { get; set; }

        [DataMember(Name = "language", Order = 3)]
        [JsonPropertyName("language")]
        public Language[] Language { get; set; }

        [DataMember(Name = "sortBy", Order = 4)]
        [JsonPropertyName("sortBy")]
        public string SortBy { get; set; }

        [DataMember(Name = "resultsPerPage", Order = 5)]
        [JsonPropertyName("resultsPerPage")]
        public int ResultsPerPage { get; set; }

        /// <summary>
        /// Free text; the only value set in this code is block.
        /// </summary>
        [DataMember(Name = "viewType", Order = 6)]
        [JsonPropertyName("viewType")]
        public string ViewType { get; set; }
    }
}
