// Stand-in for the CAD host: the component definitions of part 006's (MFGInterop) documents, with
// their attribute sets, model states, representations and part occurrences (read from and saved
// to the document's JSON), and the model browser with its folders (in memory only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class ComponentDefinition : Inventor.ComponentDefinition
    {
        [JsonProperty(nameof(AttributeSets))]
        private readonly AttributeSets attributeSets = new AttributeSets();

        [JsonProperty("ModelStates", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        internal List<ModelState> ModelStateList { get; private set; } = new List<ModelState> { new ModelState { Name = "[Primary]" } };

        [JsonProperty("Representations")]
        internal RepresentationsManager Representations { get; private set; } = new RepresentationsManager();

        public Inventor.AttributeSets AttributeSets => attributeSets;
        public Inventor.ModelStates ModelStates => new ModelStates(ModelStateList);
        public Inventor.RepresentationsManager RepresentationsManager => Representations;
        public bool IsModelStateFactory => false;
        public bool IsModelStateMember => false;
    }

    public partial class PartComponentDefinition : ComponentDefinition, Inventor.PartComponentDefinition
    {
        public bool IsiPartFactory => false;
        public bool IsiPartMember => false;

        /// <summary>Derived parts are not modelled by the stand-in.</summary>
        public ReferenceComponents ReferenceComponents => throw new NotImplementedException();
    }

    public partial class AssemblyComponentDefinition : ComponentDefinition, Inventor.AssemblyComponentDefinition
    {
        [JsonProperty(nameof(Occurrences))]
        private readonly List<ComponentOccurrence> occurrences = new List<ComponentOccurrence>();

        public IEnumerable<ComponentOccurrence> AllOccurrences => occurrences;
        public Inventor.ComponentOccurrences Occurrences => new ComponentOccurrences(occurrences);
        public bool IsiAssemblyFactory => false;
        public bool IsiAssemblyMember => false;

        /// <summary>Imported components are not modelled by the stand-in.</summary>
        public ImportedComponents ImportedComponents => throw new NotImplementedException();
    }

    /// <summary>An occurrence of a part, shown and enabled.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ComponentOccurrence : Inventor.ComponentOccurrence
    {
        [JsonProperty]
        public string Name { get; set; }

        public Inventor.ComponentDefinition Definition { get; } = new PartComponentDefinition();
        public bool Visible { get; set; } = true;
        public bool Suppressed => false;
        public bool Excluded { get; set; }
        public bool Enabled { get; set; } = true;
        public DocumentDescriptor ReferencedDocumentDescriptor => null;
        public Inventor.ComponentOccurrencesEnumerator SubOccurrences => new ComponentOccurrences(new ComponentOccurrence[0]);
        public Inventor.ComponentOccurrencesEnumerator OccurrencePath => new ComponentOccurrences(new[] { this });
        public bool IsAssociativelyImported => false;
        public bool HasAssociativeImportedComponent => false;
        public object ImportedComponent => null;
    }

    public partial class ComponentOccurrences : ObjectsEnumerator, Inventor.ComponentOccurrences, Inventor.ComponentOccurrencesEnumerator
    {
        public ComponentOccurrences(IEnumerable<ComponentOccurrence> occurrences) : base(occurrences)
        {
        }

        public Inventor.ComponentOccurrencesEnumerator AllLeafOccurrences => this;
        Inventor.ComponentOccurrence Inventor.ComponentOccurrencesEnumerator.this[int Index] => (Inventor.ComponentOccurrence)this[Index];
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class ModelState : Inventor.ModelState
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public ModelStateTypeEnum ModelStateType { get; set; } = ModelStateTypeEnum.kPrimaryModelStateType;

        internal List<ModelState> Owner { get; set; }

        /// <summary>The active model state is the first one.</summary>
        public void Activate()
        {
            Owner.Remove(this);
            Owner.Insert(0, this);
        }
    }

    public partial class ModelStates : ObjectsEnumerator, Inventor.ModelStates
    {
        private readonly List<ModelState> states;

        public ModelStates(List<ModelState> states) : base(states)
        {
            this.states = states;
            states.ForEach(state => state.Owner = states);
        }

        public Inventor.ModelState ActiveModelState => states.FirstOrDefault();
        public Inventor.ModelState this[object Index] => Index is int i ? states[i - 1] : states.First(s => s.Name == (string)Index);
    }

    /// <summary>The design views and positional representations; the first of each is the active one.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class RepresentationsManager : Inventor.RepresentationsManager
    {
        [JsonProperty(nameof(DesignViewRepresentations), ObjectCreationHandling = ObjectCreationHandling.Replace)]
        internal List<DesignViewRepresentation> DesignViews { get; private set; } = new List<DesignViewRepresentation> { new DesignViewRepresentation { Name = "Default" } };

        [JsonProperty(nameof(PositionalRepresentations), ObjectCreationHandling = ObjectCreationHandling.Replace)]
        internal List<PositionalRepresentation> PositionalReps { get; private set; } = new List<PositionalRepresentation> { new PositionalRepresentation { Name = "[Primary]" } };

        public Inventor.DesignViewRepresentation ActiveDesignViewRepresentation => DesignViews.First();
        public Inventor.PositionalRepresentation ActivePositionalRepresentation => PositionalReps.First();
        public Inventor.DesignViewRepresentations DesignViewRepresentations => new Representations<DesignViewRepresentation>(DesignViews);
        public Inventor.PositionalRepresentations PositionalRepresentations => new Representations<PositionalRepresentation>(PositionalReps);

        [OnDeserialized]
        private void Own(StreamingContext context)
        {
            DesignViews.ForEach(view => view.Owner = DesignViews);
            PositionalReps.ForEach(rep => rep.Owner = PositionalReps);
        }
    }

    public partial class Representations<T> : ObjectsEnumerator, Inventor.DesignViewRepresentations, Inventor.PositionalRepresentations
        where T : Representation
    {
        private readonly List<T> representations;

        public Representations(List<T> representations) : base(representations) => this.representations = representations;

        private T Item(object index) => index is int i ? representations[i - 1] : representations.First(r => r.Name == (string)index);
        Inventor.DesignViewRepresentation Inventor.DesignViewRepresentations.this[object Index] => (Inventor.DesignViewRepresentation)Item(Index);
        Inventor.PositionalRepresentation Inventor.PositionalRepresentations.this[object Index] => (Inventor.PositionalRepresentation)Item(Index);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class Representation
    {
        [JsonProperty]
        public string Name { get; set; }

        internal IList Owner { get; set; }

        public void Activate()
        {
            Owner.Remove(this);
            Owner.Insert(0, this);
        }
    }

    public partial class DesignViewRepresentation : Representation, Inventor.DesignViewRepresentation
    {
        public DesignViewTypeEnum DesignViewType => DesignViewTypeEnum.kPublicDesignViewType;
        public bool Publish { get; set; }
    }

    public partial class PositionalRepresentation : Representation, Inventor.PositionalRepresentation
    {
        public bool Primary => Name == "[Primary]";
    }

    // ---- attributes ----

    [JsonObject(MemberSerialization.OptIn)]
    public partial class AttributeSets : Inventor.AttributeSets
    {
        [JsonProperty("Sets")]
        private readonly List<AttributeSet> sets = new List<AttributeSet>();

        public int Count => sets.Count;

        public Inventor.AttributeSet Add(string AttributeSetName, bool CopyWithOwner = false)
        {
            if (sets.Any(set => set.Name == AttributeSetName))
                throw new ArgumentException($"An attribute set named '{AttributeSetName}' already exists.");
            var added = new AttributeSet { Name = AttributeSetName, Owner = this };
            sets.Add(added);
            return added;
        }

        internal void Remove(AttributeSet set) => sets.Remove(set);

        public IEnumerator GetEnumerator() => sets.ToList().GetEnumerator();

        [OnDeserialized]
        private void Own(StreamingContext context) => sets.ForEach(set => set.Owner = this);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class AttributeSet : Inventor.AttributeSet
    {
        [JsonProperty(nameof(Attributes))]
        private readonly List<Attribute> attributes = new List<Attribute>();

        [JsonProperty]
        public string Name { get; set; }

        internal AttributeSets Owner { get; set; }

        public IEnumerable<Attribute> Attributes => attributes;
        public int Count => attributes.Count;

        /// <summary>Throws when the set holds no attribute of the name, as the host does.</summary>
        public Inventor.Attribute get_Item(string AttributeName) =>
            attributes.FirstOrDefault(a => a.Name == AttributeName)
            ?? throw new ArgumentException($"The attribute set holds no attribute named '{AttributeName}'.");

        public bool get_NameIsUsed(string AttributeName) => attributes.Any(a => a.Name == AttributeName);

        public Inventor.Attribute Add(string AttributeName, ValueTypeEnum ValueType, object Value)
        {
            if (get_NameIsUsed(AttributeName))
                throw new ArgumentException($"An attribute named '{AttributeName}' already exists.");
            var attribute = new Attribute { Name = AttributeName, ValueType = ValueType, Value = Value };
            attributes.Add(attribute);
            return attribute;
        }

        public void Delete() => Owner.Remove(this);

        public IEnumerator GetEnumerator() => attributes.ToList().GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Attribute : Inventor.Attribute
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty]
        public ValueTypeEnum ValueType { get; set; }

        [JsonProperty]
        public object Value { get; set; }
    }

    // ---- model browser ----

    public partial class BrowserPanes : ObjectsEnumerator, Inventor.BrowserPanes
    {
        public BrowserPanes(string modelPane) : base(new[] { new BrowserPane(modelPane) })
        {
        }

        public Inventor.BrowserPane this[string InternalName] =>
            this.Cast<BrowserPane>().FirstOrDefault(pane => pane.InternalName == InternalName)
            ?? throw new ArgumentException($"No browser pane is named '{InternalName}'.");

        public Inventor.ClientNodeResources ClientNodeResources { get; } = new ClientNodeResources();
    }

    /// <summary>The model browser: the document's top node, over its first node "Origin".</summary>
    public partial class BrowserPane : Inventor.BrowserPane
    {
        private int folders;

        public BrowserPane(string internalName)
        {
            InternalName = internalName;
            TopNode.Add(new BrowserNode("Origin"));
        }

        public string InternalName { get; }
        public BrowserNode TopNode { get; } = new BrowserNode("Document");
        Inventor.BrowserNode Inventor.BrowserPane.TopNode => TopNode;

        /// <summary>A new folder last under the top node.</summary>
        public Inventor.BrowserFolder AddBrowserFolder(string Name, object BrowserNodesToAdd = null)
        {
            var folder = new BrowserFolder($"Folder{++folders}", Name);
            TopNode.Add(folder.BrowserNode);
            return folder;
        }

        /// <summary>Moves the node before or after the target, under the target's parent.</summary>
        public void Reorder(Inventor.BrowserNode TargetNode, bool Before, object Nodes, object Options = null)
        {
            var target = (BrowserNode)TargetNode;
            var node = (BrowserNode)Nodes;
            node.ParentNode.Children.Remove(node);
            var index = target.ParentNode.Children.IndexOf(target);
            target.ParentNode.Children.Insert(Before ? index : index + 1, node);
            node.ParentNode = target.ParentNode;
        }
    }

    public partial class BrowserNode : Inventor.BrowserNode
    {
        public BrowserNode(string label) => Definition = new NativeBrowserNodeDefinition { Label = label };

        internal List<BrowserNode> Children { get; } = new List<BrowserNode>();
        internal BrowserNode ParentNode { get; set; }
        internal BrowserFolder Folder { get; set; }
        internal NativeBrowserNodeDefinition Definition { get; }

        public Inventor.BrowserNodesEnumerator BrowserNodes => new BrowserNodes(Children);
        public Inventor.BrowserFoldersEnumerator BrowserFolders => new BrowserFolders(Children.Where(n => n.Folder != null).Select(n => n.Folder));
        public Inventor.BrowserNodeDefinition BrowserNodeDefinition => Definition;
        public object Parent => ParentNode;

        internal void Add(BrowserNode node)
        {
            node.ParentNode?.Children.Remove(node);
            Children.Add(node);
            node.ParentNode = this;
        }
    }

    public partial class BrowserNodes : ObjectsEnumerator, Inventor.BrowserNodesEnumerator
    {
        public BrowserNodes(IEnumerable<BrowserNode> nodes) : base(nodes)
        {
        }

        Inventor.BrowserNode Inventor.BrowserNodesEnumerator.this[int Index] => (Inventor.BrowserNode)this[Index];
    }

    public partial class BrowserFolders : ObjectsEnumerator, Inventor.BrowserFoldersEnumerator
    {
        public BrowserFolders(IEnumerable<BrowserFolder> folders) : base(folders)
        {
        }

        Inventor.BrowserFolder Inventor.BrowserFoldersEnumerator.this[int Index] => (Inventor.BrowserFolder)this[Index];
    }

    public partial class NativeBrowserNodeDefinition : Inventor.NativeBrowserNodeDefinition
    {
        public string Label { get; set; }
        public string ToolTipText { get; set; }
        public Inventor.ClientNodeResource OverrideIcon { get; set; }
        public Inventor.ClientNodeResource OverrideExpandedIcon { get; set; }
    }

    /// <summary>A folder of the browser: its node holds the nodes put in it.</summary>
    public partial class BrowserFolder : Inventor.BrowserFolder
    {
        public BrowserFolder(string internalName, string name)
        {
            InternalName = internalName;
            BrowserNode = new BrowserNode(name) { Folder = this };
        }

        public string Name
        {
            get => BrowserNode.Definition.Label;
            set => BrowserNode.Definition.Label = value;
        }

        public string InternalName { get; }
        public BrowserNode BrowserNode { get; }
        Inventor.BrowserNode Inventor.BrowserFolder.BrowserNode => BrowserNode;
        public object Parent => BrowserNode.ParentNode;
        public bool AllowAddRemove { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public bool AllowRename { get; set; } = true;
        public bool AllowReorder { get; set; } = true;
        public BrowserFolderDisplayTypeEnum DisplayType { get; set; }

        public void Add(Inventor.BrowserNode BrowserNode, object TargetNode = null, bool Before = false) =>
            this.BrowserNode.Add((BrowserNode)BrowserNode);

        /// <summary>Removes the folder; its nodes go with it or move up to its parent.</summary>
        public void Delete(bool DeleteNodes = false)
        {
            var parent = BrowserNode.ParentNode;
            parent.Children.Remove(BrowserNode);
            if (!DeleteNodes)
                BrowserNode.Children.ToList().ForEach(parent.Add);
        }
    }

    public partial class ClientNodeResources : ObjectsEnumerator, Inventor.ClientNodeResources
    {
        public ClientNodeResources() : base(new object[0])
        {
        }

        public Inventor.ClientNodeResource ItemById(string ClientId, int ResourceId) =>
            this.Cast<ClientNodeResource>().FirstOrDefault(r => r.ClientId == ClientId && r.Id == ResourceId)
            ?? throw new ArgumentException($"The client holds no node resource {ResourceId}.");

        public Inventor.ClientNodeResource AddNodeResource(string ClientId, int ResourceId, object Icon)
        {
            var resource = new ClientNodeResource { ClientId = ClientId, Id = ResourceId, Icon = Icon };
            Add((object)resource);
            return resource;
        }
    }

    public partial class ClientNodeResource : Inventor.ClientNodeResource
    {
        public string ClientId { get; set; }
        public int Id { get; set; }
        public object Icon { get; set; }
    }
}
