// Stand-in for the CAD host: its open documents. A document file is plain JSON of the stand-in's
// own, written by hand, e.g.
//   { "ModelStateName": "[Primary]", "UnitsOfMeasure": { "LengthUnits": "kMillimeterLengthUnits" } }
// Only members marked [JsonProperty] are read and written (enums by name), so a partial file of
// Document adds its own JSON section with a [JsonProperty] member.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Inventor.InMemory
{
    public partial class Documents : Inventor.Documents
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            Formatting = Formatting.Indented,
        };

        private readonly List<Document> documents = new List<Document>();

        public Documents(Application application) => Application = application;

        public Application Application { get; }
        public Document Active { get; internal set; }

        /// <summary>Reads the document from its JSON file; a visible one gets a view and becomes the active one.</summary>
        public _Document Open(string FullFileName, bool OpenVisible = true)
        {
            var document = Document.Create(this, Path.GetFullPath(FullFileName));
            JsonConvert.PopulateObject(File.ReadAllText(document.FullFileName), document, JsonSettings);
            AddOpen(document, OpenVisible);
            ((ApplicationEvents)Application.ApplicationEvents).RaiseOnOpenDocument(document);
            return document;
        }

        private void AddOpen(Document document, bool visible)
        {
            documents.Add(document);
            if (visible)
            {
                document.Views.Add();
                document.Activate();
            }
        }

        /// <summary>The open document of the file, or the file opened invisibly; null when the file is missing.</summary>
        internal Document FindOrOpen(string fullFileName) =>
            documents.FirstOrDefault(document => string.Equals(document.FullFileName, fullFileName, StringComparison.OrdinalIgnoreCase))
            ?? (File.Exists(fullFileName) ? (Document)Open(fullFileName, false) : null);

        public IEnumerator GetEnumerator() => documents.GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Document : _Document
    {
        private readonly Documents documents;

        public Document(Documents documents) => this.documents = documents;

        public ObjectTypeEnum Type => default;
        public string FullFileName { get; set; }
        public bool Dirty { get; set; }

        [JsonProperty]
        public string ModelStateName { get; set; } = "";

        [JsonProperty(nameof(UnitsOfMeasure))]
        private readonly UnitsOfMeasure unitsOfMeasure = new UnitsOfMeasure();

        public Inventor.UnitsOfMeasure UnitsOfMeasure => unitsOfMeasure;

        public void Activate() => documents.Activate(this);

        /// <summary>Writes the document back to its file as JSON.</summary>
        public void Save()
        {
            File.WriteAllText(FullFileName, JsonConvert.SerializeObject(this, Documents.JsonSettings));
            Dirty = false;
        }
    }

    public partial class UnitsOfMeasure : Inventor.UnitsOfMeasure
    {
        public UnitsTypeEnum LengthUnits { get; set; } = UnitsTypeEnum.kCentimeterLengthUnits;
    }
}
