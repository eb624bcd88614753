/*
 * Builds the XML recipe text for a job with three commands: import a model, delete unwanted views
 * and entities through queries, and export a 3D PDF. It works by filling the numbered placeholders
 * of one fixed template. CreateRecipe is the only public entry point. It picks the mesh settings
 * from the quality level and asks the private builders for the attached and embedded file lists,
 * the suppressed-attributes block, the view-deletion tests and the optional query for non-visible
 * entities. It then hands all of them to string.Format with the invariant culture. File, view and
 * attribute names go through XmlEncode before they enter the template, and the class keeps no
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

#pragma warning disable CA1305 // Specify IFormatProvider

namespace RalleVan
{
    public static class RecipeCreator
    {
        /// <summary>
        /// Placeholders: {0} import file, {1} optional query block appended inside the second
        /// command, {2} embedded files, {4} facet tolerance, {5} PDF output file, {6} template
        /// file, {7} attached files, {8} suppressed-attributes block, {9} toolbar flag, {10} length
        /// unit, {11} background colour, {12} view-deletion tests, {16} reader flag, {17}
        /// existing-mesh flag, {18} model state. Because string.Format treats braces as markers,
        /// any literal brace added to this text must be doubled.
        /// </summary>
        private const string ExportRecipe = @"<?xml version=""1.0""?>
<CaxFileFormat xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Version>4.4.1.0</Version>
  <FingerprintCatalog />
  <CommandList>
    <CoreCommand CommandSetName=""Selmevex Cad"">
      <CommandName>ImportCmd</CommandName>
      <CommandArgsList>
        <ID>{0}</ID>
        <Description>{0}</Description>
        <SpecifiedFormatId>04885bb9-7dd8-4179-abf5-b620ae199ead (InventorAdvancedFileFormat)</SpecifiedFormatId>
        <Options>
          <Option Key=""Selmevex.Core.CadAdapter.Import.PmiScope"" Type=""S"">All</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.Inventor.FacetTolerance"" Type=""D"">{4}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.Inventor.UseExistingMesh"" Type=""B"">{17}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.Inventor.ModelState"" Type=""S"">{18}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.IgnoreSurfaces"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.IgnoreSuppressedEntities"" Type=""B"">True</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.ImportGeometryType"" Type=""S"">BrepDataAsMesh</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.AttributesScope"" Type=""S"">All</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.SupplementalGeometryScope"" Type=""S"">TopLevel</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.RepairData"" Type=""B"">True</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.ExpandAssembliesToTree"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.DefaultPartColor.R"" Type=""F"">0.6</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.DefaultPartColor.G"" Type=""F"">0.6</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.DefaultPartColor.B"" Type=""F"">0.698039234</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Import.CombineDisjointBodies"" Type=""B"">False</Option>
        </Options>
{8}
        <ActionId>502</ActionId>
      </CommandArgsList>
    </CoreCommand>
    <CoreCommand CommandSetName=""Selmevex Cad"">
      <CommandName>QueryCmd</CommandName>
      <CommandArgsList>
        <Name LogNumberOfResults=""False"">Unwanted views</Name>
        <Query>
          <OR>{12}          </OR>
        </Query>
        <Actions>
          <Action CommandName=""DeleteCmd"">
            <ID v=""1"">empty</ID>
            <DeleteAction>DELETE</DeleteAction>
            <ActionId>503</ActionId>
          </Action>
        </Actions>
        <ActionId>504</ActionId>
      </CommandArgsList>{1}
    </CoreCommand>
    <CoreCommand CommandSetName=""Selmevex Cad"">
      <CommandName>ExportCmd</CommandName>
      <CommandArgsList>
        <ID>{5}</ID>
        <Description>{5}</Description>
        <SpecifiedFormatId>cde4b88c-b23e-4ccf-932c-0856f398ccf8 (PdfFileFormat)</SpecifiedFormatId>
        <Options>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.TemplateSettings"" Type=""S"">&lt;OptionValue AssemblyQualifiedName=""Selmevex.Core.Component.Cad.Implementation.Formats.PdfTemplateSettings, PdfFormat, Version=4.4.2.0, Culture=neutral, PublicKeyToken=null""&gt;&lt;TemplateFile&gt;{6}&lt;/TemplateFile&gt;&lt;JavaScriptFile /&gt;&lt;Bindings EmbedXml=""False"" EmbedViewImages=""False"" ViewImageHeight=""0"" ViewImageWidth=""0"" ViewImageBackgroundColor=""-1"" AttachedFiles=""{7}"" EmbeddedFiles=""{2}"" /&gt;&lt;/OptionValue&gt;</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.FpsForAnimation"" Type=""I"">30</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.CreateJsFileForAnimation"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.SceneBackgroundColor"" Type=""C"">{11}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.ToolbarVisible"" Type=""B"">{9}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.IncludeGdtToFaceAssociation"" Type=""B"">True</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.OptimizeForReader11"" Type=""B"">{16}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.GdtAssociationColor"" Type=""C"">Lime</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.ShowGdtInFront"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.GdtFillStyle"" Type=""S"">FillAndOutline</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.CreateAttributeXmlFile"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.LengthUnit"" Type=""S"">{10}</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.CompressMesh"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.CompressBrep"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.IncludeBrepWithUserDefinedMesh"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.GenerateCrossSectionCaps"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.NudgeClipPlane"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.PmiColor"" Type=""C"">0, 1, 138, 146</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.EnablePmiColor"" Type=""B"">False</Option>
          <Option Key=""Selmevex.Core.CadAdapter.Export.Pdf.SoftwareStippling"" Type=""B"">True</Option>
        </Options>
        <SuppressedAttributes />
        <ActionId>507</ActionId>
      </CommandArgsList>
    </CoreCommand>
  </CommandList>
</CaxFileFormat>";

        /// <summary>
        /// Arguments reach the template only by their position in the string.Format call below, so
        /// reordering that list puts values into the wrong options. Values for {2}, {6} and {7} are
        /// encoded twice because they sit inside the TemplateSettings option, whose value is itself
        /// escaped XML. A name a&amp;b becomes a&amp;amp;amp;b, which after one level of unescaping
        /// is still valid inner XML. Bools are written as True or False, matching the other Type B
        /// options.
        /// </summary>
        public static string CreateRecipe(string importFile,
            bool isExportScopeLimitedToVisibleEntities,
            Quality meshQuality,
            string pdfExportFile,
            PdfLengthUnit lengthUnit,
            string pdfTemplateFile,
            string? stepFile,
            bool toolbarVisible,
            Color sceneBackgroundColor,
            bool optimizeForReader11,
            string modelState,
            IEnumerable<SectionDetails> pdfSectionOrder,
            string[] suppressedAttributes,
            IEnumerable<string> viewNamesToDelete,
            IEnumerable<string> viewNamesToKeep)
        {
            // Attaching a STEP is optional. We may get a null file name for the STEP.
            BuildAttachedAndEmbeddedFiles(pdfSectionOrder, stepFile!, out var attachedFiles, out var embeddedFiles);

            double tessellationTolerance;
            var useExistingMesh = false;
            // Quality.Medium yields tolerance 0.01 and UseExistingMesh True. Low gives 0.1 and
            // High gives 0.005, both with the flag left False. Any other value falls back to 0.01
            // without reusing the existing mesh.
            switch (meshQuality)
            {
                case Quality.Low:
                    tessellationTolerance = 0.100;
                    break;
                case Quality.Medium:
                    tessellationTolerance = 0.010;
                    useExistingMesh = true;
                    break;
                case Quality.High:
                    tessellationTolerance = 0.005;
                    break;
                default:
                    tessellationTolerance = 0.010;
                    break;
            }

            // Delete model entities not shown in any view
            var deleteNonVisibleEntitiesQuery = isExportScopeLimitedToVisibleEntities
                // Visible entities are only supported if the 3D entity tags use view.
                // Otherwise, for example if the entity tags were created by a PMI server, we would delete all entities.
                ? BuildDeleteNonVisibleEntityQuery(viewNamesToKeep)
                : string.Empty;

            // Create final recipe XML
            return string.Format(
                CultureInfo.InvariantCulture,
                ExportRecipe,
                XmlEncode(importFile),
                deleteNonVisibleEntitiesQuery,
                XmlEncode(XmlEncode(embeddedFiles)),
                string.Empty,
                tessellationTolerance,
                XmlEncode(pdfExportFile),
                XmlEncode(XmlEncode(pdfTemplateFile)),
                XmlEncode(XmlEncode(attachedFiles)),
                BuildSuppressedAttributesBlock(suppressedAttributes),
                toolbarVisible,
                lengthUnit,
                GetColorString(sceneBackgroundColor),
                BuildViewsToDeleteBlock(viewNamesToDelete),
                string.Empty,
                string.Empty,
                string.Empty,
                optimizeForReader11,
                useExistingMesh,
                modelState);
        }

        /// <summary>
        /// Produces the CommandArgsList fragment that fills {1}: three AND groups, one each for
        /// instances, GD&amp;T and supplemental geometry, followed by a delete action. The groups'
        /// negated regex tests come from the names of the views to keep.
        /// </summary>
        private static string BuildDeleteNonVisibleEntityQuery(IEnumerable<string> viewNamesToKeep)
        {
            var queryPrefix = @"
      <CommandArgsList>
        <Name LogNumberOfResults=""False"">Entities not shown in any view</Name>
        <Query>
          <OR>
            <AND>
";
            var querySuffix = @"          </OR>
        </Query>
        <Actions>
          <Action CommandName=""DeleteCmd"">
            <ID v=""1"">empty</ID>
            <DeleteAction>DELETE</DeleteAction>
            <ActionId>505</ActionId>
          </Action>
        </Actions>
        <ActionId>506</ActionId>
      </CommandArgsList>";

            // Each AND group holds one negated test per kept view, so an entity of that type
            // satisfies the group only when none of the kept view names appears in its
            // visible-in-views attribute.
            return queryPrefix +
                DeleteNonVisible(viewNamesToKeep, @"  <TEST ObjectTypeId=""eb7f11ae-387c-4bba-9a8b-f9c2c46ca7e3 (instance)"" Lbaid=""1eaf4d09-18e5-43b0-85b0-2c86a6f6648f (VisibleInImportedViews),,"" Not=""True"" Operator=""RegularExpression"">") +
            "            </AND>\r\n" +
            "            <AND>\r\n" +
                DeleteNonVisible(viewNamesToKeep, @"  <TEST ObjectTypeId=""445ecf14-f21e-4416-ae6d-3feccdf3939b (gd&amp;t)"" Lbaid=""1eaf4d09-18e5-43b0-85b0-2c86a6f6648f (VisibleInImportedViews),,"" Not=""True"" Operator=""RegularExpression"">") +
            "            </AND>\r\n" +
            "            <AND>\r\n" +
                DeleteNonVisible(viewNamesToKeep, @"  <TEST ObjectTypeId=""0b4e2f50-7b50-4bda-9687-91ee4daa24c0 (supplementalgeometry)"" Lbaid=""1eaf4d09-18e5-43b0-85b0-2c86a6f6648f (VisibleInImportedViews),,"" Not=""True"" Operator=""RegularExpression"">") +
            "            </AND" + "\r\n>" +
                querySuffix;
        }

        /// <summary>
        /// Emits one TEST line per view name, wrapping the escaped name as (^|, )name($|, ) so that
        /// it matches a whole entry in a list separated by comma and space. Example: view A.B
        /// becomes (^|, )A\.B($|, ), which matches X, A.B but not A.BC. An empty list returns an
        /// empty string.
        /// </summary>
        private static string DeleteNonVisible(IEnumerable<string> viewNamesToKeep, string objectTypeMatch)
        {
            var data = string.Empty;
            foreach (var viewName in viewNamesToKeep)
            {
                data += "              " + objectTypeMatch;
                data += "(^|, )";
                // Regex.Escape runs first so that dots or brackets in a name match literally;
                // XmlEncode then makes the pattern legal inside the TEST element.
                data += XmlEncode(Regex.Escape(viewName));
                data += @"($|, )</TEST>" + "\r\n";
            }

            return data;
        }

        /// <summary>
        /// Starts from a line break and adds one Equals test per view name, and the result fills
        /// the OR at {12}. With no names, the OR receives only the line break.
        /// </summary>
        [Localizable(false)]
        private static string BuildViewsToDeleteBlock(IEnumerable<string> viewNames)
            => viewNames.Aggregate("\r\n", (previous, current) => previous
                + string.Format(CultureInfo.InvariantCulture,
                    @"            <TEST ObjectTypeId=""11450947-c778-430b-ab3f-adabea5960b0 (view)"" Lbaid=""fa07c617-072f-4648-9097-591056470fa9 (ViewName),,"" Operator=""Equals"">{0}</TEST>" + "\r\n",
                    XmlEncode(current)));

        [Localizable(false)]
        private static string BuildSuppressedAttributesBlock(string[] names)
        {
            // With no names, the template still gets a well-formed empty element at {8}.
            if (names.Length == 0)
                return @"        <SuppressedAttributes />";

            // Otherwise each name becomes one SuppressedAttribute child. For example, two names
            // give an opening tag, two child lines and a closing tag.
            return names.Aggregate(@"        <SuppressedAttributes>" + "\r\n", (current, name) => current
                + string.Format(CultureInfo.InvariantCulture,
                    @"          <SuppressedAttribute ObjectType=""737baeb9-dbc1-4a43-9475-31c817166708 (component)"">{0}</SuppressedAttribute>" + "\r\n", XmlEncode(name))
            ) + @"        </SuppressedAttributes>";
        }

        /// <summary>
        /// Builds the |?|-separated lists used for {7} and {2}. The STEP file, when given, is the
        /// first attached entry, and sections are visited in the given order so that embedded
        /// entries keep that order.
        /// </summary>
        [Localizable(false)]
        private static void BuildAttachedAndEmbeddedFiles(IEnumerable<SectionDetails> pdfSectionOrder,
            string stepFile,
            out string attachedFiles,
            out string embeddedFiles)
        {
            // A null STEP name leaves the attached list empty instead of null, so AppendToFiles
            // can test its length.
            attachedFiles = stepFile ?? string.Empty;
            embeddedFiles = string.Empty;

            foreach (var section in pdfSectionOrder)
            {
                // Special sections such as 3D Model and the standard Title Page cannot be embedded or attached.
                // However some special placeholders like PDF Template need to be in the embedded files list
                // so that the export Recipe places the pages in the right order in the 3D PDF.
                // The 3D Model page does not appear in the list of embedded files. The PDF template is not attached.
                if (section.IsSpecial)
                {
                    // The reserved placeholder marks, by its position among the embedded files,
                    // where the special content goes. Special sections never add to the attached
                    // list.
                    AppendToFiles(ref embeddedFiles, ReservedWords.Pdf3DAndTemplateContentFile);
                    continue;
                }

                // Handle files that are not special. Normally the user only chooses one file per category, but we still
                // loop over a list of files in case we change the architecture to allow for multiple files to attach/embed.
                var fileNames = section.FileNames;
                // A section without file names adds nothing to either list.
                if (fileNames != null)
                {
                    // Example: an ExternalContent section marked Embed with link.html is skipped,
                    // while report.PDF is embedded because the suffix check ignores case.
                    foreach (var fileName in fileNames)
                    {
                        // Attach this non-special section?
                        if (section.Attach)
                            AppendToFiles(ref attachedFiles, fileName);

                        // Embed this non-special section, including Custom URL.
                        // However, translators cannot access URL links (PDF files) from embedded attachments.
                        // Therefore, only include a link that points to a PDF file.
                        if (section.Embed && (section.SectionId != PdfSectionId.ExternalContent || fileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)))
                            AppendToFiles(ref embeddedFiles, fileName);
                    }
                }
            }
        }

        [Localizable(false)]
        private static void AppendToFiles(ref string files, string fileName)
        {
            // The separator goes in only between entries. Appending b to a gives a|?|b, and
            // appending to an empty list gives b with no leading separator.
            if (files.Length > 0)
                files += "|?|";

            files += fileName;
        }

        /// <summary>
        /// Maps System.Drawing.Color to a string that can be parsed by the translator as an
        /// option value.
        /// </summary>
        [Localizable(false)]
        private static string GetColorString(Color color)
            => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", color.R, color.G, color.B);

        /// <summary>encodes text for use in XML content</summary>
        /// <param name="data">unencoded text</param>
        /// <returns>encoded text</returns>
        private static string XmlEncode(string data)
        {
            // Setting InnerText and writing the content back out escapes markup characters such as
            // & and <. Example: "a&b" becomes "a&amp;b".
            var doc = new XmlDocument();
            // Wrapping the text in a throwaway root element and writing out only that element's
            // content returns the escaped text without the wrapper tags.
            var root = doc.AppendChild(doc.CreateElement("xml"));
            root.InnerText = data;
            using var sw = new StringWriter();
            var xtw = new XmlTextWriter(sw);
            // ReSharper disable once PossibleNullReferenceException
            root.WriteContentTo(xtw);
            return sw.ToString();
        }
    }
}
