/*
 * Checks, against the shared host fixture, the rules the tutorial jobs rest on: looking up
 * language codes and descriptions, making client ids, building tutorial paths and placing a
 * captured step's model files. The fixture is injected once for the "host" collection, so each
 * test here uses the same doc store and documents folder, and nothing here deletes the files it
 * writes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.Utility;
using Xunit;

namespace InteractiveTutorial.Tests;

/// <summary>The rules the jobs rest on: language codes, ids, tutorial paths and step models.</summary>
[Collection("host")]
public class RulesTests
{
    /// <summary>
    /// Supplies the Tutorials and Documents folders that the expected paths are built from.
    /// </summary>
    private readonly TutorialHost host;

    public RulesTests(TutorialHost host) => this.host = host;

    [Fact]
    public void LanguagesAreLookedUpByCodeOrExactDescription()
    {
        Assert.Equal("German", LanguageDescriptions.GetDescription("DEU"));
        Assert.Equal("UNDEF", LanguageDescriptions.GetDescription("XYZ"));
        // GetCode returns a code it is given unchanged, and maps a description only on an exact
        // lowercase match; the capitalised form yields UNDEF.
        Assert.Equal("CHS", LanguageDescriptions.GetCode("chinese simplified"));
        Assert.Equal("DEU", LanguageDescriptions.GetCode("DEU"));
        Assert.Equal("UNDEF", LanguageDescriptions.GetCode("Chinese Simplified"));
    }

    [Fact]
    public void ClientIdsAreNewUppercaseHexAndTutorialPathsNeedProductReleaseAndLanguage()
    {
        var ids = Enumerable.Range(0, 3).Select(_ => TEUtil.MakeClientId()).ToList();
        Assert.All(ids, id => Assert.Matches("^[0-9A-F]{32}$", id));
        // Three calls in a row must give three different ids.
        Assert.Equal(3, ids.Distinct().Count());

        // With every part set, the path is the host's Tutorials folder (DocStore/INVNTOR/2025/ENU)
        // plus the tutorial id.
        Assert.Equal(Path.Combine(host.Tutorials, "T1"), TEUtil.MakeTutorialPath("INVNTOR", "2025", "ENU", "T1"));
        // A missing release gives an empty string, not a partial path.
        Assert.Equal("", TEUtil.MakeTutorialPath("INVNTOR", null, "ENU", "T1"));
        // Only the last dot counts: "notes.v2.txt" gives ".txt", not ".v2.txt".
        Assert.Equal(".txt", TEUtil.GetFileExtension("notes.v2.txt"));
    }

    [Fact]
    public void AStepModelGoesIntoItsStepFolderAndItsDependenciesIntoSharedFiles()
    {
        var source = Path.Combine(host.Documents, "Model.ipt");
        var dependency = Path.Combine(host.Documents, "Bolt.ipt");
        File.WriteAllText(source, "{ }");
        File.WriteAllText(dependency, "{ }");
        var tutorial = new Tutorial
        {
            Id = "CAPTURE2", Product = "INVNTOR", Release = "2025", Lang = "ENU", CloudId = "",
            Steps = new[] { new Step { StepNo = 1, StepProps = new StepProps() }, new Step { StepNo = 2, StepProps = new StepProps() } },
        };
        var modelDocs = new ModelDocs { Data = new ModelDocsData { Value = source, Dependencies = new List<string> { dependency } } };

        // Step 2 is passed, yet the model lands in folder "1" and its path is set on Steps[1], so
        // the folder name is one less than the step number.
        CaptureDocuments.CopyDocuments(tutorial, 2, modelDocs);

        var models = Path.Combine(host.Tutorials, "CAPTURE2", "TutorialModelPath");
        // The step's model is renamed TutorialFile and keeps its extension, while dependencies
        // keep their own names in SharedFiles.
        Assert.True(File.Exists(Path.Combine(models, "1", "TutorialFile.ipt")));
        Assert.True(File.Exists(Path.Combine(models, "SharedFiles", "Bolt.ipt")));
        // The stored path uses forward slashes and starts at the product, not at the doc store.
        Assert.Equal("/INVNTOR/2025/ENU/CAPTURE2/TutorialModelPath/1/TutorialFile.ipt", tutorial.Steps[1].StepProps.TutorialModelPath);
        // The tutorial itself is saved beside its folder as its id plus ".json".
        Assert.True(File.Exists(Path.Combine(host.Tutorials, "CAPTURE2.json")));
    }
}
