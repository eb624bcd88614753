using System.Runtime.Serialization;

namespace InteractiveTutorial.DataContracts
{
    // The arguments of the pages' commands. The JSON names are the property names.

    [DataContract]
    public class DownloadTutorialParams
    {
        /// <summary>The id of the published tutorial.</summary>
        [DataMember] public string Id { get; set; }
        /// <summary>
        /// Every command carries the same product line, release and language code beside the
        /// tutorial's id. Here the id's JSON name is "Id"; elsewhere it is "TutorialId".
        /// </summary>
        [DataMember] public string ProductLine { get; set; }
        [DataMember] public string Release { get; set; }
        [DataMember] public string LangCode { get; set; }
    }

    [DataContract]
    public class GetTutorialProgressParams
    {
        [DataMember] public string TutorialId { get; set; }
        [DataMember] public string ProductLine { get; set; }
        [DataMember] public string Release { get; set; }
        [DataMember] public string LangCode { get; set; }
    }

    [DataContract]
    public class RestartTutorialParams
    {
        [DataMember] public string TutorialId { get; set; }
        [DataMember] public string ProductLine { get; set; }
        [DataMember] public string Release { get; set; }
        [DataMember] public string LangCode { get; set; }
    }

    [DataContract]
    public class CompleteTutorialStepParams
    {
        [DataMember] public string TutorialId { get; set; }
        [DataMember] public string ProductLine { get; set; }
        [DataMember] public string Release { get; set; }
        [DataMember] public string LangCode { get; set; }
        /// <summary>
        /// A member missing from the JSON keeps its default, so an absent step number arrives as 0.
        /// </summary>
        [DataMember] public int StepNumber { get; set; }
    }
}
