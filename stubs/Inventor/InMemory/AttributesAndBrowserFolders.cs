// Stand-in for the CAD host: what part 006 (MFGInterop) asks of the component definitions of a
// part and an assembly (their attribute sets and model states, read from and saved to the
// document's "ComponentDefinition" section; the model states: see Representations.cs), e.g.
//   { "ComponentDefinition": { "ModelStates": [ { "Name": "Substitute1", "ModelStateType": "kSubstituteModelStateType" } ],
//                              "AttributeSets": { "Sets": [ { "Name": "Folder1", "Attributes": [ ... ] } ] } } }
// of the occurrences, and the model browser's folders (in memory only). Imported components:
// ImportedComponents.cs; derived parts: DerivedParts.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class ModelComponentDefinition
    {
        [JsonProperty(nameof(AttributeSets))]
        private readonly AttributeSets attributeSets = new AttributeSets();

        [JsonProperty("ModelStates", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        internal List<ModelState> ModelStateList { get; private set; } = new List<ModelState> { new ModelState { Name = "[Primary]" } };

        public Inventor.AttributeSets AttributeSets => attributeSets;
    }

    public partial class AssemblyComponentDefinition
    {
        internal IEnumerable<ComponentOccurrence> AllOccurrences => occurrences;
    }

    /// <summary>The definition of a document of no kind holds no attributes.</summary>
    public partial class ComponentDefinition
    {
        /// <summary>
        /// Null in this stub, where Inventor gives every component definition an AttributeSets
        /// collection, which is empty until sets are added.
        /// </summary>
        public Inventor.AttributeSets AttributeSets => null;
    }

    // ---- occurrences ----

    /// <summary>An occurrence is neither excluded nor disabled.</summary>
    public partial class ComponentOccurrence
    {
        public bool Excluded => false;
        public bool Enabled => true;
        /// <summary>
        /// Null in this stub for every plain occurrence, where Inventor returns the descriptor of
        /// the document that the occurrence references.
        /// </summary>
        public Inventor.DocumentDescriptor ReferencedDocumentDescriptor => null;
        public Inventor.ComponentOccurrencesEnumerator OccurrencePath => new ComponentOccurrencesEnumerator(new[] { this });
    }

    public partial class ComponentOccurrenceProxy
    {
        public bool Excluded => native.Excluded;
        public bool Enabled => native.Enabled;
        public Inventor.DocumentDescriptor ReferencedDocumentDescriptor => native.ReferencedDocumentDescriptor;

        /// <summary>The occurrences from the top assembly down to this one.</summary>
        public Inventor.ComponentOccurrencesEnumerator OccurrencePath =>
            new ComponentOccurrencesEnumerator(ParentOccurrence.OccurrencePath.Cast<Inventor.ComponentOccurrence>().Concat(new[] { this }));

        public bool IsAssociativelyImported => native.IsAssociativelyImported;
        public bool HasAssociativeImportedComponent => native.HasAssociativeImportedComponent;
        public object ImportedComponent => native.ImportedComponent;
    }

    public partial class ComponentOccurrences
    {
        public int Count => occurrences.Count;

        /// <summary>The occurrences of parts, those inside sub-assemblies seen from this assembly.</summary>
        public Inventor.ComponentOccurrencesEnumerator AllLeafOccurrences => new ComponentOccurrencesEnumerator(Leaves(occurrences));

        private static IEnumerable<Inventor.ComponentOccurrence> Leaves(IEnumerable<Inventor.ComponentOccurrence> occurrences) =>
            occurrences.SelectMany(occurrence => occurrence.Definition is Inventor.AssemblyComponentDefinition
                ? Leaves(occurrence.SubOccurrences.Cast<Inventor.ComponentOccurrence>())
                : new[] { occurrence });
    }

    /// <summary>Read as the host's object lists are, 1-based.</summary>
    public partial class ComponentOccurrencesEnumerator
    {
        public int Count => occurrences.Count;
        public Inventor.ComponentOccurrence this[int Index] => occurrences[Index - 1];
    }

    // ---- model states and representations: see Representations.cs ----

    // ---- attributes ----

    [JsonObject(MemberSerialization.OptIn)]
    public partial class AttributeSets : Inventor.AttributeSets
    {
        [JsonProperty("Sets")]
        private readonly List<AttributeSet> sets = new List<AttributeSet>();

        public int Count => sets.Count;

        /// <summary>
        /// CopyWithOwner is ignored in this stub, whereas in Inventor it decides whether the set is
        /// copied along with the object that owns it.
        /// </summary>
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

    public partial class BrowserPanes
    {
        public Inventor.ClientNodeResources ClientNodeResources { get; } = new ClientNodeResources();

        public IEnumerator GetEnumerator() => new[] { model }.GetEnumerator();
    }

    /// <summary>The model browser: the document's top node, over its first node "Origin", and the folders added to it.</summary>
    public partial class BrowserPane
    {
        private int folders;

        public BrowserNode TopNode { get; } = NewTopNode();
        Inventor.BrowserNode Inventor.BrowserPane.TopNode => TopNode;

        private static BrowserNode NewTopNode()
        {
            // The top node is labelled "Document" whatever the document is, where Inventor's top
            // node shows the document's own name.
            var top = new BrowserNode("Document");
            top.Add(new BrowserNode("Origin"));
            return top;
        }

        /// <summary>A new folder last under the top node.</summary>
        public Inventor.BrowserFolder AddBrowserFolder(string Name, object BrowserNodesToAdd = null)
        {
            // BrowserNodesToAdd is ignored in this stub, so the new folder always starts empty,
            // whereas Inventor moves the given nodes into it.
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
        public bool Expanded { get; set; }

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

        /// <summary>
        /// TargetNode and Before are ignored in this stub, so the node always goes last in the
        /// folder, whereas Inventor places it before or after the target.
        /// </summary>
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
