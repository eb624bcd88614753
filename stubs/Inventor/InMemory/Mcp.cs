// Stand-in for the CAD host: what part 007 (the in-process MCP tool server) asks of the
// application, the documents and the transient objects. Representations, model states and member
// tables are in Representations.cs and MemberTables.cs, sketch geometry in SketchGeometry.cs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public _Document ActiveEditDocument => ActiveDocument;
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

        /// <summary>Closes the document unless an add-in cancels it before.</summary>
        internal void Remove(Document document)
        {
            var events = (ApplicationEvents)Application.ApplicationEvents;
            if (events.RaiseOnCloseDocument(document, EventTimingEnum.kBefore))
                return;
            documents.Remove(document);
            if (Active == document)
                Active = documents.LastOrDefault();
            events.RaiseOnCloseDocument(document, EventTimingEnum.kAfter);
        }
    }

    public partial class DocumentsEnumerator : ObjectsEnumerator, Inventor.DocumentsEnumerator
    {
        public DocumentsEnumerator(IEnumerable<Document> documents) : base(documents)
        {
        }
    }

    public partial class Document
    {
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

        public Inventor.ObjectCollection CreateObjectCollection(object Collection = null) =>
            new ObjectCollection(Collection as IEnumerable ?? new object[0]);
    }

    /// <summary>A collection the add-in fills; it is read as the host's object lists are, 1-based.</summary>
    public partial class ObjectCollection : ObjectsEnumerator, Inventor.ObjectCollection
    {
        public ObjectCollection(IEnumerable items) : base(items)
        {
        }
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
        public Inventor.DesignViewRepresentation this[object Index] => Representation.Find(representations, Index);

        public Inventor.DesignViewRepresentation Add(string Name = null, bool Private = false)
        {
            Name = Name ?? $"View{representations.Count + 1}";
            Representation.CheckFree(representations, Name);
            var representation = new DesignViewRepresentation
            {
                Name = Name,
                DesignViewType = Private ? DesignViewTypeEnum.kPrivateDesignViewType : DesignViewTypeEnum.kPublicDesignViewType,
                Owner = representations,
            };
            representations.Add(representation);
            return representation;
        }
    }

    public partial class ApplicationAddIn
    {
        public string ClassIdString => ClientId;
    }

    public partial class ModelComponentDefinition
    {
        public object Document => Owner;
        public Inventor.RepresentationsManager RepresentationsManager => Owner.DesignViews;
    }
}
