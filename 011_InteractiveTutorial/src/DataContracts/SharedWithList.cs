/*
 * Reply that lists who a tutorial is shared with: its id and an array of recipients.
 * OnGetSharedListPayload sends it back to the UI.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class SharedWithList
    {
        [DataMember(Name = "id", Order = 1)]
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [DataMember(Name = "sharedList", Order = 2)]
        [JsonPropertyName("sharedList")]
        public string[] SharedList { get; set; }
    }
}
