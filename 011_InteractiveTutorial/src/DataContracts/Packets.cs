using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using AddinNETFramework;

namespace InteractiveTutorial.DataContracts
{
    [DataContract]
    public class StringData : PacketBase
    {
        [DataMember(Name = "data")]
        [JsonPropertyName("data")]
        public string Data { get; set; }
    }

    [DataContract]
    public class TutorialPacketBase : PacketBase
    {
        [DataMember(Name = "data")]
        [JsonPropertyName("data")]
        public TutorialModelData Data { get; set; }
    }

    /// <summary>The tutorial and the step (1-based) whose model a command is about.</summary>
    [DataContract]
    public class TutorialModelData
    {
        [DataMember] public string TutorialId { get; set; }
        [DataMember] public int StepNo { get; set; }
    }

    [DataContract]
    public class NavigateDialog : PacketBase
    {
        [DataMember(Name = "data")]
        [JsonPropertyName("data")]
        public NavigateDialogData Data { get; set; }
    }

    [DataContract]
    public class NavigateDialogData
    {
        /// <summary>The page the dialog shows: a URL, or for NavigateAppDialog the web app's endpoint.</summary>
        [DataMember] public string Destination { get; set; }
    }

    /// <summary>A step's model to capture: its path (with "&lt;model state&gt;" if it has one) and the files it uses.</summary>
    [DataContract]
    public class ModelDocs
    {
        [DataMember] public ModelDocsData Data { get; set; }
    }

    [DataContract]
    public class ModelDocsData
    {
        [DataMember] public string Value { get; set; }
        [DataMember] public List<string> Dependencies { get; set; }
    }

    /// <summary>A step's model properties after the host captured its model.</summary>
    [DataContract]
    public class StepPropsData
    {
        [DataMember] public int StepNo { get; set; }
        [DataMember] public string TutorialModelPath { get; set; }
        [DataMember] public string DefaultActiveSketchName { get; set; }
        [DataMember] public string VideoPath { get; set; }
    }

    /// <summary>The host's active document, saved: its full file name.</summary>
    [DataContract]
    public class ActiveDoc
    {
        [DataMember] public string FullFileName { get; set; }
    }

    /// <summary>Whether the host's active document is a part or an assembly saved to its file.</summary>
    [DataContract]
    public class ActiveDocument
    {
        [DataMember] public bool IsValid { get; set; }
    }

    // The data of the events whose sender, the host's marker capture, is not in this code; their
    // members are unknown.

    [DataContract]
    public class PropVal
    {
    }

    [DataContract]
    public class ClueProp
    {
    }
}
