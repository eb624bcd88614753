// Stand-in for the CAD host: an assembly and its occurrences, and the parameters of a part's and an
// assembly's ComponentDefinition. An assembly's file lists its occurrences, each naming the file of
// the component it places (relative to the assembly's folder), e.g.
//   { "ComponentDefinition": { "Occurrences": [
//       { "Name": "Bolt:1", "File": "Bolt.ipt", "Suppressed": false, "Visible": true },
//       { "Name": "Frame:1", "File": "Frame.iam", "InstanceProperties": { "Station": "A" } } ] } }
// A component's document is opened, invisibly, when its definition is first asked for. The
// occurrences of a sub-assembly are seen from the assembly above it through proxies, whose parent
// is the sub-assembly's occurrence. An occurrence's instance properties (its one occurrence
// property set) exist once they are enabled.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class ModelComponentDefinition
    {
        [JsonProperty(nameof(Parameters))]
        private readonly Parameters parameters = new Parameters();

        public Inventor.Parameters Parameters => parameters;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class AssemblyDocument : Document, Inventor.AssemblyDocument
    {
        [JsonProperty(nameof(ComponentDefinition))]
        private readonly AssemblyComponentDefinition componentDefinition = new AssemblyComponentDefinition();

        public AssemblyDocument(Documents documents) : base(documents) => componentDefinition.Owner = this;

        // the assembly's own definition, also for callers that reach it late-bound
        public new AssemblyComponentDefinition ComponentDefinition => componentDefinition;
        Inventor.AssemblyComponentDefinition Inventor.AssemblyDocument.ComponentDefinition => componentDefinition;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) => componentDefinition.Owner = this;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class AssemblyComponentDefinition : ModelComponentDefinition, Inventor.AssemblyComponentDefinition
    {
        [JsonProperty(nameof(Occurrences))]
        private readonly List<ComponentOccurrence> occurrences = new List<ComponentOccurrence>();

        internal new AssemblyDocument Owner
        {
            get => (AssemblyDocument)base.Owner;
            set
            {
                base.Owner = value;
                foreach (var occurrence in occurrences)
                    occurrence.Assembly = value;
            }
        }

        public Inventor.ComponentOccurrences Occurrences => new ComponentOccurrences(occurrences);

        // iAssembly factories and model states: see Representations.cs
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class ComponentOccurrence : Inventor.ComponentOccurrence
    {
        [JsonProperty]
        public string Name { get; set; }

        /// <summary>The component's file, relative to the assembly's folder.</summary>
        [JsonProperty]
        public string File { get; set; }

        [JsonProperty]
        public bool Suppressed { get; set; }

        [JsonProperty]
        public bool Visible { get; set; } = true;

        [JsonProperty]
        private Dictionary<string, object> InstanceProperties { get; set; }

        internal AssemblyDocument Assembly { get; set; }

        /// <summary>The appearance that overrides the component's own (an asset).</summary>
        public object Appearance { get; set; }

        public Inventor.ComponentOccurrence ParentOccurrence => null;

        /// <summary>The component's document, opened invisibly if need be; null for a file that is missing.</summary>
        internal Document ComponentDocument =>
            Assembly.Documents.FindOrOpen(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.FullFileName), File ?? "")));

        public Inventor.ComponentDefinition Definition => ComponentDocument?.ModelDefinition;

        public Inventor.ComponentOccurrencesEnumerator SubOccurrences => SubOccurrencesOf(this, this);

        internal static ComponentOccurrencesEnumerator SubOccurrencesOf(ComponentOccurrence native, Inventor.ComponentOccurrence parent) =>
            new ComponentOccurrencesEnumerator((native.Definition as Inventor.AssemblyComponentDefinition)?.Occurrences.Cast<ComponentOccurrence>()
                .Select(occurrence => new ComponentOccurrenceProxy(occurrence, parent)) ?? Enumerable.Empty<ComponentOccurrenceProxy>());

        /// <summary>An occurrence of the component seen from this one; other objects stay as they are.</summary>
        public void CreateGeometryProxy(object Geometry, out object Result) =>
            Result = Geometry is ComponentOccurrence occurrence ? new ComponentOccurrenceProxy(occurrence, this) : Geometry;

        public bool OccurrencePropertySetsEnabled
        {
            get => InstanceProperties != null;
            set => InstanceProperties = value ? InstanceProperties ?? new Dictionary<string, object>() : null;
        }

        public Inventor.PropertySets OccurrencePropertySets =>
            new PropertySets(OccurrencePropertySetsEnabled ? new[] { new PropertySet(Document.CustomPropertySetName, InstanceProperties) } : new PropertySet[0]);
    }

    /// <summary>An occurrence of a sub-assembly as the assembly above sees it.</summary>
    public partial class ComponentOccurrenceProxy : Inventor.ComponentOccurrenceProxy
    {
        private readonly ComponentOccurrence native;

        public ComponentOccurrenceProxy(ComponentOccurrence native, Inventor.ComponentOccurrence parent)
        {
            this.native = native;
            ParentOccurrence = parent;
        }

        public Inventor.ComponentOccurrence NativeObject => native;
        public Inventor.ComponentOccurrence ParentOccurrence { get; }
        public string Name => native.Name;
        public bool Suppressed => native.Suppressed;
        public bool Visible => native.Visible;
        public Inventor.ComponentDefinition Definition => native.Definition;
        public Inventor.ComponentOccurrencesEnumerator SubOccurrences => ComponentOccurrence.SubOccurrencesOf(native, this);

        public void CreateGeometryProxy(object Geometry, out object Result) => native.CreateGeometryProxy(Geometry, out Result);

        public bool OccurrencePropertySetsEnabled
        {
            get => native.OccurrencePropertySetsEnabled;
            set => native.OccurrencePropertySetsEnabled = value;
        }

        public Inventor.PropertySets OccurrencePropertySets => native.OccurrencePropertySets;

        public override bool Equals(object obj) =>
            obj is ComponentOccurrenceProxy other && other.native == native && Equals(other.ParentOccurrence, ParentOccurrence);

        public override int GetHashCode() => native.GetHashCode();
    }

    public partial class ComponentOccurrences : Inventor.ComponentOccurrences
    {
        private readonly List<ComponentOccurrence> occurrences;

        public ComponentOccurrences(List<ComponentOccurrence> occurrences) => this.occurrences = occurrences;

        public IEnumerator GetEnumerator() => occurrences.ToList().GetEnumerator();
    }

    public partial class ComponentOccurrencesEnumerator : Inventor.ComponentOccurrencesEnumerator
    {
        private readonly List<Inventor.ComponentOccurrence> occurrences;

        public ComponentOccurrencesEnumerator(IEnumerable<Inventor.ComponentOccurrence> occurrences) => this.occurrences = occurrences.ToList();

        public IEnumerator GetEnumerator() => occurrences.GetEnumerator();
    }
}
