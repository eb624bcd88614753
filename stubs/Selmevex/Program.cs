// Stand-in for the 3D PDF core tool (Selmevex/corewrapper.exe) that part 001 starts beside the
// add-in; the real one is a CAD translator and PDF renderer. It takes the same arguments:
//   corewrapper.exe -recipeFile FILE -logFile FILE -id N -deletecax B -deletecad B -progressPipe NAME -callerlocation PATH
// It reads the recipe (import, views to delete, entities limited to the kept views, PDF export),
// reports its progress on the named pipe as lines of a three-digit percentage and a message,
// and writes the PDF named in the recipe: one page that states what the recipe asks for. The
// log holds "Started:" and "Finished:" around the problems found, so a log without problems is
// empty to the add-in; with a problem no PDF is written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Selmevex
{
    internal static class Program
    {
        private static StreamWriter progress;

        private static int Main(string[] args)
        {
            var arguments = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < args.Length; i += 2)
                arguments[args[i].TrimStart('-')] = args[i + 1];
            if (!arguments.TryGetValue("recipeFile", out var recipeFile) || !arguments.TryGetValue("logFile", out var logFile))
            {
                Console.Error.WriteLine("usage: corewrapper.exe -recipeFile FILE -logFile FILE [-progressPipe NAME] ...");
                return 2;
            }

            var problems = new List<string>();
            File.WriteAllText(logFile, "Started:" + Environment.NewLine);
            if (arguments.TryGetValue("progressPipe", out var pipeName))
                progress = ConnectProgress(pipeName);
            try
            {
                Publish(XDocument.Load(recipeFile), problems);
            }
            catch (Exception e)
            {
                problems.Add(e.Message);
            }
            File.AppendAllLines(logFile, problems.Concat(new[] { "Finished:" }));
            progress?.Dispose();
            return problems.Count == 0 ? 0 : 1;
        }

        private static void Publish(XDocument recipe, List<string> problems)
        {
            var commands = recipe.Root.Element("CommandList").Elements("CoreCommand")
                .ToDictionary(command => (string)command.Element("CommandName"));
            var import = commands["ImportCmd"].Element("CommandArgsList");
            var model = (string)import.Element("ID");
            Report(0, "Import " + model);
            if (!File.Exists(model))
                problems.Add($"Import failed: the model file {model} does not exist.");

            Report(40, "Query the views");
            var queries = commands["QueryCmd"].Elements("CommandArgsList").ToList();
            var viewsToDelete = queries[0].Descendants("TEST").Select(test => test.Value).ToList();
            // A second query deletes the entities that no kept view shows; its tests name the kept views.
            var viewsToKeep = queries.Skip(1).SelectMany(query => query.Descendants("TEST"))
                .Select(test => Regex.Unescape(Regex.Match(test.Value, @"^\(\^\|, \)(.*)\(\$\|, \)$").Groups[1].Value))
                .Distinct().ToList();

            var export = commands["ExportCmd"].Element("CommandArgsList");
            var pdf = (string)export.Element("ID");
            Report(60, "Export " + pdf);
            var options = export.Element("Options").Elements("Option").ToDictionary(option => (string)option.Attribute("Key"), option => option.Value);
            var templateSettings = XElement.Parse(options["Selmevex.Core.CadAdapter.Export.Pdf.TemplateSettings"]);
            var template = (string)templateSettings.Element("TemplateFile");
            var bindings = templateSettings.Element("Bindings");
            var attachedFiles = Files((string)bindings.Attribute("AttachedFiles"));
            var embeddedFiles = Files((string)bindings.Attribute("EmbeddedFiles"));
            if (!File.Exists(template))
                problems.Add($"Export failed: the template file {template} does not exist.");
            problems.AddRange(attachedFiles.Where(file => !File.Exists(file)).Select(file => $"Export failed: the attached file {file} does not exist."));
            if (problems.Count > 0)
                return;

            WritePdf(pdf, new[]
            {
                "3D PDF (core tool stand-in)",
                "Model: " + model,
                "Model state: " + ImportOption(import, "Inventor.ModelState"),
                "Facet tolerance: " + ImportOption(import, "Inventor.FacetTolerance"),
                "Template: " + template,
                "Length unit: " + options["Selmevex.Core.CadAdapter.Export.Pdf.LengthUnit"],
                "Background: " + options["Selmevex.Core.CadAdapter.Export.Pdf.SceneBackgroundColor"],
                "Views deleted: " + string.Join(", ", viewsToDelete),
                queries.Count > 1 ? "Entities: those shown in " + string.Join(", ", viewsToKeep) : "Entities: all",
                "Attached files: " + string.Join(", ", attachedFiles),
                "Embedded files: " + string.Join(", ", embeddedFiles),
                "Suppressed attributes: " + string.Join(", ", import.Descendants("SuppressedAttribute").Select(attribute => attribute.Value)),
            });
            Report(100, "Finished");
        }

        private static string ImportOption(XElement import, string name) =>
            import.Element("Options").Elements("Option")
                .Where(option => (string)option.Attribute("Key") == "Selmevex.Core.CadAdapter.Import." + name)
                .Select(option => option.Value).FirstOrDefault();

        private static List<string> Files(string list) =>
            (list ?? "").Split(new[] { "|?|" }, StringSplitOptions.RemoveEmptyEntries).ToList();

        private static StreamWriter ConnectProgress(string pipeName)
        {
            try
            {
                var pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                pipe.Connect(5000);
                return new StreamWriter(pipe) { AutoFlush = true };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"corewrapper: no progress pipe {pipeName}: {e.Message}");
                return null;
            }
        }

        private static void Report(int percent, string message)
        {
            try
            {
                progress?.WriteLine(percent.ToString("000", CultureInfo.InvariantCulture) + message);
            }
            catch (IOException)
            {
                // The add-in stopped listening; the work goes on.
                progress = null;
            }
        }

        /// <summary>A one-page PDF 1.4 with the lines in Helvetica.</summary>
        private static void WritePdf(string path, IEnumerable<string> lines)
        {
            var content = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
            foreach (var line in lines)
                content.Append('(').Append(line.Replace(@"\", @"\\").Replace("(", @"\(").Replace(")", @"\)")).Append(") '\n");
            content.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (var i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            // One byte a character, so that the offsets above are byte offsets.
            File.WriteAllBytes(path, Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString()));
        }
    }
}
