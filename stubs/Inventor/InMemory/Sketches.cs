// Stand-in for the CAD host: what part 011 asks of it. A document's kind follows its file's
// extension (.ipt part, .iam assembly, .idw drawing; see DocumentKinds.cs). A part's sketches are read from and saved
// to its JSON file, e.g.
//   { "ComponentDefinition": { "Sketches": [ { "Name": "Sketch1" } ], "Sketches3D": [ { "Name": "3D Sketch1" } ] } }
// Editing a sketch makes it its document's edit object, which the application reports for the
// active document. The locale is English (United States); selection and sketch options are kept
// in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    public partial class Application
    {
        public int Locale => 1033;
        public object ActiveEditObject => ((Documents)Documents).Active?.ActiveEditObject;
        public Inventor.SketchOptions SketchOptions { get; } = new SketchOptions();
    }

    public partial class SketchOptions : Inventor.SketchOptions
    {
        public bool ParallelViewOnSketchCreationInPart { get; set; }
    }

    public partial class CommandManager
    {
        public object SelectedObject { get; private set; }

        public void DoSelect(object Object) => SelectedObject = Object;
    }

    public partial class Document
    {
        public object ActiveEditObject { get; internal set; }

        public DocumentTypeEnum DocumentType
        {
            get
            {
                switch (Path.GetExtension(FullFileName ?? "").ToLowerInvariant())
                {
                    case ".ipt": return DocumentTypeEnum.kPartDocumentObject;
                    case ".iam": return DocumentTypeEnum.kAssemblyDocumentObject;
                    case ".idw": return DocumentTypeEnum.kDrawingDocumentObject;
                    default: return DocumentTypeEnum.kUnknownDocumentObject;
                }
            }
        }

    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class PartDocument : Document, Inventor.PartDocument
    {
        [JsonProperty(nameof(ComponentDefinition))]
        private readonly PartComponentDefinition componentDefinition = new PartComponentDefinition();

        // through the part's interface: the sketches (part 001 reaches the design views late-bound)
        Inventor.PartComponentDefinition Inventor.PartDocument.ComponentDefinition => componentDefinition;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            componentDefinition.Owner = this;
            foreach (var sketch in componentDefinition.planarSketches.Cast<Sketch>().Concat(componentDefinition.sketches3D))
                sketch.Document = this;
        }
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class PartComponentDefinition : ModelComponentDefinition, Inventor.PartComponentDefinition
    {
        [JsonProperty("Sketches")]
        internal readonly List<PlanarSketch> planarSketches = new List<PlanarSketch>();

        [JsonProperty("Sketches3D")]
        internal readonly List<Sketch3D> sketches3D = new List<Sketch3D>();

        public Inventor.PlanarSketches Sketches => new PlanarSketchList(planarSketches);
        public Inventor.Sketches3D Sketches3D => new Sketch3DList(sketches3D);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class Sketch
    {
        [JsonProperty]
        public string Name { get; set; }

        internal Document Document { get; set; }

        public void Edit() => Document.ActiveEditObject = this;

        /// <summary>The sketch of this name; a name that no sketch has fails, as the host's lookup does.</summary>
        internal static T Find<T>(List<T> sketches, string name) where T : Sketch =>
            sketches.FirstOrDefault(sketch => sketch.Name == name) ?? throw new ArgumentException($"No sketch is named '{name}'.");
    }

    public partial class PlanarSketch : Sketch, Inventor.PlanarSketch
    {
    }

    public partial class Sketch3D : Sketch, Inventor.Sketch3D
    {
    }

    public partial class PlanarSketchList : Inventor.PlanarSketches
    {
        private readonly List<PlanarSketch> sketches;

        public PlanarSketchList(List<PlanarSketch> sketches) => this.sketches = sketches;

        public int Count => sketches.Count;
        public Inventor.PlanarSketch this[string Name] => Sketch.Find(sketches, Name);
    }

    public partial class Sketch3DList : Inventor.Sketches3D
    {
        private readonly List<Sketch3D> sketches;

        public Sketch3DList(List<Sketch3D> sketches) => this.sketches = sketches;

        public int Count => sketches.Count;
        public Inventor.Sketch3D this[string Name] => Sketch.Find(sketches, Name);
    }
}
