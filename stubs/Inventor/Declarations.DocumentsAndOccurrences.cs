// Stand-in for the CAD host's API: the documents, browser, attributes, representations,
// occurrences and derived parts that part 006 (MFGInterop) calls. Enum values are plain.
using System;
using System.Collections;

namespace Inventor
{
    /// <summary>
    /// The enums in this file take the compiler's default numbering from zero, unlike the host's,
    /// whose members carry their own fixed values. Compare members by name, never by a number saved
    /// under this build.
    /// </summary>
    public enum LocationTypeEnum
    {
        kUnknownLocation,
        kWorkspaceLocation,
        kDesktopConnectorDocumentLocation,
    }

    public partial interface Document
    {
        string FullDocumentName { get; }
        string DisplayName { get; set; }
        bool IsModifiable { get; }
        bool Open { get; }
        DocumentFile File { get; }
        HighlightSets HighlightSets { get; }
        CommandTypesEnum RecentChanges { get; }
        ReferenceKeyManager ReferenceKeyManager { get; }
        DocumentDescriptorsEnumerator ReferencedDocumentDescriptors { get; }
        SoftwareVersion SoftwareVersionSaved { get; }
        void Save2(bool SaveDependents = true, object DocumentsToSave = null);
        void GetLocationFoundIn(out string LocationName, out LocationTypeEnum LocationType);
        void ReleaseReference();
    }

    /// <summary>The host names this type File; here it is DocumentFile, so that it hides no System.IO.File.</summary>
    public partial interface DocumentFile
    {
        string FullFileName { get; }
        string DatabaseRevisionId { get; }
    }

    public partial interface _AssemblyDocument : AssemblyDocument { }

    public partial interface AssemblyDocument
    {
        bool IsEmbeddedDocument { get; }
        DocumentsEnumerator ReferencedDocuments { get; }
    }

    public partial interface PartDocument
    {
        void SaveAsWithOptions(string FileName, NameValueMap Options);
    }

    public partial interface DocumentDescriptor
    {
        bool ReferenceMissing { get; }
        bool ReferenceSuppressed { get; }
        _Document ReferencedDocument { get; }
    }

    public partial interface DocumentDescriptorsEnumerator : IEnumerable
    {
        int Count { get; }
    }

    public partial interface ReferenceKeyManager
    {
        int CreateKeyContext();
        void GetReferenceKey(object Object, ref byte[] ReferenceKey, int KeyContext = 0);
        string KeyToString(byte[] ReferenceKey);
        void StringToKey(string ReferenceKeyString, ref byte[] ReferenceKey);
        object BindKeyToObject(ref byte[] ReferenceKey, int KeyContext, out object MatchType);
    }

    public partial interface SelectSet
    {
        int Count { get; }
        object this[int Index] { get; }
        void Select(object Entity);
    }

    public partial interface HighlightSets : IEnumerable
    {
        int Count { get; }
        HighlightSet Add();
    }

    public partial interface HighlightSet
    {
        Color Color { get; set; }
        void AddMultipleItems(ObjectCollection Items);
        void Clear();
        void Delete();
    }

    // ---- browser ----

    public partial interface BrowserPanes : IEnumerable
    {
        ClientNodeResources ClientNodeResources { get; }
    }

    public partial interface BrowserPane
    {
        BrowserNode TopNode { get; }
        BrowserFolder AddBrowserFolder(string Name, object BrowserNodesToAdd = null);
        void Reorder(BrowserNode TargetNode, bool Before, object Nodes, object Options = null);
    }

    public partial interface ClientNodeResources : IEnumerable
    {
        /// <summary>Throws ArgumentException when the client holds no resource of that id.</summary>
        ClientNodeResource ItemById(string ClientId, int ResourceId);
        ClientNodeResource AddNodeResource(string ClientId, int ResourceId, object Icon);
    }

    public partial interface ClientNodeResource
    {
        string ClientId { get; }
        int Id { get; }
    }

    public partial interface BrowserNode
    {
        BrowserNodesEnumerator BrowserNodes { get; }
        BrowserFoldersEnumerator BrowserFolders { get; }
        BrowserNodeDefinition BrowserNodeDefinition { get; }
    }

    public partial interface BrowserNodesEnumerator : IEnumerable
    {
        int Count { get; }
        BrowserNode this[int Index] { get; }
    }

    public partial interface BrowserFoldersEnumerator : IEnumerable
    {
        int Count { get; }
        BrowserFolder this[int Index] { get; }
    }

    public partial interface BrowserNodeDefinition
    {
        string Label { get; set; }
    }

    public partial interface NativeBrowserNodeDefinition : BrowserNodeDefinition
    {
        string ToolTipText { get; set; }
        ClientNodeResource OverrideIcon { get; set; }
        ClientNodeResource OverrideExpandedIcon { get; set; }
    }

    public enum BrowserFolderDisplayTypeEnum
    {
        kDefaultDisplay,
        kFlashingDisplayWhileExecuting,
    }

    public partial interface BrowserFolder
    {
        string Name { get; set; }
        string InternalName { get; }
        BrowserNode BrowserNode { get; }
        object Parent { get; }
        bool AllowAddRemove { get; set; }
        bool AllowDelete { get; set; }
        bool AllowRename { get; set; }
        bool AllowReorder { get; set; }
        BrowserFolderDisplayTypeEnum DisplayType { get; set; }
        void Add(BrowserNode BrowserNode, object TargetNode = null, bool Before = false);
        void Delete(bool DeleteNodes = false);
    }

