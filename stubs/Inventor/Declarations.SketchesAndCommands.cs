// Stand-in for the CAD host's API: the members that part 011 (tutorials add-in) calls: the
// application's locale, sketch options and edit object, selecting and running commands, the kind
// of a document, and the planar and 3D sketches of a part.
namespace Inventor
{
    public partial interface Application
    {
        /// <summary>The language of the host's user interface, as a Windows locale id.</summary>
        int Locale { get; }
        object ActiveEditObject { get; }
        SketchOptions SketchOptions { get; }
    }

    public partial interface SketchOptions
    {
        bool ParallelViewOnSketchCreationInPart { get; set; }
    }

    public partial interface CommandManager
    {
        void DoSelect(object Object);
    }

    public partial interface ControlDefinition
    {
        void Execute();
    }

    public partial interface Document
    {
        DocumentTypeEnum DocumentType { get; }
    }

    public enum DocumentTypeEnum
    {
        kUnknownDocumentObject,
        kPartDocumentObject,
        kAssemblyDocumentObject,
        kDrawingDocumentObject,
        kPresentationDocumentObject,
    }

    public partial interface PartDocument : _Document
    {
        PartComponentDefinition ComponentDefinition { get; }
    }

    public partial interface PartComponentDefinition
    {
        PlanarSketches Sketches { get; }
        Sketches3D Sketches3D { get; }
    }

    public partial interface PlanarSketches
    {
        int Count { get; }
        PlanarSketch this[string Name] { get; }
    }

    public partial interface Sketches3D
    {
        int Count { get; }
        Sketch3D this[string Name] { get; }
    }

    public partial interface PlanarSketch
    {
        void Edit();
    }

    public partial interface Sketch3D
    {
        void Edit();
    }
}
