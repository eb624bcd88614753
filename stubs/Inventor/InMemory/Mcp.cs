// Stand-in for the CAD host: what part 007 (the in-process MCP tool server) asks of the
// application, the documents and the transient objects. What the host does not model here yet
// (transient geometry, work planes and sketch geometry) answers null.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public _Document ActiveEditDocument => ActiveDocument;
        public Inventor.TransientGeometry TransientGeometry => null;
    }

    public partial class Documents
    {
        public int Count => documents.Count;

        public _Document OpenWithOptions(string FullFileName, Inventor.NameValueMap Options, bool OpenVisible = true) =>
            Open(FullFileName, OpenVisible);

        public void CloseAll(bool UnreferencedOnly = false)
        {
            foreach (var document in documents.ToList())
                document.Close(true);
        }

        internal void Remove(Document document)
        {
            ((ApplicationEvents)Application.ApplicationEvents).RaiseOnCloseDocument(document);
            documents.Remove(document);
            if (Active == document)
                Active = documents.LastOrDefault();
        }
    }

    public partial class DocumentsEnumerator : Inventor.DocumentsEnumerator
    {
        private readonly List<Document> documents;

        public DocumentsEnumerator(IEnumerable<Document> documents) => this.documents = documents.ToList();

        public int Count => documents.Count;
        public IEnumerator GetEnumerator() => documents.GetEnumerator();
    }

    public partial class Document
    {
        public object ActivatedObject => null;
        public object Parent => documents.Application;

        /// <summary>Closes the document; unless SkipSave, a changed document is saved first.</summary>
        public void Close(bool SkipSave = false)
        {
            if (!SkipSave && Dirty)
                Save();
            documents.Remove(this);
        }

        /// <summary>Nothing in the in-memory document is computed from anything else.</summary>
        public void Update2(bool AcceptErrorsAndContinue = false)
        {
        }
    }

    public partial class TransientObjects
    {
        public Inventor.Color CreateColor(byte Red, byte Green, byte Blue, object Opacity = null) =>
            new Color { Red = Red, Green = Green, Blue = Blue, Opacity = Opacity as double? ?? 1 };

        public Inventor.ObjectCollection CreateObjectCollection(object Collection = null)
        {
            var collection = new ObjectCollection();
            foreach (var item in Collection as IEnumerable ?? new object[0])
                collection.Add(item);
            return collection;
        }
    }

    public partial class ObjectCollection : Inventor.ObjectCollection
    {
        private readonly List<object> items = new List<object>();

        public int Count => items.Count;
        public void Add(object Entity) => items.Add(Entity);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class NameValueMap
    {
        public void Add(string Name, object Value) => this[Name] = Value;
        public Inventor.NameValueMap Value => this;
        public void set_Value(string Name, object Value) => this[Name] = Value;
    }

    public partial class UserInterfaceManager
    {
        public Inventor.Environment ActiveEnvironment { get; private set; }

        /// <summary>
        /// Makes the environment the active one and tells the add-ins, as the host does: the one
        /// active before ends first.
        /// </summary>
        public void ActivateEnvironment(string internalName)
        {
            var environment = ((Environments)Environments).Cast<Environment>().Single(e => e.InternalName == internalName);
            environment.Application = Application;
            if (ActiveEnvironment != null)
                userInterfaceEvents.RaiseOnEnvironmentChange(ActiveEnvironment, EnvironmentStateEnum.kTerminateEnvironmentState);
            ActiveEnvironment = environment;
            userInterfaceEvents.RaiseOnEnvironmentChange(ActiveEnvironment, EnvironmentStateEnum.kActivateEnvironmentState);
        }
    }

    public partial class UserInterfaceEvents
    {
        public event UserInterfaceEventsSink_OnEnvironmentChangeEventHandler OnEnvironmentChange;

        public void RaiseOnEnvironmentChange(Inventor.Environment environment, EnvironmentStateEnum state)
        {
            foreach (var timing in new[] { EventTimingEnum.kBefore, EventTimingEnum.kAfter })
                OnEnvironmentChange?.Invoke(environment, state, timing, new NameValueMap(), out _);
        }
    }

    public partial class ComponentDefinition
    {
        public object Document => null;
    }

    public partial class DesignViewRepresentations
    {
        /// <summary>The representation of that name, or at that 1-based index.</summary>
        public Inventor.DesignViewRepresentation this[object Index] =>
            Index is int number ? representations[number - 1] : representations.Single(r => r.Name == (string)Index);

        public Inventor.DesignViewRepresentation Add(string Name = null, bool Private = false)
        {
            var representation = new DesignViewRepresentation
            {
                Name = Name ?? $"View{representations.Count + 1}",
                Owner = representations,
                DesignViewType = Private ? DesignViewTypeEnum.kPrivateDesignViewType : DesignViewTypeEnum.kPublicDesignViewType,
            };
            representations.Add(representation);
            return representation;
        }
    }

    public partial class ApplicationAddIn
    {
        public string ClassIdString => ClientId;
    }

    public partial class PartComponentDefinition
    {
        public object Document => Owner;
        public bool IsiPartFactory => false;
        public bool IsiPartMember => false;
        public Inventor.iPartFactory iPartFactory => null;
        public bool IsModelStateFactory => false;
        public bool IsModelStateMember => false;
        public Inventor.RepresentationsManager RepresentationsManager => Owner.DesignViews;
        public WorkPlanes WorkPlanes => null;
    }

    public partial class PlanarSketchList
    {
        public System.Collections.IEnumerator GetEnumerator() => sketches.GetEnumerator();

        public Inventor.PlanarSketch Add(object PlanarEntity, bool UseFaceEdges = false) =>
            throw new System.NotSupportedException("The in-memory host does not create sketches yet.");
    }

    public partial class PlanarSketch
    {
        public SketchLines SketchLines => null;
        public SketchCircles SketchCircles => null;
        public SketchArcs SketchArcs => null;
        public SketchPoints SketchPoints => null;
        public Profiles Profiles => null;
        public DimensionConstraints DimensionConstraints => null;

        public void ExitEdit() => Document.ActiveEditObject = null;
    }
}
