/*
 * Tests the helpers that turn the active document into what the export options show. These are a
 * tree of property sets and properties with tri-state parents, the list of design views, and a
 * STEP copy. xUnit builds a new instance of the class for every test, so each test gets its own
 * application and temporary document.
 */
using System.IO;
using System.Linq;
using Inventor;
using Xunit;

namespace RalleVan.Tests;

/// <summary>
/// What the export dialog and the automation interface show of the active document: its
/// properties as a tree with tri-state parents (J11), its design views, and its STEP copy.
/// </summary>
public class InventorMenuPublishButtonTests
{
    private readonly Inventor.InMemory.Application application = Documents.OpenActive(@"{
        ""PropertySets"": {
            ""Inventor Summary Information"": { ""Title"": ""Bracket"", ""Author"": """" },
            ""Inventor User Defined Properties"": { },
            ""Design Tracking Properties"": { ""Part Number"": ""P-100"", ""Mass"": 1.5 }
        },
        ""DesignViewRepresentations"": [
            { ""Name"": ""Master"", ""DesignViewType"": ""kMasterDesignViewType"" },
            { ""Name"": ""Front"", ""Publish"": true }
        ]
    }");

    [Fact]
    public void TheTreeHasOneParentPerPropertySetWithPropertiesAndParentsFollowTheirChildren()
    {
        var tree = InventorMenuPublishButton.BuildAttributeTree(application);

        // The empty user-defined set gets no parent, so only sets that hold properties appear.
        Assert.Equal(new[] { "Inventor Summary Information", "Design Tracking Properties" }, tree.Select(parent => parent.Name));
        Assert.All(tree, parent => Assert.True(parent.IsParent));
        var summary = tree[0];
        // Child ids join the set name and property name with a colon. A property whose value is an
        // empty string counts as having no value.
        Assert.Equal(new[] { "Inventor Summary Information:Title", "Inventor Summary Information:Author" }, summary.Children.Select(child => child.Id));
        Assert.Equal(new[] { true, false }, summary.Children.Select(child => child.HasValue));
        Assert.Equal(new[] { "Part Number", "Mass" }, tree[1].Children.Select(child => child.Name));

        summary.Children[0].IsIncluded = true;
        // With one of two children included the parent reads null, the mixed state, and with both
        // included it reads true. Setting the parent pushes its value down to every child.
        Assert.Null(summary.IsIncluded);
        summary.Children[1].IsIncluded = true;
        Assert.True(summary.IsIncluded);
        summary.IsIncluded = false;
        Assert.All(summary.Children, child => Assert.False(child.IsIncluded));
        Assert.False(tree[1].IsIncluded);

        // Including exactly the children that have values leaves Summary mixed, because Author is
        // empty. Design Tracking becomes fully included, because both its text and its number have
        // values.
        InventorMenuPublishButton.DoAttributeTreeOperation(tree, parent => { }, child => child.IsIncluded = child.HasValue);
        Assert.Null(summary.IsIncluded);
        Assert.True(tree[1].IsIncluded);
    }

    [Fact]
    public void TheViewsAreTheDocumentsDesignViewRepresentations()
    {
        var views = InventorMenuPublishButton.BuildViewsList(application);

        Assert.Equal(new[] { "Master", "Front" }, views.Select(view => view.Name));
        Assert.Equal(DesignViewTypeEnum.kMasterDesignViewType, views[0].Type);
        // A view with no type in the document reads as a public view. IsPublishSet follows the
        // view's Publish flag, and no view starts out included.
        Assert.Equal(DesignViewTypeEnum.kPublicDesignViewType, views[1].Type);
        Assert.Equal(new[] { false, true }, views.Select(view => view.IsPublishSet));
        Assert.All(views, view => Assert.False(view.IsIncluded));
    }

    [Fact]
    public void TheStepCopyCarriesTheStepOptions()
    {
        var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".step");
        var options = new StepOptionsViewModel { Author = "Ann O'Neil", Organization = "Works", Description = "Bracket", Authorization = "Bob" };

        InventorUtils.ExportToStep(application, path, options);

        var step = File.ReadAllText(path);
        Assert.StartsWith("ISO-10303-21;", step);
        Assert.Contains("FILE_DESCRIPTION(('Bracket'),", step);
        Assert.Contains($"FILE_NAME('{Path.GetFileName(application.ActiveDocument.FullFileName)}',", step);
        // STEP strings double a single quote, so the author's apostrophe is written twice.
        // FILE_NAME holds only the file name, not its folder.
        Assert.Contains("('Ann O''Neil'),('Works'),", step);
        Assert.Contains(",'Bob');", step);
    }
}
