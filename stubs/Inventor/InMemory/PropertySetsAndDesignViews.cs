// Stand-in for the CAD host: what part 001's export reads from a document, its properties and its
// design view representations, kept in the document file's JSON, e.g.
//   "PropertySets": { "Design Tracking Properties": { "Part Number": "P-100", "Description": "" } },
//   "DesignViewRepresentations": [ { "Name": "Master", "DesignViewType": "kMasterDesignViewType" },
//                                  { "Name": "Front", "DesignViewType": "kPublicDesignViewType", "Publish": true } ]
// The design views hang off the ComponentDefinition, as a part's or an assembly's do.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class Document
    {
        [JsonProperty(nameof(PropertySets))]
        private readonly Dictionary<string, Dictionary<string, object>> propertySets = new Dictionary<string, Dictionary<string, object>>();

        [JsonProperty(nameof(DesignViewRepresentations))]
        private readonly List<DesignViewRepresentation> designViewRepresentations = new List<DesignViewRepresentation>();

        public Inventor.PropertySets PropertySets =>
            new PropertySets(propertySets.Select(set => new PropertySet(set.Key, set.Value)));

        public ComponentDefinition ComponentDefinition => new ComponentDefinition(DesignViews);
    }

    public partial class PropertySets : Inventor.PropertySets
    {
        private readonly List<PropertySet> sets;

        public PropertySets(IEnumerable<PropertySet> sets) => this.sets = sets.ToList();

        public IEnumerator GetEnumerator() => sets.GetEnumerator();
    }

    public partial class PropertySet : Inventor.PropertySet
    {
        private readonly Dictionary<string, object> values;

        public PropertySet(string name, Dictionary<string, object> values)
        {
            Name = name;
            this.values = values;
        }

        public string Name { get; }
        public string DisplayName => Name;

        public IEnumerator GetEnumerator() => values.Keys.ToList().Select(name => new Property(name, values)).GetEnumerator();
    }

    public partial class Property : Inventor.Property
    {
        public Property(string name, Dictionary<string, object> owner)
        {
            Name = name;
            Owner = owner;
        }

        public string Name { get; }
        public string DisplayName => Name;
    }

    public partial class ComponentDefinition : Inventor.ComponentDefinition
    {
        public ComponentDefinition(RepresentationsManager representationsManager) => RepresentationsManager = representationsManager;

        public Inventor.RepresentationsManager RepresentationsManager { get; }
    }

    public partial class RepresentationsManager : Inventor.RepresentationsManager
    {
        public RepresentationsManager(DesignViewRepresentations designViewRepresentations) =>
            DesignViewRepresentations = designViewRepresentations;

        public Inventor.DesignViewRepresentations DesignViewRepresentations { get; }
    }

    public partial class DesignViewRepresentations : Inventor.DesignViewRepresentations
    {
        private readonly List<DesignViewRepresentation> representations;

        public DesignViewRepresentations(List<DesignViewRepresentation> representations)
        {
            this.representations = representations;
            representations.ForEach(representation => representation.Owner = representations);
        }

        public IEnumerator GetEnumerator() => representations.GetEnumerator();
    }

    public partial class DesignViewRepresentation : Inventor.DesignViewRepresentation
    {
        public string Name { get; set; }
        public DesignViewTypeEnum DesignViewType { get; set; } = DesignViewTypeEnum.kPublicDesignViewType;
        public bool Publish { get; set; }
    }
}