    // ---- attributes ----

    public enum ValueTypeEnum
    {
        kIntegerType,
        kDoubleType,
        kStringType,
        kByteArrayType,
    }

    public partial interface AttributeSets : IEnumerable
    {
        int Count { get; }
        AttributeSet Add(string AttributeSetName, bool CopyWithOwner = false);
    }

    public partial interface AttributeSet : IEnumerable
    {
        string Name { get; }
        int Count { get; }
        Attribute get_Item(string AttributeName);
        bool get_NameIsUsed(string AttributeName);
        Attribute Add(string AttributeName, ValueTypeEnum ValueType, object Value);
        void Delete();
    }

    public partial interface Attribute
    {
        string Name { get; }
        ValueTypeEnum ValueType { get; }
        object Value { get; set; }
    }

    // ---- component definitions, model states, representations ----

    public partial interface ComponentDefinition
    {
        AttributeSets AttributeSets { get; }
    }

    public partial interface AssemblyComponentDefinition
    {
        ImportedComponents ImportedComponents { get; }
    }

    public partial interface PartComponentDefinition
    {
        ReferenceComponents ReferenceComponents { get; }
    }

    public partial interface ModelStates
    {
        int Count { get; }
    }

    public partial interface DesignViewRepresentations
    {
        int Count { get; }
    }

    public partial interface PositionalRepresentation
    {
        bool Primary { get; }
    }

    public partial interface PositionalRepresentations
    {
        int Count { get; }
    }

    // ---- occurrences ----

    public partial interface ComponentOccurrences
    {
        int Count { get; }
        ComponentOccurrencesEnumerator AllLeafOccurrences { get; }
    }

    public partial interface ComponentOccurrencesEnumerator
    {
        int Count { get; }
        ComponentOccurrence this[int Index] { get; }
    }

    public partial interface ComponentOccurrence
    {
        bool Visible { get; }
        bool Suppressed { get; }
        bool Excluded { get; }
        bool Enabled { get; }
        DocumentDescriptor ReferencedDocumentDescriptor { get; }
        ComponentOccurrencesEnumerator OccurrencePath { get; }
        bool IsAssociativelyImported { get; }
        bool HasAssociativeImportedComponent { get; }
        object ImportedComponent { get; }
    }

    public partial interface OccurrencePattern
    {
        OccurrencePatternElements OccurrencePatternElements { get; }
        bool Visible { get; set; }
        AssocSuppressedEnum Suppressed { get; }
    }

    public partial interface OccurrencePatternElements : IEnumerable
    {
        int Count { get; }
        OccurrencePatternElement this[int Index] { get; }
    }

    public partial interface OccurrencePatternElement
    {
        ComponentOccurrencesEnumerator Occurrences { get; }
        bool Suppressed { get; set; }
    }

    // ---- imported and derived components ----

    public partial interface ImportedComponents : IEnumerable
    {
        int Count { get; }
        ImportedComponentDefinition CreateDataExchangeDefinition(string Urn, NameValueMap Options = null);
        ImportedComponent Add(ImportedComponentDefinition Definition);
    }

    public partial interface ImportedComponentDefinition { }

    public partial interface ImportedComponent { }

    public partial interface ImportedDataExchangeComponent : ImportedComponent
    {
        bool SuppressLinkToFile { get; set; }
        string Urn { get; }
        string VersionData { get; }
        void Update(NameValueMap Options = null);
    }

    public enum AssocSuppressedEnum
    {
        kNotSuppressed,
        kSuppressed,
    }

    public enum DerivedComponentStyleEnum
    {
        kDeriveAsSingleBodyWithSeams,
        kDeriveAsSingleBodyNoSeams,
        kDeriveAsMultipleBodies,
        kDeriveAsWorkSurface,
    }

    public enum DerivedComponentOptionEnum
    {
        kDerivedIncludeAll,
        kDerivedExcludeAll,
    }

    public partial interface ReferenceComponents
    {
        DerivedAssemblyComponents DerivedAssemblyComponents { get; }
    }

    public partial interface DerivedAssemblyComponents : IEnumerable
    {
        int Count { get; }
        DerivedAssemblyComponent this[int Index] { get; }
        DerivedAssemblyDefinition CreateDefinition(string FullDocumentName);
        DerivedAssemblyComponent Add(DerivedAssemblyDefinition Definition);
    }

    public partial interface DerivedAssemblyComponent
    {
        bool SuppressLinkToFile { get; set; }
        DocumentDescriptor ReferencedDocumentDescriptor { get; }
        DerivedAssemblyDefinition Definition { get; set; }
    }

    public partial interface DerivedAssemblyDefinition
    {
        DerivedComponentStyleEnum DeriveStyle { get; set; }
        DerivedComponentOptionEnum InclusionOption { get; set; }
        string ActiveModelState { get; set; }
        string ActiveDesignViewRepresentation { get; set; }
        string ActivePositionalRepresentation { get; set; }
        DerivedAssemblyOccurrences Occurrences { get; }
    }

    public partial interface DerivedAssemblyOccurrences : IEnumerable
    {
        int Count { get; }
        DerivedAssemblyOccurrence this[int Index] { get; }
    }

    public partial interface DerivedAssemblyOccurrence
    {
        DerivedComponentOptionEnum InclusionOption { get; set; }
        ComponentOccurrence ReferencedOccurrence { get; }
        DerivedAssemblyOccurrences SubOccurrences { get; }
    }
}
