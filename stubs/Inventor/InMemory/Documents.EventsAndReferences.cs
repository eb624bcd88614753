// Stand-in for the CAD host: the documents as part 006 (MFGInterop) uses them, on the kinds of
// DocumentKinds.cs. A document's JSON may say whether it can be changed ("IsModifiable") and hold
// its positional representations beside its design views, e.g.
//   "PositionalRepresentations": [ { "Name": "[Primary]" }, { "Name": "Open" } ]
// (the first is the active one). The selection and the highlight sets live in memory only.
// Reference keys name the object they stand for. The application's events are raised as the host
// raises them: activating a document switches to the environment of its kind.
using System;
using System.Collections.Generic;
using System.Linq;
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
        public event ApplicationEventsSink_OnQuitApplicationEventHandler OnQuitApplication;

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

        /// <summary>Returns whether an add-in cancelled the close; before a close that goes on, its views are told too.</summary>
        public bool RaiseOnCloseDocument(_Document document, EventTimingEnum timing)
        {
            var handlingCode = HandlingCodeEnum.kEventNotHandled;
            OnCloseDocument?.Invoke(document, document.FullFileName, timing, new NameValueMap(), out handlingCode);
            if (timing == EventTimingEnum.kBefore && handlingCode != HandlingCodeEnum.kEventCanceled)
                foreach (var view in ((Document)document).OpenViews)
                    OnCloseView?.Invoke(view, EventTimingEnum.kBefore, new NameValueMap(), out _);
            return handlingCode == HandlingCodeEnum.kEventCanceled;
        }

        /// <summary>Returns whether an add-in cancelled the quit.</summary>
        public bool RaiseOnQuitApplication()
        {
            var handlingCode = HandlingCodeEnum.kEventNotHandled;
            OnQuitApplication?.Invoke(EventTimingEnum.kBefore, new NameValueMap(), out handlingCode);
            return handlingCode == HandlingCodeEnum.kEventCanceled;
        }

        public void RaiseOnApplicationOptionChange(EventTimingEnum timing) =>
            OnApplicationOptionChange?.Invoke(timing, new NameValueMap(), out _);
    }

    public partial class Documents
    {
        /// <summary>
        /// Makes the document the active one, unless an add-in cancels the switch; the environment
        /// of a part or an assembly becomes the active one.
        /// </summary>
        public void Activate(Document document)
        {
            var events = (ApplicationEvents)Application.ApplicationEvents;
            if (Active != null && Active != document && events.RaiseOnDeactivateDocument(Active))
                return;
            Active = document;
            var environment = document is AssemblyDocument ? "AMxAssemblyEnvironment" : document is PartDocument ? "PMxPartEnvironment" : null;
            if (environment != null)
                ((UserInterfaceManager)Application.UserInterfaceManager).ActivateEnvironment(environment);
            events.RaiseOnActivateDocument(document);
        }

        /// <summary>A new part or assembly, not yet saved; a visible one gets a view and becomes the active one.</summary>
        public _Document Add(DocumentTypeEnum DocumentType, string TemplateFileName = "", bool CreateVisible = true)
        {
            var document = DocumentType == DocumentTypeEnum.kAssemblyDocumentObject
                ? (Document)new AssemblyDocument(this)
                : new PartDocument(this);
            AddOpen(document, CreateVisible);
            return document;
        }
    }

    public partial class Document
    {
        private readonly HighlightSets highlightSets = new HighlightSets();

        [JsonProperty(nameof(PositionalRepresentations), ObjectCreationHandling = ObjectCreationHandling.Replace)]
        private List<PositionalRepresentation> positionalRepresentations = new List<PositionalRepresentation> { new PositionalRepresentation { Name = "[Primary]" } };

        public string FullDocumentName => FullFileName;
        public string DisplayName { get; set; }

        [JsonProperty]
        public bool IsModifiable { get; set; } = true;

        public bool Open => Documents.Cast<Document>().Contains(this);
        Inventor.DocumentFile Inventor.Document.File => new DocumentFile(FullFileName);
        public Inventor.HighlightSets HighlightSets => highlightSets;
        public CommandTypesEnum RecentChanges => 0;
        public Inventor.ReferenceKeyManager ReferenceKeyManager => new ReferenceKeyManager(this);
        public Inventor.DocumentDescriptorsEnumerator ReferencedDocumentDescriptors { get; } = new DocumentDescriptorsEnumerator();
        public Inventor.SoftwareVersion SoftwareVersionSaved => documents.Application.SoftwareVersion;

        public void Save2(bool SaveDependents = true, object DocumentsToSave = null) => Save();

        /// <summary>
        /// A document in the desktop sync's workspace (setting DESKTOP_CONNECTOR_FOLDER, by default DC
        /// in the home folder) is found there, any other in the project's workspace.
        /// </summary>
        public void GetLocationFoundIn(out string LocationName, out LocationTypeEnum LocationType)
        {
            var sync = System.Environment.GetEnvironmentVariable("DESKTOP_CONNECTOR_FOLDER");
            sync = System.IO.Path.GetFullPath(string.IsNullOrEmpty(sync) ? System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "DC") : sync);
            var synced = FullFileName?.StartsWith(sync + System.IO.Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) == true;
            LocationName = synced ? "Desktop Connector" : "Workspace";
            LocationType = synced ? LocationTypeEnum.kDesktopConnectorDocumentLocation : LocationTypeEnum.kWorkspaceLocation;
        }

        public void ReleaseReference()
        {
        }

        /// <summary>An object of the document by the name its reference key holds; null when there is none.</summary>
        internal object FindByKey(string key)
        {
            var parts = key.Split(new[] { ':' }, 2);
            switch (parts[0])
            {
                case "Occurrence": return (this as AssemblyDocument)?.ComponentDefinition.AllOccurrences.FirstOrDefault(o => o.Name == parts[1]);
                case "ModelState": return ModelDefinition?.ModelStateList.FirstOrDefault(m => m.Name == parts[1]);
                case "DesignView": return designViewRepresentations.FirstOrDefault(v => v.Name == parts[1]);
                case "PositionalRep": return positionalRepresentations.FirstOrDefault(p => p.Name == parts[1]);
                default: return null;
            }
        }

        /// <summary>The definition of a part or an assembly; none for other documents.</summary>
        internal ModelComponentDefinition ModelDefinition =>
            (this as PartDocument)?.ComponentDefinition ?? (ModelComponentDefinition)(this as AssemblyDocument)?.ComponentDefinition;
    }

    public partial class PartDocument
    {
        /// <summary>Saves the document under another name, which becomes its own; the stand-in writes its JSON there.</summary>
        public void SaveAsWithOptions(string FileName, Inventor.NameValueMap Options)
        {
            FullFileName = System.IO.Path.GetFullPath(FileName);
            Save();
        }
    }

    /// <summary>An assembly references the documents its occurrences place (opened invisibly if need be).</summary>
    public partial class AssemblyDocument
    {
        public bool IsEmbeddedDocument => false;
        public Inventor.DocumentsEnumerator ReferencedDocuments => new DocumentsEnumerator(
            ComponentDefinition.AllOccurrences.Where(o => o.File != null).Select(o => o.ComponentDocument).Where(d => d != null).Distinct());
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

    public partial class DocumentDescriptorsEnumerator : ObjectsEnumerator, Inventor.DocumentDescriptorsEnumerator
    {
    }

    public partial class Views
    {
        public int Count => views.Count;
    }

    /// <summary>Read as the host's object lists are, 1-based.</summary>
    public partial class SelectSet
    {
        public int Count => selected.Count;
        public object this[int Index] => selected[Index - 1];

        public void Select(object Entity)
        {
            if (!selected.Contains(Entity))
                selected.Add(Entity);
        }
    }

    public partial class HighlightSets : ObjectsEnumerator, Inventor.HighlightSets
    {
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
