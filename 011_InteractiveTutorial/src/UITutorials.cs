/*
 * Defines the JSON shapes of tutorial listings: two response wrappers, each holding a total count
 * and an array of TutorialMetadata records. Every member carries a DataMember name and a
 * JsonPropertyName with the same text, so the wire names stay identical whether the data-contract
 * serializers or System.Text.Json read or write them.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial
{
    /// <summary>
    /// Under DataContract, the data-contract serializers handle only members marked with
    /// DataMember.
    /// </summary>
    [DataContract]
    class PendingTutorialsResponse
    {
        /// <summary>
        /// TotalCount is set independently of the array, so nothing here keeps it equal to the
        /// array length.
        /// </summary>
        [DataMember(Name = "TotalCount")]
        [JsonPropertyName("TotalCount")]
        public int TotalCount { get; set; }

        [DataMember(Name = "GT_Pending")]
        [JsonPropertyName("GT_Pending")]
        public TutorialMetadata[] GT_Pending { get; set; }
    }

    [DataContract]
    class TutorialMetaDataResponse
    {
        [DataMember(Name = "TotalCount")]
        [JsonPropertyName("TotalCount")]
        public int TotalCount { get; set; }

        [DataMember(Name = "GTShortMetadataList")]
        [JsonPropertyName("GTShortMetadataList")]
        public TutorialMetadata[] GTShortMetadataList { get; set; }
    }

    /// <summary>
    /// Unlike the two wrappers, this record is public, so it can be used outside the assembly.
    /// </summary>
    [DataContract]
    public class TutorialMetadata
    {
        [DataMember(Name = "Id")]
        [JsonPropertyName("Id")]
        public string Id { get; set; }

        [DataMember(Name = "Title")]
        [JsonPropertyName("Title")]
        public string Title { get; set; }

        [DataMember(Name = "Description")]
        [JsonPropertyName("Description")]
        public string Description { get; set; }

        [DataMember(Name = "Author")]
        [JsonPropertyName("Author")]
        public string Author { get; set; }

        /// <summary>
        /// Dates are plain strings, so deserialization accepts any text and checks no date format.
        /// </summary>
        [DataMember(Name = "DateCreated")]
        [JsonPropertyName("DateCreated")]
        public string DateCreated { get; set; }

        [DataMember(Name = "LastModifiedDate")]
        [JsonPropertyName("LastModifiedDate")]
        public string LastModifiedDate { get; set; }

        [DataMember(Name = "ClientCreationDate")]
        [JsonPropertyName("ClientCreationDate")]
        public string ClientCreationDate { get; set; }

        [DataMember(Name = "ClientID")]
        [JsonPropertyName("ClientID")]
        public string ClientID { get; set; }

        [DataMember(Name = "Privacy")]
        [JsonPropertyName("Privacy")]
        public string Privacy { get; set; }

        [DataMember(Name = "SharedDate")]
        [JsonPropertyName("SharedDate")]
        public string SharedDate { get; set; }

        [DataMember(Name = "Thumbnail")]
        [JsonPropertyName("Thumbnail")]
        public string Thumbnail { get; set; }

        [DataMember(Name = "Skill")]
        [JsonPropertyName("Skill")]
        public string Skill { get; set; }

        [DataMember(Name = "Language")]
        [JsonPropertyName("Language")]
        public string Language { get; set; }

        /// <summary>
        /// Numeric and boolean members are value types, so a missing JSON field leaves 0 or false
        /// rather than null.
        /// </summary>
        [DataMember(Name = "Downloads")]
        [JsonPropertyName("Downloads")]
        public int Downloads { get; set; }

        [DataMember(Name = "Status")]
        [JsonPropertyName("Status")]
        public string Status { get; set; }

        [DataMember(Name = "Upi_line")]
        [JsonPropertyName("Upi_line")]
        public string Upi_line { get; set; }

        [DataMember(Name = "Upi_release")]
        [JsonPropertyName("Upi_release")]
        public string Upi_release { get; set; }

        [DataMember(Name = "ReadOnly")]
        [JsonPropertyName("ReadOnly")]
        public bool ReadOnly { get; set; }

        [DataMember(Name = "Topics")]
        [JsonPropertyName("Topics")]
        public string[] Topics { get; set; }

        [DataMember(Name = "Installed")]
        [JsonPropertyName("Installed")]
        public string Installed { get; set; }

        [DataMember(Name = "Size")]
        [JsonPropertyName("Size")]
        public double Size { get; set; }

        /// <summary>
        /// SharedWith is an int here, unlike the string array that CreateTutorial places in
        /// DataContracts.Tutorial.SharedWith.
        /// </summary>
        [DataMember(Name = "SharedWith")]
        [JsonPropertyName("SharedWith")]
        public int SharedWith { get; set; }

        /// <summary>
        /// TutorialProgress is a double, and no range is enforced on it here.
        /// </summary>
        [DataMember(Name = "TutorialProgress")]
        [JsonPropertyName("TutorialProgress")]
        public double TutorialProgress { get; set; }
    }
}
