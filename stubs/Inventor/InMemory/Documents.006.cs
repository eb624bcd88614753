// Stand-in for the CAD host: the documents as part 006 (MFGInterop) uses them. The kind follows
// the file's extension (.ipt part, .iam assembly). The JSON of a document may hold its component
// definition: attribute sets, model states, design views, positional representations and (for an
// assembly) its part occurrences by name, e.g.
//   { "ComponentDefinition": { "Occurrences": [ { "Name": "Bracket:1" } ] } }
// The model browser, the selection and the highlight sets live in memory only. Reference keys
// name the object they stand for. The application's events are raised as the host raises them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class ApplicationEvents : Inventor.ApplicationEvents
    {
        public event ApplicationEventsSink_OnActivateDocumentEventHandler OnActivateDocument;
        public event ApplicationEventsSink_OnDeactivateDocumentEventHandler OnDeactivateDocument;
        public event ApplicationEventsSink_OnOpenDocumentEventHandler OnOpenDocument;
        public event ApplicationEventsSink_OnUndoOpenDocumentEventHandler OnUndoOpenDocument;
        public event ApplicationEventsSink_OnCloseDocumentEventHandler OnCloseDocument;
        public event ApplicationEventsSink_OnCloseViewEventHandler OnCloseView;
        public event ApplicationEventsSink_OnApplicationOptionChangeEventHandler OnApplicationOptionChange;

        /// <summary>Returns whether an add-in cancelled the deactivation.</summary>
        public bool RaiseOnDeactivateDocument(_Document document)
        {
            var handlingCode = HandlingCodeEnum.kEventNotHandled;
            OnDeactivateDocument?.Invoke(document, EventTimingEnum.kBefore, new NameValueMap(), out handlingCode);
            return handlingCode == HandlingCodeEnum.kEventCanceled;
        }

        public void RaiseOnActivateDocument(_Document document)
        {
            foreach (var timing in new[] { EventTimingEnum.kBefore, EventTimingEnum.kAfter })
                OnActivateDocument?.Invoke(document, timing, new NameValueMap(), out _);
        }

        public void RaiseOnOpenDocument(_Document document)
        {
            foreach (var timing in new[] { EventTimingEnum.kBefore, EventTimingEnum.kAfter })
                OnOpenDocument?.Invoke(document, document.FullFileName, timing, new NameValueMap(), out _);
        }

        public void RaiseOnCloseDocument(_Document document)
        {
            OnCloseView?.Invoke(((Document)document).View, EventTimingEnum.kBefore, new NameValueMap(), out _);
            foreach (var timing in new[] { EventTimingEnum.kBefore, EventTimingEnum.kAfter })
                OnCloseDocument?.Invoke(document, document.FullFileName, timing, new NameValueMap(), out _);
        }

        public void RaiseOnApplicationOptionChange(EventTimingEnum timing) =>
            OnApplicationOptionChange?.Invoke(timing, new NameValueMap(), out _);

        public void RaiseOnUndoOpenDocument(_Document document) =>
            OnUndoOpenDocument?.Invoke(document, EventTimingEnum.kAfter, new NameValueMap(), out _);
    }

    public partial class Documents
    {
        /// <summary>
        /// Makes the document the active one, unless an add-in cancels the switch; the environment
        /// of its kind becomes the active one.
        /// </summary>
        public void Activate(Document document)
        {
            var events = (ApplicationEvents)Application.ApplicationEvents;
            if (Active != null && Active != document && events.RaiseOnDeactivateDocument(Active))
                return;
            Active = document;
            var environment = document is AssemblyDocument ? "AMxAssemblyEnvironment" : "PMxPartEnvironment";
            ((UserInterfaceManager)Application.UserInterfaceManager).ActivateEnvironment(environment);
            events.RaiseOnActivateDocument(document);
        }

        public _Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true)
        {
            var document = DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                ? (Document)new AssemblyDocument(this)
                : new PartDocument(this);
            documents.Add(document);
            if (CreateVisible)
                document.Activate();
            return document;
        }

        public void CloseAll(bool UnreferencedOnly = false)
        {
            foreach (var document in documents.ToList())
                document.Close(true);
        }

        internal void Close(Document document)
        {
            ((ApplicationEvents)Application.ApplicationEvents).RaiseOnCloseDocument(document);
            documents.Remove(document);
            if (Active == document)
                Active = documents.LastOrDefault();
        }
    }

    public partial class Document
    {
        private readonly HighlightSets highlightSets = new HighlightSets();
        private bool open = true;

        /// <summary>The document of the kind its extension names, not yet read from its file.</summary>
        public static Document Create(Documents documents, string fullFileName)
        {
            var document = Path.GetExtension(fullFileName).Equals(".iam", StringComparison.OrdinalIgnoreCase)
                ? (Document)new AssemblyDocument(documents)
                : new PartDocument(documents);
            document.FullFileName = fullFileName;
            return document;
        }

        public DocumentTypeEnum DocumentType => this is AssemblyDocument
            ? DocumentTypeEnum.kAssemblyDocumentObject
            : DocumentTypeEnum.kPartDocumentObject;

        public string FullDocumentName => FullFileName;
        public string DisplayName { get; set; }

        [JsonProperty]
        public bool IsModifiable { get; set; } = true;

        public bool Open => open;
        Inventor.DocumentFile Inventor.Document.File => new DocumentFile(FullFileName);
        public Inventor.BrowserPanes BrowserPanes { get; private set; }
        public Inventor.HighlightSets HighlightSets => highlightSets;
        public Inventor.SelectSet SelectSet { get; } = new SelectSet();
        public View View { get; private set; }
        public Inventor.Views Views => new Views(this);
        public CommandTypesEnum RecentChanges => 0;
        public Inventor.ReferenceKeyManager ReferenceKeyManager => new ReferenceKeyManager(this);
        public Inventor.DocumentDescriptorsEnumerator ReferencedDocumentDescriptors { get; } = new DocumentDescriptorsEnumerator();
        public Inventor.SoftwareVersion SoftwareVersionSaved => documents.Application.SoftwareVersion;

        internal ComponentDefinition Definition { get; set; }

        public void Save2(bool SaveDependents = true, object DocumentsToSave = null) => Save();

        public void Close(bool SkipSave = false)
        {
            documents.Close(this);
            open = false;
        }

        public void GetLocationFoundIn(out string LocationName, out LocationTypeEnum LocationType)
        {
            LocationName = "Workspace";
            LocationType = LocationTypeEnum.kWorkspaceLocation;
        }

        public void ReleaseReference()
        {
        }

        /// <summary>An object of the document by the name its reference key holds; null when there is none.</summary>
        internal object FindByKey(string key)
        {
            var parts = key.Split(new[] { ':' }, 2);
            var definition = Definition;
            switch (parts[0])
            {
                case "Occurrence": return (definition as AssemblyComponentDefinition)?.AllOccurrences.FirstOrDefault(o => o.Name == parts[1]);
                case "ModelState": return definition.ModelStateList.FirstOrDefault(m => m.Name == parts[1]);
                case "DesignView": return definition.Representations.DesignViews.FirstOrDefault(v => v.Name == parts[1]);
                case "PositionalRep": return definition.Representations.PositionalReps.FirstOrDefault(p => p.Name == parts[1]);
                default: return null;
            }
        }

        protected void Init(ComponentDefinition definition, string modelPane)
        {
            Definition = definition;
            BrowserPanes = new BrowserPanes(modelPane);
            View = new View(this);
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class PartDocument : Document, Inventor.PartDocument
    {
        [JsonProperty(nameof(ComponentDefinition))]
        private readonly PartComponentDefinition definition = new PartComponentDefinition();

        public PartDocument(Documents documents) : base(documents) => Init(definition, "PmDefault");

        public Inventor.PartComponentDefinition ComponentDefinition => definition;

        /// <summary>Saves a copy under another name; the stand-in writes its JSON there.</summary>
        public void SaveAsWithOptions(string FileName, Inventor.NameValueMap Options) =>
            System.IO.File.WriteAllText(FileName, JsonConvert.SerializeObject(this, Documents.JsonSettings));

        public void Update2(bool AcceptErrorsAndContinue = false)
        {
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class AssemblyDocument : Document, Inventor.AssemblyDocument
    {
        [JsonProperty(nameof(ComponentDefinition))]
        private readonly AssemblyComponentDefinition definition = new AssemblyComponentDefinition();

        public AssemblyDocument(Documents documents) : base(documents) => Init(definition, "AmBrowserArrangement");

        public Inventor.AssemblyComponentDefinition ComponentDefinition => definition;
        public bool IsEmbeddedDocument => false;
        public Inventor.DocumentsEnumerator ReferencedDocuments { get; } = new DocumentsEnumerator();
    }

    public partial class DocumentFile : Inventor.DocumentFile
    {
        public DocumentFile(string fullFileName) => FullFileName = fullFileName;

        public string FullFileName { get; }

        /// <summary>The empty id of a document never saved; otherwise one made from its file's time.</summary>
        public string DatabaseRevisionId => System.IO.File.Exists(FullFileName)
            ? new Guid(BitConverter.GetBytes(System.IO.File.GetLastWriteTimeUtc(FullFileName).Ticks).Concat(new byte[8]).ToArray()).ToString("B")
            : Guid.Empty.ToString("B");
    }

    public partial class DocumentsEnumerator : ObjectsEnumerator, Inventor.DocumentsEnumerator
    {
        public DocumentsEnumerator() : base(new object[0])
        {
        }
    }

    public partial class DocumentDescriptorsEnumerator : ObjectsEnumerator, Inventor.DocumentDescriptorsEnumerator
    {
        public DocumentDescriptorsEnumerator() : base(new object[0])
        {
        }
    }

    public partial class View : Inventor.View
    {
        public View(Document document) => Document = document;

        public _Document Document { get; }
    }

    /// <summary>A document has one view while it is open.</summary>
    public partial class Views : ObjectsEnumerator, Inventor.Views
    {
        public Views(Document document) : base(document.Open ? new object[] { document.View } : new object[0])
        {
        }
    }

    public partial class SelectSet : ObjectsEnumerator, Inventor.SelectSet
    {
        public SelectSet() : base(new object[0])
        {
        }

        public void Select(object Entity) => Add(Entity);

        public void Clear() => ClearItems();
    }

    public partial class HighlightSets : ObjectsEnumerator, Inventor.HighlightSets
    {
        public HighlightSets() : base(new object[0])
        {
        }

        public Inventor.HighlightSet Add()
        {
            var set = new HighlightSet(this);
            Add((object)set);
            return set;
        }

        internal void Remove(HighlightSet set) => RemoveItem(set);
    }

    /// <summary>Objects shown highlighted in one colour.</summary>
    public partial class HighlightSet : Inventor.HighlightSet
    {
        private readonly HighlightSets parent;

        public HighlightSet(HighlightSets parent) => this.parent = parent;

        public List<object> Items { get; } = new List<object>();
        public Inventor.Color Color { get; set; }

        public void AddItem(object Item) => Items.Add(Item);

        public void AddMultipleItems(Inventor.ObjectCollection Items) => this.Items.AddRange(Items.Cast<object>());

        public void Clear() => Items.Clear();

        public void Delete() => parent.Remove(this);
    }

    /// <summary>A key holds "Kind:Name" of the object it stands for, e.g. "Occurrence:Bracket:1".</summary>
    public partial class ReferenceKeyManager : Inventor.ReferenceKeyManager
    {
        private static int contexts;
        private readonly Document document;

        public ReferenceKeyManager(Document document) => this.document = document;

        public int CreateKeyContext() => ++contexts;

        public void GetReferenceKey(object Object, ref byte[] ReferenceKey, int KeyContext = 0)
        {
            var key = Object switch
            {
                ComponentOccurrence occurrence => "Occurrence:" + occurrence.Name,
                ModelState modelState => "ModelState:" + modelState.Name,
                DesignViewRepresentation designView => "DesignView:" + designView.Name,
                PositionalRepresentation positionalRep => "PositionalRep:" + positionalRep.Name,
                _ => throw new ArgumentException("The object has no reference key."),
            };
            ReferenceKey = Encoding.UTF8.GetBytes(key);
        }

        public string KeyToString(byte[] ReferenceKey) => Convert.ToBase64String(ReferenceKey);

        public void StringToKey(string ReferenceKeyString, ref byte[] ReferenceKey) =>
            ReferenceKey = Convert.FromBase64String(ReferenceKeyString);

        /// <summary>Throws when the key's object is gone, as the host does.</summary>
        public object BindKeyToObject(ref byte[] ReferenceKey, int KeyContext, out object MatchType)
        {
            MatchType = null;
            return document.FindByKey(Encoding.UTF8.GetString(ReferenceKey))
                ?? throw new ArgumentException("The reference key binds to no object.");
        }
    }
}
