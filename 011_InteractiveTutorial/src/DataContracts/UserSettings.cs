using System.Runtime.Serialization;

namespace InteractiveTutorial.DataContracts
{
    /// <summary>
    /// A user's settings and progress, one file per user, product, release and language in the
    /// doc store (&lt;user&gt;.json). The JSON names are the property names.
    /// </summary>
    [DataContract]
    public class UserSettings
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public TutorialProgress[] StartedTutorials { get; set; }

        /// <summary>The folder that holds the settings file.</summary>
        [DataMember] public string DocstorePath { get; set; }

        [DataMember] public PersistedSettings PersistedSettings { get; set; }
    }

    [DataContract]
    public class TutorialProgress
    {
        [DataMember] public string TutorialId { get; set; }

        /// <summary>Step numbers in the order they were completed.</summary>
        [DataMember] public int[] CompletedSteps { get; set; }
    }

    /// <summary>The gallery's search text and page (1-based), kept while the host runs.</summary>
    [DataContract]
    public class UserParams
    {
        [DataMember] public string SearchText { get; set; }
        [DataMember] public int Page { get; set; }
    }

    /// <summary>Where the gallery lists tutorials from; Installed, the default, lists the local ones.</summary>
    public enum TutorialType
    {
        Installed,
        MyTutorials,
        Community,
        SharedWithMe
    }

    public enum SkillLevel
    {
        All,
        Basic,
        Intermediate,
        QuickStart
    }
}
