/*
 * Parses the XML recipe that RecipeCreator.CreateRecipe returns and checks its import, query and
 * export commands. Recipe passes fixed paths and settings, and each test overrides only the
 * arguments it studies. The ampersands in the model path and section name check that the text
 * survives XML escaping, since XDocument.Parse rejects an unescaped one. The helpers find a
 * command by CommandName and an option by the end of its Key, each with Single, so a missing or
 * repeated match fails the test.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace RalleVan.Tests;

/// <summary>
/// J15: the recipe that the core tool runs, import, deletion of the views left out, optionally of
/// the entities that no kept view shows, then the PDF export with its attachments.
/// </summary>
public class RecipeCreatorTests
{
    private static XDocument Recipe(bool limitToViews = false, Quality quality = Quality.Medium, string stepFile = "",
        IEnumerable<SectionDetails> sections = null, string[] suppressed = null,
        string[] viewsToDelete = null, string[] viewsToKeep = null) =>
        XDocument.Parse(RecipeCreator.CreateRecipe(@"C:\models\Bracket & Co.ipt", limitToViews, quality, @"C:\out\Bracket.pdf",
            PdfLengthUnit.Millimeter, @"C:\templates\A4.pdf", stepFile, true, Color.FromArgb(255, 10, 20, 30), true, "[Primary]",
            sections ?? new[] { new SectionDetails(PdfSectionId.Template, "3D & Template") },
            suppressed ?? new string[0], viewsToDelete ?? new string[0], viewsToKeep ?? new string[0]));

    private static XElement Command(XDocument recipe, string name) =>
        recipe.Descendants("CoreCommand").Single(command => (string)command.Element("CommandName") == name);

    private static string Option(XElement command, string key) =>
        command.Descendants("Option").Single(option => ((string)option.Attribute("Key")).EndsWith(key)).Value;

    /// <summary>
    /// The template settings are an XML document stored as the text of an option, so they are
    /// parsed a second time to reach Bindings.
    /// </summary>
    private static XElement Bindings(XDocument recipe) =>
        XElement.Parse(Option(Command(recipe, "ExportCmd"), "Pdf.TemplateSettings")).Element("Bindings");

    [Fact]
    public void TheRecipeImportsTheModelDeletesTheViewsLeftOutAndExportsThePdf()
    {
        var recipe = Recipe(viewsToDelete: new[] { "Back & Side", "Top" }, viewsToKeep: new[] { "Front" },
            suppressed: new[] { "Mass", "BOM Structure" });

        var import = Command(recipe, "ImportCmd");
        Assert.Equal(@"C:\models\Bracket & Co.ipt", (string)import.Descendants("ID").First());
        Assert.Equal("[Primary]", Option(import, "Inventor.ModelState"));
        Assert.Equal(new[] { "Mass", "BOM Structure" }, import.Descendants("SuppressedAttribute").Select(attribute => attribute.Value));
        // Without limitToViews the query command holds only the argument list of views to delete.
        var queries = Command(recipe, "QueryCmd").Elements("CommandArgsList").ToList();
        Assert.Single(queries);
        Assert.Equal(new[] { "Back & Side", "Top" }, queries[0].Descendants("TEST").Select(test => test.Value));
        var export = Command(recipe, "ExportCmd");
        Assert.Equal(@"C:\out\Bracket.pdf", (string)export.Descendants("ID").First());
        Assert.Equal("Millimeter", Option(export, "Pdf.LengthUnit"));
        // The background colour is written as red, green and blue separated by commas, and its
        // alpha of 255 is left out.
        Assert.Equal("10, 20, 30", Option(export, "Pdf.SceneBackgroundColor"));
        Assert.Equal(@"C:\templates\A4.pdf", (string)XElement.Parse(Option(export, "Pdf.TemplateSettings")).Element("TemplateFile"));
    }

    [Fact]
    public void LimitedToTheViewsTheEntitiesThatNoKeptViewShowsAreDeletedForEachObjectType()
    {
        var recipe = Recipe(limitToViews: true, viewsToKeep: new[] { "Front", "Detail (A)" });

        // With limitToViews a second argument list follows the one deleting views.
        var entities = Command(recipe, "QueryCmd").Elements("CommandArgsList").ElementAt(1);
        Assert.Equal("Entities not shown in any view", (string)entities.Element("Name"));
        var groups = entities.Descendants("AND").ToList();
        Assert.Equal(3, groups.Count);
        // Each kept view becomes a regular expression that matches its name only as a whole item
        // of a comma-separated list. Spaces and parentheses are escaped, so Detail (A) is matched
        // literally and not read as a group. All three groups hold the same tests, and every test
        // is negated with Not.
        Assert.All(groups, group => Assert.Equal(new[] { "(^|, )Front($|, )", @"(^|, )Detail\ \(A\)($|, )" },
            group.Elements("TEST").Select(test => test.Value)));
        Assert.All(groups.SelectMany(group => group.Elements("TEST")), test => Assert.Equal("True", (string)test.Attribute("Not")));
    }

    [Fact]
    public void TheStepFileAndTheExternalContentAreAttachedAndTheTemplateKeepsItsPlaceAmongTheEmbeddedFiles()
    {
        var externalContent = new SectionDetails(PdfSectionId.ExternalContent, "External Content", true, true)
        {
            FileNames = new List<string> { @"C:\docs\spec.pdf", @"C:\docs\notes.txt" }
        };
        var recipe = Recipe(stepFile: @"C:\temp\Bracket.step",
            sections: new[] { new SectionDetails(PdfSectionId.Template, "3D & Template"), externalContent });

        var bindings = Bindings(recipe);
        // Attached files are joined with |?|, the STEP file first and then the external content in
        // its given order. Of these, only spec.pdf also appears among the embedded files, after
        // the template placeholder.
        Assert.Equal(@"C:\temp\Bracket.step|?|C:\docs\spec.pdf|?|C:\docs\notes.txt", (string)bindings.Attribute("AttachedFiles"));
        Assert.Equal(@"PDF Template Placeholder|?|C:\docs\spec.pdf", (string)bindings.Attribute("EmbeddedFiles"));
        // With no STEP file and no external content the attribute is still present, but empty.
        Assert.Equal("", (string)Bindings(Recipe()).Attribute("AttachedFiles"));
    }

    [Theory]
    [InlineData(Quality.Low, "0.1", "False")]
    [InlineData(Quality.Medium, "0.01", "True")]
    [InlineData(Quality.High, "0.005", "False")]
    public void TheMeshQualitySetsTheFacetToleranceAndOnlyMediumReusesTheExistingMesh(Quality quality, string tolerance, string useExistingMesh)
    {
        // A finer quality gives a smaller facet tolerance, and only Medium reuses the mesh the
        // model already has.
        var import = Command(Recipe(quality: quality), "ImportCmd");

        Assert.Equal(tolerance, Option(import, "Inventor.FacetTolerance"));
        Assert.Equal(useExistingMesh, Option(import, "Inventor.UseExistingMesh"));
    }
}
