using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace InteractiveTutorial.DataContracts
{
    /// <summary>
    /// A tutorial as its manifest (&lt;Id&gt;.json beside its folder in the doc store) holds it and as
    /// the pages read and send it. The JSON names are the property names.
    /// </summary>
    [DataContract]
    public class Tutorial
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Product { get; set; }
        [DataMember] public string Release { get; set; }
        [DataMember] public string Lang { get; set; }
        [DataMember] public string CreatedOn { get; set; }
        [DataMember] public string CreatorName { get; set; }
        [DataMember] public string CreatorEmail { get; set; }
        [DataMember] public string Privacy { get; set; }
        [DataMember] public string ImportDir { get; set; }
        [DataMember] public string ImportFrom { get; set; }
        [DataMember] public string ProgramData { get; set; }
        [DataMember] public bool ReadOnly { get; set; }
        [DataMember] public string[] Topics { get; set; }
        [DataMember] public string SkillLevel { get; set; }

        /// <summary>Megabytes; missing in older tutorials.</summary>
        [DataMember] public double? Size { get; set; }

        [DataMember] public Step[] Steps { get; set; }

        /// <summary>The id of the published copy; empty while the tutorial is not published.</summary>
        [DataMember] public string CloudId { get; set; }

        [DataMember] public string[] SharedWith { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string Thumbnail { get; set; }
    }

    [DataContract]
    public class Step
    {
        /// <summary>1-based.</summary>
        [DataMember] public int StepNo { get; set; }
        [DataMember] public StepProps StepProps { get; set; }
        [DataMember] public Clue[] Clues { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string Title { get; set; }
    }

    [DataContract]
    public class StepProps
    {
        /// <summary>The step's model under the doc store: "/product/release/language/id/TutorialModelPath/index/TutorialFile.ext", then "&lt;model state&gt;" if it has one.</summary>
        [DataMember] public string TutorialModelPath { get; set; }
        [DataMember] public string DefaultActiveSketchName { get; set; }
        [DataMember] public string VideoPath { get; set; }
    }

    /// <summary>
    /// A clue (marker) of a step, as the editor page makes it. Its members are the page's; the
    /// host keeps them as they come.
    /// </summary>
    [DataContract]
    public class Clue
    {
        [JsonExtensionData] public Dictionary<string, object> Properties { get; set; }
    }
}
