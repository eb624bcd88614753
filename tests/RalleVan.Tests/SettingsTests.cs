/*
 * Checks that the STEP options view model reads its values from the preferences and writes them
 * back through SetPreferences, that new preferences start from fixed defaults, and that the
 * recent-templates list loads from markup, moves a reused name to the end, keeps at most ten names
 * and survives a Serialize and Load round trip.
 */
using System.Linq;
using Xunit;

// Mono's runtime can crash when test classes run in parallel and load the same classes at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalleVan.Tests;

/// <summary>J13: the STEP options and the preferences. J14: the preferences' defaults and the recent templates.</summary>
public class SettingsTests
{
    [Fact]
    public void TheStepOptionsComeFromThePreferencesAndGoBackToThem()
    {
        var preferences = new PdfPublishingPreferences();

        var options = new StepOptionsViewModel(preferences);
        Assert.Equal(5, options.ApplicationProtocolType);
        Assert.Equal(0.001, options.ExportFitTolerance);
        Assert.True(options.IncludeSketches);
        Assert.Equal("", options.Author);

        options.ApplicationProtocolType = 3;
        options.Author = "Ann";
        options.Authorization = "Bob";
        options.Description = "Bracket";
        options.Organization = "Works";
        options.IncludeSketches = false;
        options.ExportFitTolerance = 0.01;
        options.SetPreferences(preferences);

        // A second view model built from the same preferences object proves that the values were
        // stored in the preferences, not only in the first view model.
        var again = new StepOptionsViewModel(preferences);
        Assert.Equal(new object[] { 3, "Ann", "Bob", "Bracket", "Works", false, 0.01 },
            new object[] { again.ApplicationProtocolType, again.Author, again.Authorization, again.Description, again.Organization, again.IncludeSketches, again.ExportFitTolerance });
    }

    [Fact]
    public void ThePreferencesStartFromTheirDefaults()
    {
        var preferences = new PdfPublishingPreferences();

        Assert.True(preferences.IsExportScopeLimitedToVisibleEntities);
        Assert.Equal(Quality.Medium, preferences.ExportVisualizationMeshQuality);
        Assert.False(preferences.AttachStepFileToPdf);
        Assert.True(preferences.OpenPdfAutomatically);
        Assert.Equal("", preferences.TemplateFile);
        Assert.Equal("", preferences.RecentTemplateFiles);
    }

    [Fact]
    public void TheRecentTemplatesKeepTheTenLatestOnceEachTheLatestLast()
    {
        var recent = new RecentlyUsedFiles();
        // Only Item elements become entries, so the Other element is skipped.
        recent.Load("<MRU><Item>a.pdf</Item><Other>x</Other><Item>b.pdf</Item></MRU>");
        Assert.Equal(new[] { "a.pdf", "b.pdf" }, recent.GetList());

        // Reusing a.pdf moves it from first to last instead of adding it a second time.
        recent.LatestUsedFile = "a.pdf";
        Assert.Equal(new[] { "b.pdf", "a.pdf" }, recent.GetList());

        foreach (var i in Enumerable.Range(1, 9))
            recent.LatestUsedFile = i + ".pdf";
        // The list is b.pdf, a.pdf and 1.pdf to 9.pdf, which is eleven names, so b.pdf is dropped
        // as the oldest and ten are left.
        Assert.Equal(10, recent.Count);
        Assert.Equal("9.pdf", recent.LatestUsedFile);

        var reloaded = new RecentlyUsedFiles();
        reloaded.Load(recent.Serialize());
        Assert.Equal(new[] { "a.pdf" }.Concat(Enumerable.Range(1, 9).Select(i => i + ".pdf")), reloaded.GetList());

        // Loading empty text clears the list, and LatestUsedFile is then null, not an empty
        // string.
        reloaded.Load("");
        Assert.Equal(0, reloaded.Count);
        Assert.Null(reloaded.LatestUsedFile);
    }
}
