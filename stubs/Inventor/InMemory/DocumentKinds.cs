// Stand-in for the CAD host: the kinds of document, by the file's extension (.ipt part, .iam
// assembly, .idw drawing; any other file, such as .dwg or .ipn, is a document of no kind), and what
// part 007 asks of every document: its views (a document opened visibly has one, and is then one of
// the visible documents), each with a camera that saves a picture of the view (the in-memory
// documents have no geometry: the picture shows the background), the selection, the model browser
// (it keeps no nodes of objects; its folders: AttributesAndBrowserFolders.cs), the materials and appearances
// that a part or an assembly holds, and the document's state as a transaction keeps it (its JSON).
// Materials and appearances are JSON sections of the document file, e.g.
//   "MaterialAssets": [ { "DisplayName": "Steel", "CategoryName": "Metal" } ],
//   "AppearanceAssets": [ { "DisplayName": "Red", "CategoryName": "Paint", "Description": "Glossy" } ]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Inventor.InMemory
{
    public partial class Document
    {
        private readonly List<View> views = new List<View>();
        private readonly SelectSet selectSet = new SelectSet();

        [JsonProperty(nameof(MaterialAssets))]
        private readonly List<Asset> materialAssets = new List<Asset>();

        [JsonProperty(nameof(AppearanceAssets))]
        private readonly List<Asset> appearanceAssets = new List<Asset>();

        /// <summary>A document of the kind that the file's extension gives.</summary>
        internal static Document Create(Documents documents, string fullFileName)
        {
            Document document;
            switch (Path.GetExtension(fullFileName).ToLowerInvariant())
            {
                case ".ipt": document = new PartDocument(documents); break;
                case ".iam": document = new AssemblyDocument(documents); break;
                case ".idw": document = new DrawingDocument(documents); break;
                default: document = new Document(documents); break;
            }
            document.FullFileName = fullFileName;
            return document;
        }

        internal Documents Documents => documents;
        internal IEnumerable<View> OpenViews => views;

        public Inventor.Views Views => new Views(this, views);
        public Inventor.SelectSet SelectSet => selectSet;
        public Inventor.BrowserPanes BrowserPanes { get; } = new BrowserPanes();
        public Inventor.Assets MaterialAssets => new Assets(materialAssets, AssetTypeEnum.kAssetTypeMaterial);
        public Inventor.Assets AppearanceAssets => new Assets(appearanceAssets, AssetTypeEnum.kAssetTypeAppearance);

        /// <summary>What the document holds (its JSON), as a transaction keeps it.</summary>
        internal JObject Snapshot() => JObject.FromObject(this, JsonSerializer.Create(Documents.JsonSettings));

        /// <summary>Puts back what the document held when the snapshot was taken.</summary>
        internal void Restore(JObject snapshot)
        {
            AddInData = new JObject();
            var settings = new JsonSerializerSettings(Documents.JsonSettings) { ObjectCreationHandling = ObjectCreationHandling.Replace };
            using (var reader = snapshot.CreateReader())
                JsonSerializer.Create(settings).Populate(reader, this);
            Dirty = true;
        }
    }

    public partial class PartDocument
    {
        public PartDocument(Documents documents) : base(documents) => componentDefinition.Owner = this;

        // the part's own definition, also for callers that reach it late-bound
        public new PartComponentDefinition ComponentDefinition => componentDefinition;
    }

    /// <summary>What the definitions of a part and of an assembly have alike.</summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract partial class ModelComponentDefinition : Inventor.ComponentDefinition
    {
        internal Document Owner { get; set; }
    }

    public partial class Document
    {
        /// <summary>
        /// The representations of the document's definition: the design views (see
        /// PropertySetsAndDesignViews.cs) and the positional representations (see Representations.cs).
        /// </summary>
        internal RepresentationsManager DesignViews =>
            new RepresentationsManager(new DesignViewRepresentations(designViewRepresentations)) { Positional = positionalRepresentations };
    }

    public partial class Views : Inventor.Views
    {
        private readonly Document document;
        private readonly List<View> views;

        public Views(Document document, List<View> views)
        {
            this.document = document;
            this.views = views;
        }

        /// <summary>Opens a new view of the document; the application's list of views takes none.</summary>
        public Inventor.View Add()
        {
            if (document == null)
                throw new InvalidOperationException("A view is added to a document's views.");
            var view = new View(document);
            views.Add(view);
            return view;
        }

        public IEnumerator GetEnumerator() => views.ToList().GetEnumerator();
    }

    public partial class View : Inventor.View
    {
        public View(Document document)
        {
            Document = document;
            Camera = new Camera();
        }

        public _Document Document { get; }
        public Inventor.Camera Camera { get; }

        public void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, Inventor.NameValueMap Options) =>
            Camera.SaveAsBitmapWithOptions(FullFileName, Width, Height, Options);
    }

    public partial class Camera : Inventor.Camera
    {
        /// <summary>
        /// Saves the picture that the camera sees, in the format of the file's extension: its
        /// background, transparent, plain (TopBackgroundColor, white by default) or a gradient from
        /// TopBackgroundColor down to BottomBackgroundColor.
        /// </summary>
        public void SaveAsBitmapWithOptions(string FullFileName, int Width, int Height, Inventor.NameValueMap Options)
        {
            var options = (NameValueMap)Options ?? new NameValueMap();
            System.Drawing.Color Option(string name, System.Drawing.Color defaultColor) => options.ValueOr(name, null) is Inventor.Color color
                ? System.Drawing.Color.FromArgb(color.Red, color.Green, color.Blue) : defaultColor;
            var top = Option("TopBackgroundColor", System.Drawing.Color.White);
            var bottom = Option("BottomBackgroundColor", top);
            using (var bitmap = new Bitmap(Width, Height, PixelFormat.Format32bppArgb))
            using (var graphics = Graphics.FromImage(bitmap))
            {
                if ((bool)options.ValueOr("TransparentBackground", false))
                    graphics.Clear(System.Drawing.Color.Transparent);
                else
                    using (var brush = new LinearGradientBrush(new Rectangle(0, 0, Width, Height), top, bottom, LinearGradientMode.Vertical))
                        graphics.FillRectangle(brush, 0, 0, Width, Height);
                bitmap.Save(FullFileName, Format(Path.GetExtension(FullFileName)));
            }
        }

        private static ImageFormat Format(string extension)
        {
            switch (extension.ToLowerInvariant())
            {
                case ".bmp": return ImageFormat.Bmp;
                case ".jpg":
                case ".jpeg": return ImageFormat.Jpeg;
                case ".tif":
                case ".tiff": return ImageFormat.Tiff;
                case ".gif": return ImageFormat.Gif;
                default: return ImageFormat.Png;
            }
        }
    }

    public partial class SelectSet : Inventor.SelectSet
    {
        private readonly List<object> selected = new List<object>();

        public void SelectMultiple(Inventor.ObjectCollection Entities)
        {
            foreach (var entity in Entities)
                Select(entity);
        }

        public void Clear() => selected.Clear();

        /// <summary>Unselects the object; one that is not selected fails.</summary>
        public void Remove(object Entity)
        {
            if (!selected.Remove(Entity))
                throw new ArgumentException("The object is not selected.");
        }

        public IEnumerator GetEnumerator() => selected.ToList().GetEnumerator();
    }

    public partial class BrowserPanes : Inventor.BrowserPanes
    {
        private readonly BrowserPane model = new BrowserPane();

        /// <summary>The model browser, the one pane of the in-memory documents, by its name or its internal names.</summary>
        public Inventor.BrowserPane this[object Index] =>
            new[] { "Model", "PmDefault", "AmBrowserArrangement" }.Contains((string)Index)
                ? model : throw new ArgumentException($"The document has no browser pane '{Index}'.");
    }

    public partial class BrowserPane : Inventor.BrowserPane
    {
        public void Activate()
        {
        }

        public Inventor.BrowserNode GetBrowserNodeFromObject(object Object) =>
            throw new NotSupportedException("The in-memory model browser keeps no nodes of objects.");
    }

    /// <summary>The units of a document's values; the JSON section "UnitsOfMeasure" holds each of them.</summary>
    public partial class UnitsOfMeasure
    {
        public UnitsTypeEnum AngleUnits { get; set; } = UnitsTypeEnum.kDegreeAngleUnits;
        public UnitsTypeEnum MassUnits { get; set; } = UnitsTypeEnum.kKilogramMassUnits;
        public UnitsTypeEnum TimeUnits { get; set; } = UnitsTypeEnum.kSecondTimeUnits;
    }

    public partial class Application
    {
        public Inventor.Views Views => new Views(null, ((Documents)Documents).Cast<Document>().SelectMany(document => document.OpenViews).ToList());
    }

    public partial class Documents
    {
        public Inventor.DocumentsEnumerator VisibleDocuments => new DocumentsEnumerator(documents.Where(document => document.OpenViews.Any()));
    }
}
