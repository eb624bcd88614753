// Stand-in for the CAD host: a drawing, its sheets and parameters, kept in its file's JSON, e.g.
//   { "Sheets": [ { "Name": "Sheet:1" }, { "Name": "Sheet:2", "ExcludeFromPrinting": true } ],
//     "Parameters": { "User": [ { "Name": "Scale", "Expression": "2", "Units": "ul" } ] } }
// and the two ways the host writes a PDF: the PDF translator add-in (any document; a drawing's
// options choose its sheets) and a drawing's print manager printing to a file. The in-memory
// documents have no geometry, so each page states the document, the sheet and the options.
// A sheet's name ends with its instance index (":2"), which naming the sheet keeps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace Inventor.InMemory
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class DrawingDocument : Document, Inventor.DrawingDocument
    {
        [JsonProperty(nameof(Sheets))]
        private readonly List<Sheet> sheets = new List<Sheet>();

        [JsonProperty(nameof(Parameters))]
        private readonly Parameters parameters = new Parameters();

        public DrawingDocument(Documents documents) : base(documents)
        {
        }

        public Inventor.Parameters Parameters => parameters;
        public Inventor.PrintManager PrintManager => new DrawingPrintManager(this);
        public Inventor.Sheets Sheets => new Sheets(sheets);
        public Inventor.Sheet ActiveSheet => sheets.FirstOrDefault(sheet => sheet.IsActive) ?? sheets.FirstOrDefault();

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var sheet in sheets)
                sheet.Owner = sheets;
        }

        /// <summary>One page for each sheet asked for, from 1-based first to last, printable ones only unless excluded ones are asked for too.</summary>
        internal IEnumerable<IEnumerable<string>> Pages(int first, int last, bool excludedToo, IEnumerable<string> options) =>
            sheets.Skip(first - 1).Take(last - first + 1).Where(sheet => excludedToo || !sheet.ExcludeFromPrinting)
                .Select(sheet => new[] { Path.GetFileName(FullFileName), sheet.Name }.Concat(options));

        /// <summary>The pages of all sheets, of those from first to last, or of the active sheet, as the range says.</summary>
        internal IEnumerable<IEnumerable<string>> Pages(PrintRangeEnum range, int first, int last, bool excludedToo, IEnumerable<string> options)
        {
            var active = sheets.IndexOf((Sheet)ActiveSheet) + 1;
            return range == PrintRangeEnum.kPrintAllSheets ? Pages(1, int.MaxValue, excludedToo, options)
                : range == PrintRangeEnum.kPrintSheetRange ? Pages(first, last, excludedToo, options)
                : Pages(active, active, true, options);
        }
    }

    public partial class Sheets : Inventor.Sheets
    {
        private readonly List<Sheet> sheets;

        public Sheets(List<Sheet> sheets) => this.sheets = sheets;

        public int Count => sheets.Count;

        /// <summary>A new last sheet, named "Sheet" unless a name is given, with the next instance index.</summary>
        public Inventor.Sheet Add(DrawingSheetSizeEnum SheetSize, PageOrientationTypeEnum Orientation, string SheetName = null, object Width = null, object Height = null)
        {
            var index = sheets.Select(other => int.TryParse(other.Name?.Substring(other.Name.LastIndexOf(':') + 1), out var taken) ? taken : 0)
                .DefaultIfEmpty(0).Max() + 1;
            var sheet = new Sheet { Name = $"{(string.IsNullOrEmpty(SheetName) ? "Sheet" : SheetName)}:{index}", Owner = sheets };
            sheets.Add(sheet);
            return sheet;
        }

        public IEnumerator GetEnumerator() => sheets.ToList().GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public partial class Sheet : Inventor.Sheet
    {
        private string name;

        /// <summary>
        /// The name with its instance index. A new name is taken without an index, or with the
        /// sheet's own, and keeps the index; one with another index or with any of
        /// &lt; &gt; " \ : ; ? * | , = ` fails.
        /// </summary>
        [JsonProperty]
        public string Name
        {
            get => name;
            set
            {
                var colon = name?.LastIndexOf(':') ?? -1;
                if (colon < 0)
                {
                    name = value;
                    return;
                }
                var index = name.Substring(colon);
                var baseName = value.EndsWith(index) ? value.Substring(0, value.Length - index.Length) : value;
                if (baseName.IndexOfAny("<>\"\\:;?*|,=`".ToCharArray()) >= 0)
                    throw new ArgumentException($"A sheet is not named '{value}'.");
                name = baseName + index;
            }
        }

        [JsonProperty]
        public bool ExcludeFromPrinting { get; set; }

        internal bool IsActive { get; private set; }
        internal List<Sheet> Owner { get; set; }

        public void Activate()
        {
            foreach (var sheet in Owner)
                sheet.IsActive = sheet == this;
        }

        public void Delete(bool RetainDependentViews = false) => Owner.Remove(this);
    }

    /// <summary>Prints a drawing's sheets to a PDF file.</summary>
    public partial class DrawingPrintManager : Inventor.DrawingPrintManager
    {
        private readonly DrawingDocument drawing;
        private int firstSheet = 1;
        private int lastSheet = int.MaxValue;

        public DrawingPrintManager(DrawingDocument drawing) => this.drawing = drawing;

        public bool AllColorsAsBlack { get; set; }
        public bool RemoveLineWeights { get; set; }
        public PrintRangeEnum PrintRange { get; set; } = PrintRangeEnum.kPrintAllSheets;
        public bool PrintExcludedSheets { get; set; }

        public void SetSheetRange(int FromSheet, int ToSheet)
        {
            firstSheet = FromSheet;
            lastSheet = ToSheet;
        }

        public void PrintToFile(string FileName) => Pdf.Write(FileName, drawing.Pages(PrintRange, firstSheet, lastSheet, PrintExcludedSheets,
            new[] { $"All colors as black: {AllColorsAsBlack}", $"Remove line weights: {RemoveLineWeights}" }));
    }

    /// <summary>The host's PDF translator: a drawing's sheets (by the Sheet_Range option), or one page for any other document.</summary>
    public partial class PdfTranslatorAddIn : ApplicationAddIn, Inventor.TranslatorAddIn
    {
        public override string ClientId => "{0AC6FD96-2F4D-42CE-8BE0-8AEA580399E4}";

        public void SaveCopyAs(object SourceObject, Inventor.TranslationContext Context, Inventor.NameValueMap Options, Inventor.DataMedium TargetData)
        {
            var options = (NameValueMap)Options;
            var optionLines = options.Names.Select(name => $"{name}: {Convert.ToString(options[name], CultureInfo.InvariantCulture)}").ToList();
            var document = (Document)SourceObject;
            if (!(document is DrawingDocument drawing))
            {
                Pdf.Write(TargetData.FileName, new[] { new[] { Path.GetFileName(document.FullFileName) }.Concat(optionLines) });
                return;
            }
            Pdf.Write(TargetData.FileName, drawing.Pages((PrintRangeEnum)options.ValueOr("Sheet_Range", PrintRangeEnum.kPrintCurrentSheet),
                Convert.ToInt32(options.ValueOr("Custom_Begin_Sheet", 1), CultureInfo.InvariantCulture),
                Convert.ToInt32(options.ValueOr("Custom_End_Sheet", int.MaxValue), CultureInfo.InvariantCulture), false, optionLines));
        }
    }

    public partial class NameValueMap
    {
        internal IEnumerable<string> Names => entries.Select(entry => entry.Key);
    }

    internal static class Pdf
    {
        /// <summary>A PDF 1.4 of one A4 page for each list of lines, in Helvetica; no page fails.</summary>
        public static void Write(string path, IEnumerable<IEnumerable<string>> pages)
        {
            var contents = pages.Select(lines =>
            {
                var content = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
                foreach (var line in lines)
                    content.Append('(').Append(line.Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)")).Append(") '\n");
                return content.Append("ET").ToString();
            }).ToList();
            if (contents.Count == 0)
                throw new ArgumentException("No sheet is printed.");
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", contents.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {contents.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
            };
            for (var i = 0; i < contents.Count; i++)
            {
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {5 + 2 * i} 0 R >>");
                objects.Add($"<< /Length {contents[i].Length} >>\nstream\n{contents[i]}\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            // one byte a character, so that the offsets above are byte offsets
            File.WriteAllBytes(path, Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString()));
        }
    }
}
