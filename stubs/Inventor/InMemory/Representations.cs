// Stand-in for the CAD host: the representations of a part or an assembly, kept in the document
// file's JSON (with part 006's format, see AttributesAndBrowserFolders.cs and Documents.EventsAndReferences.cs). The model
// states are listed on the ComponentDefinition, "[Primary]" when the file lists none; the first is
// the primary one unless the file gives a "ModelStateType". Their table has the columns that
// "ModelStateTable" names, each state's "Cells", and no substitutes; e.g.
//   "ComponentDefinition": {
//       "ModelStates": [ { "Name": "[Primary]", "Cells": { "Length": "20 mm" } },
//                        { "Name": "Short", "Active": true, "Cells": { "Length": "10 mm" } },
//                        { "Name": "Envelope", "ModelStateType": "kSubstituteModelStateType" } ],
//       "ModelStateTable": { "Columns": [ "Length" ], "MemberEditScope": "kEditActiveMember" } }
// (a state may also say "InEdit": true, "BomReference": "[Primary]", "GenerateOnSave"). The
// positional representations of an assembly stand beside the design views at the document's top
// level: "PositionalRepresentations": [ { "Name": "[Primary]" }, { "Name": "Open", "Active": true } ].
// The active representation of each kind is the one marked "Active", else the first. A sheet
// metal part says so on its definition, with its flat pattern if it has one: { "SheetMetal": true,
// "HasFlatPattern": true }; editing the flat pattern makes it the document's activated object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Inventor.InMemory
{
    internal interface IRepresentation
    {
        string Name { get; }
        bool Active { get; set; }
    }

    internal static class Representation
    {
        internal static T Active<T>(IEnumerable<T> representations) where T : class, IRepresentation =>
            representations.FirstOrDefault(r => r.Active) ?? representations.FirstOrDefault();

        internal static void Activate<T>(IEnumerable<T> representations, T representation) where T : IRepresentation
        {
            foreach (var other in representations)
                other.Active = ReferenceEquals(other, representation);
        }

        /// <summary>The representation at that 1-based place or of that name; a missing one fails.</summary>
        internal static T Find<T>(List<T> representations, object index) where T : IRepresentation =>
            index is int place ? representations[place - 1]
            : representations.FirstOrDefault(r => r.Name == (string)index) ?? throw new ArgumentException($"No representation is named '{index}'.");

        internal static void CheckFree<T>(List<T> representations, string name) where T : IRepresentation
        {
            if (representations.Any(r => r.Name == name))
                throw new ArgumentException($"A representation is named '{name}' already.");
        }
    }

    public partial class Document
    {
        /// <summary>What the user works on: a sheet metal part's flat pattern while it is edited.</summary>
        public object ActivatedObject { get; internal set; }
    }

    public partial class RepresentationsManager
    {
        internal List<PositionalRepresentation> Positional { get; set; } = new List<PositionalRepresentation>();

        public Inventor.DesignViewRepresentation ActiveDesignViewRepresentation =>
            Representation.Active(DesignViewRepresentations.Cast<DesignViewRepresentation>());

        public Inventor.PositionalRepresentation ActivePositionalRepresentation => Representation.Active(Positional);
        public Inventor.PositionalRepresentations PositionalRepresentations => new PositionalRepresentations(Positional);
    }

    public partial class DesignViewRepresentations
    {
        public int Count => representations.Count;
    }

    public partial class DesignViewRepresentation : IRepresentation
    {
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Active { get; set; }

        internal List<DesignViewRepresentation> Owner { get; set; }

        public void Activate() => Representation.Activate(Owner, this);
        public void Delete() => Owner.Remove(this);
    }

    public partial class PositionalRepresentations : Inventor.PositionalRepresentations
    {
        private readonly List<PositionalRepresentation> representations;

        public PositionalRepresentations(List<PositionalRepresentation> representations)
        {
            this.representations = representations;
            representations.ForEach(representation => representation.Owner = representations);
        }

        public int Count => representations.Count;

        public Inventor.PositionalRepresentation this[object Index] => Representation.Find(representations, Index);

        public Inventor.PositionalRepresentation Add(string Name = null)
        {
            Name = Name ?? $"Position{representations.Count}";
            Representation.CheckFree(representations, Name);
            var representation = new PositionalRepresentation { Name = Name, Owner = representations };
            representations.Add(representation);
            return representation;
        }

        public IEnumerator GetEnumerator() => representations.ToList().GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class PositionalRepresentation : Inventor.PositionalRepresentation, IRepresentation
    {
        [JsonProperty]
        public string Name { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Active { get; set; }

        public bool Primary => Name == "[Primary]";

        internal List<PositionalRepresentation> Owner { get; set; }

        public void Activate() => Representation.Activate(Owner, this);
        public void Delete() => Owner.Remove(this);
    }

    public partial class ModelComponentDefinition
    {
        [JsonProperty(nameof(ModelStateTable))]
        private readonly ModelStateTable modelStateTable = new ModelStateTable();

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsModelStateMember { get; set; }

        public Inventor.ModelStates ModelStates => new ModelStates(ModelStateList, modelStateTable, Owner);
        public bool IsModelStateFactory => ModelStateList.Count > 1;
    }

    public partial class PartComponentDefinition
    {
        [JsonProperty(nameof(iPartFactory), NullValueHandling = NullValueHandling.Ignore)]
        private iPartFactory factory;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsiPartMember { get; set; }

        public bool IsiPartFactory => factory != null;
        public Inventor.iPartFactory iPartFactory => factory;
    }

    public partial class AssemblyComponentDefinition
    {
        [JsonProperty(nameof(iAssemblyFactory), NullValueHandling = NullValueHandling.Ignore)]
        private iAssemblyFactory factory;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsiAssemblyMember { get; set; }

        public bool IsiAssemblyFactory => factory != null;
        public Inventor.iAssemblyFactory iAssemblyFactory => factory;
    }

    /// <summary>The model states of a definition, with their table.</summary>
    public partial class ModelStates : Inventor.ModelStates
    {
        private readonly Document owner;

        public ModelStates(List<ModelState> states, ModelStateTable table, Document owner)
        {
            States = states;
            Table = table;
            this.owner = owner;
            states.ForEach(state => state.Owner = this);
            table.ModelStates = this;
        }

        internal List<ModelState> States { get; }
        internal ModelStateTable Table { get; }
        internal IEnumerable<ModelState> TableRows => States.Where(state => state.ModelStateType != ModelStateTypeEnum.kSubstituteModelStateType);

        public int Count => States.Count;

        /// <summary>The state at that 1-based place or of that name in any case; a missing one fails.</summary>
        public Inventor.ModelState this[object Index] =>
            Index is int place ? States[place - 1]
            : States.FirstOrDefault(state => string.Equals(state.Name, (string)Index, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"No model state is named '{Index}'.");

        public Inventor.ModelState ActiveModelState => Representation.Active(States);

        /// <summary>A new model state with the active one's cells; none is added while a substitute is active.</summary>
        public Inventor.ModelState Add(string Name = null)
        {
            var active = (ModelState)ActiveModelState;
            if (active?.ModelStateType == ModelStateTypeEnum.kSubstituteModelStateType)
                throw new InvalidOperationException("A model state is not added while a substitute is active.");
            Name = Name ?? $"Model State{States.Count}";
            if (States.Any(state => string.Equals(state.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"A model state is named '{Name}' already.");
            var added = new ModelState { Name = Name, ModelStateType = ModelStateTypeEnum.kUserModelStateType, Owner = this };
            foreach (var cell in active?.cells ?? new Dictionary<string, string>())
                added.cells[cell.Key] = cell.Value;
            States.Add(added);
            return added;
        }

        internal void Activate(ModelState state)
        {
            Representation.Activate(States, state);
            if (owner != null)
                owner.ModelStateName = state.Name;
        }

        internal void Remove(ModelState state)
        {
            if (state.ModelStateType == ModelStateTypeEnum.kPrimaryModelStateType)
                throw new InvalidOperationException("The primary model state is not deleted.");
            States.Remove(state);
        }

        public MemberEditScopeEnum MemberEditScope
        {
            get => Table.MemberEditScope;
            set => Table.MemberEditScope = value;
        }

        /// <summary>The states that an edit changes: the active one, all, or the ones chosen (the active one with them).</summary>
        public Inventor.ObjectCollection ModelStatesInEdit
        {
            get => new ObjectCollection(TableRows.Where(state => MemberEditScope == MemberEditScopeEnum.kEditAllMembers
                || state == ActiveModelState || MemberEditScope == MemberEditScopeEnum.kEditMultipleMembers && state.InEdit));
            set
            {
                var chosen = value.Cast<object>().ToList();
                foreach (var state in States)
                    state.InEdit = chosen.Contains(state);
                MemberEditScope = MemberEditScopeEnum.kEditMultipleMembers;
            }
        }

        public Inventor.ModelStateTable ModelStateTable => Table;

        public ModelStateMemberGenerationStatusEnum GenerateOnSaveStatus
        {
            set
            {
                foreach (var state in States)
                    state.GenerateOnSaveStatus = value;
            }
        }

        public IEnumerator GetEnumerator() => States.ToList().GetEnumerator();
    }

    /// <summary>A model state, which is also its row of the model states' table.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ModelState : Inventor.ModelState, Inventor.ModelStateTableRow, IRepresentation
    {
        private string name;

        [JsonProperty(Order = -2)]
        public string Name
        {
            get => name;
            set
            {
                // the states that use this one's BOM keep using it under its new name
                foreach (var other in Owner?.States ?? new List<ModelState>())
                    if (other.BomReference == name)
                        other.BomReference = value;
                name = value;
            }
        }

        [JsonProperty("ModelStateType", NullValueHandling = NullValueHandling.Ignore)]
        private ModelStateTypeEnum? type;

        /// <summary>The type the file gives; else the first state is the primary one.</summary>
        public ModelStateTypeEnum ModelStateType
        {
            get => type ?? (Owner == null || Owner.States.IndexOf(this) == 0 ? ModelStateTypeEnum.kPrimaryModelStateType : ModelStateTypeEnum.kUserModelStateType);
            set => type = value;
        }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Active { get; set; }

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        internal bool InEdit { get; set; }

        /// <summary>The model state whose BOM this one uses.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        internal string BomReference { get; set; }

        [JsonProperty("GenerateOnSave", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public ModelStateMemberGenerationStatusEnum GenerateOnSaveStatus { get; set; }

        [JsonProperty("Cells")]
        internal readonly Dictionary<string, string> cells = new Dictionary<string, string>();

        internal ModelStates Owner { get; set; }

        public void Activate() => Owner.Activate(this);
        public void Delete() => Owner.Remove(this);

        public bool ModelStateDelegationAssociative
        {
            get => BomReference != null;
            set
            {
                if (!value)
                    BomReference = null;
            }
        }

        public Inventor.ModelState DelegateModelState
        {
            get => BomReference == null ? null : Owner[BomReference];
            set => BomReference = value?.Name;
        }

        public string MemberName => Name;
        public int Index => Owner.TableRows.ToList().IndexOf(this) + 1;
        public Inventor.ModelStateTableCell this[object Index] => MemberTableCell.Of(cells, Owner.Table.columns, Index);
    }

    /// <summary>The table of the model states: its columns and the member edit scope, kept in the file.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ModelStateTable : Inventor.ModelStateTable
    {
        [JsonProperty("Columns")]
        internal readonly List<string> columns = new List<string>();

        [JsonProperty]
        public MemberEditScopeEnum MemberEditScope { get; set; }

        internal ModelStates ModelStates { get; set; }

        public Inventor.ModelStateTableRows TableRows => new MemberTableRows(ModelStates.TableRows);
        public Inventor.ModelStateTableColumns TableColumns => new MemberTableColumns(columns);
    }

    /// <summary>Reads a part's definition as a sheet metal one when its JSON says "SheetMetal": true.</summary>
    [JsonConverter(typeof(PartComponentDefinitionConverter))]
    public partial class PartComponentDefinition
    {
    }

    internal sealed class PartComponentDefinitionConverter : JsonConverter
    {
        public override bool CanWrite => false;
        public override bool CanConvert(Type objectType) => typeof(PartComponentDefinition).IsAssignableFrom(objectType);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);
            var sheetMetal = (bool?)json["SheetMetal"] == true;
            var definition = existingValue is PartComponentDefinition existing && existing is SheetMetalComponentDefinition == sheetMetal
                ? existing : sheetMetal ? new SheetMetalComponentDefinition() : new PartComponentDefinition();
            using (var definitionReader = json.CreateReader())
                serializer.Populate(definitionReader, definition);
            return definition;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }

    public partial class SheetMetalComponentDefinition : PartComponentDefinition, Inventor.SheetMetalComponentDefinition
    {
        private FlatPattern flatPattern;

        [JsonProperty]
        private bool SheetMetal => true;

        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool HasFlatPattern { get; set; }

        public Inventor.FlatPattern FlatPattern => HasFlatPattern ? flatPattern ?? (flatPattern = new FlatPattern(this)) : null;
    }

    public partial class FlatPattern : Inventor.FlatPattern
    {
        private readonly SheetMetalComponentDefinition definition;

        public FlatPattern(SheetMetalComponentDefinition definition) => this.definition = definition;

        public void Edit() => definition.Owner.ActivatedObject = this;

        public void ExitEdit()
        {
            if (definition.Owner.ActivatedObject == this)
                definition.Owner.ActivatedObject = null;
        }
    }
}
