// Stand-in for the CAD host: its add-ins as far as part 001 needs them, that is the STEP
// translator, which saves a copy of a document as a STEP file (ISO 10303-21). The in-memory
// documents have no geometry, so the file holds the header that the options fill (description,
// author, organization, authorization, the schema of the application protocol) and an empty
// data section.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Inventor.InMemory
{
    public partial class ApplicationAddIns : Inventor.ApplicationAddIns
    {
        private readonly List<ApplicationAddIn> addIns = new List<ApplicationAddIn> { new StepTranslatorAddIn(), new PdfTranslatorAddIn() };

        public Inventor.ApplicationAddIn this[string ClientId] =>
            addIns.FirstOrDefault(addIn => addIn.ClientId == ClientId)
            ?? throw new ArgumentException($"No add-in has the client id '{ClientId}'.");

        public IEnumerator GetEnumerator() => addIns.GetEnumerator();
    }

    public abstract partial class ApplicationAddIn : Inventor.ApplicationAddIn
    {
        public abstract string ClientId { get; }
    }

    public partial class StepTranslatorAddIn : ApplicationAddIn, Inventor.TranslatorAddIn
    {
        /// <summary>The schema of each application protocol that the translator writes.</summary>
        private static readonly Dictionary<int, string> Schemas = new Dictionary<int, string>
        {
            [2] = "CONFIG_CONTROL_DESIGN",
            [3] = "AUTOMOTIVE_DESIGN",
            [5] = "AP242_MANAGED_MODEL_BASED_3D_ENGINEERING_MIM_LF",
        };

        public override string ClientId => "{90AF7F40-0C01-11D5-8E83-0010B541CD80}";

        /// <summary>Writes the document as STEP to the medium's file; options that are left out take their defaults.</summary>
        public void SaveCopyAs(object SourceObject, Inventor.TranslationContext Context, Inventor.NameValueMap Options, Inventor.DataMedium TargetData)
        {
            var options = (NameValueMap)Options;
            var protocol = Convert.ToInt32(options.ValueOr("ApplicationProtocolType", 3), CultureInfo.InvariantCulture);
            if (!Schemas.TryGetValue(protocol, out var schema))
                throw new ArgumentException($"The STEP translator writes no application protocol {protocol}.");
            File.WriteAllLines(TargetData.FileName, new[]
            {
                "ISO-10303-21;",
                "HEADER;",
                $"FILE_DESCRIPTION(({Text(options.ValueOr("Description", ""))}),'2;1');",
                $"FILE_NAME({Text(Path.GetFileName(((_Document)SourceObject).FullFileName))},{Text(DateTime.Now.ToString("s", CultureInfo.InvariantCulture))}," +
                $"({Text(options.ValueOr("Author", ""))}),({Text(options.ValueOr("Organization", ""))}),'CAD host stand-in','CAD host stand-in',{Text(options.ValueOr("Authorization", ""))});",
                $"FILE_SCHEMA(('{schema}'));",
                "ENDSEC;",
                "DATA;",
                "ENDSEC;",
                "END-ISO-10303-21;",
            });
        }

        private static string Text(object value) => "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
    }

    public partial class NameValueMap
    {
        public bool Contains(string name) => entries.Any(entry => entry.Key == name);

        /// <summary>The value of that name; the default when the map holds none.</summary>
        internal object ValueOr(string name, object defaultValue) => Contains(name) ? this[name] : defaultValue;
    }

    public partial class TranslationContext : Inventor.TranslationContext
    {
        public IOMechanismEnum Type { get; set; }
    }

    public partial class DataMedium : Inventor.DataMedium
    {
        public string FileName { get; set; }
    }

    public partial class TransientObjects
    {
        public Inventor.TranslationContext CreateTranslationContext() => new TranslationContext();

        public Inventor.DataMedium CreateDataMedium() => new DataMedium();
    }
}
