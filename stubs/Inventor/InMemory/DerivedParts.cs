// Stand-in for the CAD host: a part derived from an assembly, as part 006 (MFGInterop) sends an
// assembly. The part's file holds its derived components, each with its definition: the
// assembly's file and what the part takes from it, e.g.
//   "ComponentDefinition": { "ReferenceComponents": { "DerivedAssemblyComponents": [ { "SuppressLinkToFile": true,
//       "Definition": { "File": "/work/frame.iam", "DeriveStyle": "kDeriveAsMultipleBodies", "InclusionOption": "kDerivedIncludeAll",
//                       "ActiveDesignViewRepresentation": "Default", "Occurrences": { "Plate:1": "kDerivedExcludeAll" } } } ] } }
// The definition's occurrences are the assembly's, named by their path ("Frame:1/Bolt:1"); each
// is included or excluded as set on it or on the nearest occurrence above it, else as the whole
// definition. The assembly is opened, invisibly, when the definition or the component's document
// is asked for; a missing assembly gives none. A definition read from a component is a copy,
// which changes the component when it is set back.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class PartComponentDefinition
    {
        [JsonProperty(nameof(ReferenceComponents))]
        private readonly ReferenceComponents referenceComponents = new ReferenceComponents();

        public Inventor.ReferenceComponents ReferenceComponents
        {
            get
            {
                referenceComponents.Owner = Owner;
                return referenceComponents;
            }
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class ReferenceComponents : Inventor.ReferenceComponents
    {
        [JsonProperty(nameof(DerivedAssemblyComponents), ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<DerivedAssemblyComponent> derivedAssemblyComponents = new List<DerivedAssemblyComponent>();

        internal Document Owner { get; set; }

        public Inventor.DerivedAssemblyComponents DerivedAssemblyComponents => new DerivedAssemblyComponents(derivedAssemblyComponents, Owner);
    }

    public partial class DerivedAssemblyComponents : Inventor.DerivedAssemblyComponents
    {
        private readonly List<DerivedAssemblyComponent> components;
        private readonly Document owner;

        public DerivedAssemblyComponents(List<DerivedAssemblyComponent> components, Document owner)
        {
            this.components = components;
            this.owner = owner;
            components.ForEach(component => component.Owner = owner);
        }

        public int Count => components.Count;
        public Inventor.DerivedAssemblyComponent this[int Index] => components[Index - 1];

        /// <summary>A definition that takes everything from the assembly; none when its file is missing.</summary>
        public Inventor.DerivedAssemblyDefinition CreateDefinition(string FullDocumentName) =>
            owner.Documents.FindOrOpen(FullDocumentName) == null ? null : new DerivedAssemblyDefinition { File = FullDocumentName, Owner = owner };

        public Inventor.DerivedAssemblyComponent Add(Inventor.DerivedAssemblyDefinition Definition)
        {
            var component = new DerivedAssemblyComponent { Owner = owner, Definition = Definition };
            components.Add(component);
            return component;
        }

        public IEnumerator GetEnumerator() => components.GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class DerivedAssemblyComponent : Inventor.DerivedAssemblyComponent
    {
        [JsonProperty(nameof(Definition))]
        private DerivedAssemblyDefinition definition;

        [JsonProperty]
        public bool SuppressLinkToFile { get; set; }

        internal Document Owner { get; set; }

        public Inventor.DocumentDescriptor ReferencedDocumentDescriptor =>
            new DocumentDescriptor(Owner.Documents.FindOrOpen(definition.File));

        /// <summary>A copy of the definition; none once the assembly is missing.</summary>
        public Inventor.DerivedAssemblyDefinition Definition
        {
            get => Owner.Documents.FindOrOpen(definition.File) == null ? null : definition.Copy(Owner);
            set => definition = ((DerivedAssemblyDefinition)value).Copy(Owner);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class DerivedAssemblyDefinition : Inventor.DerivedAssemblyDefinition
    {
        [JsonProperty(nameof(InclusionOption))]
        private DerivedComponentOptionEnum inclusionOption;

        /// <summary>The assembly's file.</summary>
        [JsonProperty]
        public string File { get; set; }

        [JsonProperty]
        public DerivedComponentStyleEnum DeriveStyle { get; set; }

        [JsonProperty]
        public string ActiveModelState { get; set; }

        [JsonProperty]
        public string ActiveDesignViewRepresentation { get; set; }

        [JsonProperty]
        public string ActivePositionalRepresentation { get; set; }

        /// <summary>What is taken of an occurrence set on its own, by its path.</summary>
        [JsonProperty(nameof(Occurrences), ObjectCreationHandling = ObjectCreationHandling.Replace)]
        internal Dictionary<string, DerivedComponentOptionEnum> Inclusions { get; private set; } = new Dictionary<string, DerivedComponentOptionEnum>();

        internal Document Owner { get; set; }

        /// <summary>Setting it takes or leaves everything, whatever was set on an occurrence.</summary>
        public DerivedComponentOptionEnum InclusionOption
        {
            get => inclusionOption;
            set
            {
                inclusionOption = value;
                Inclusions.Clear();
            }
        }

        public Inventor.DerivedAssemblyOccurrences Occurrences =>
            new DerivedAssemblyOccurrences(this, ((Inventor.AssemblyDocument)Owner.Documents.FindOrOpen(File)).ComponentDefinition.Occurrences.Cast<Inventor.ComponentOccurrence>(), "");

        internal DerivedAssemblyDefinition Copy(Document owner)
        {
            var copy = (DerivedAssemblyDefinition)MemberwiseClone();
            copy.Owner = owner;
            copy.Inclusions = new Dictionary<string, DerivedComponentOptionEnum>(Inclusions);
            return copy;
        }

        /// <summary>As set on the occurrence, or on the nearest one above it, or on the definition.</summary>
        internal DerivedComponentOptionEnum InclusionOf(string path)
        {
            for (var p = path; p.Length > 0; p = p.Contains('/') ? p.Substring(0, p.LastIndexOf('/')) : "")
                if (Inclusions.TryGetValue(p, out var option))
                    return option;
            return inclusionOption;
        }

        /// <summary>Sets what is taken of the occurrence and of everything under it.</summary>
        internal void SetInclusion(string path, DerivedComponentOptionEnum option)
        {
            foreach (var below in Inclusions.Keys.Where(k => k.StartsWith(path + "/")).ToList())
                Inclusions.Remove(below);
            Inclusions[path] = option;
        }
    }

    public partial class DerivedAssemblyOccurrences : Inventor.DerivedAssemblyOccurrences
    {
        private readonly List<DerivedAssemblyOccurrence> occurrences;

        public DerivedAssemblyOccurrences(DerivedAssemblyDefinition definition, IEnumerable<Inventor.ComponentOccurrence> occurrences, string pathAbove) =>
            this.occurrences = occurrences.Select(o => new DerivedAssemblyOccurrence(definition, o, pathAbove + o.Name)).ToList();

        public int Count => occurrences.Count;
        public Inventor.DerivedAssemblyOccurrence this[int Index] => occurrences[Index - 1];

        public IEnumerator GetEnumerator() => occurrences.GetEnumerator();
    }

    public partial class DerivedAssemblyOccurrence : Inventor.DerivedAssemblyOccurrence
    {
        private readonly DerivedAssemblyDefinition definition;
        private readonly string path;

        public DerivedAssemblyOccurrence(DerivedAssemblyDefinition definition, Inventor.ComponentOccurrence occurrence, string path)
        {
            this.definition = definition;
            this.path = path;
            ReferencedOccurrence = occurrence;
        }

        public Inventor.ComponentOccurrence ReferencedOccurrence { get; }

        public DerivedComponentOptionEnum InclusionOption
        {
            get => definition.InclusionOf(path);
            set => definition.SetInclusion(path, value);
        }

        public Inventor.DerivedAssemblyOccurrences SubOccurrences =>
            new DerivedAssemblyOccurrences(definition, ReferencedOccurrence.SubOccurrences.Cast<Inventor.ComponentOccurrence>(), path + "/");
    }

    /// <summary>A document that another references; missing when it is not there.</summary>
    public partial class DocumentDescriptor : Inventor.DocumentDescriptor
    {
        private readonly Document document;

        public DocumentDescriptor(Document document) => this.document = document;

        public bool ReferenceMissing => document == null;
        public bool ReferenceSuppressed => false;
        public _Document ReferencedDocument => document;
    }
}
