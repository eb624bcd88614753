/*
 * Covers three small pieces of the automation support. They are a one-shot authorization flag,
 * typed reading of options from a name-value map through NameValueMapHelpers.Get, and the remove
 * command of attached file items.
 */
using System.Collections.ObjectModel;
using Inventor;
using Xunit;

namespace RalleVan.Tests;

/// <summary>
/// J6: the one-shot handshake with the core tool. The options of the automation Publish (J5), as
/// a caller passes them in a name-value map. J12: each attached file removes itself.
/// </summary>
public class AutomationInterfaceTests
{
    [Fact]
    public void AllowOnceAuthorizesOneCheck()
    {
        var automation = new AutomationInterface();
        Assert.False(automation.CheckAuthorization());

        // AllowOnce grants one successful check, and the check uses the grant up, so the next
        // check fails again.
        automation.AllowOnce();

        Assert.True(automation.CheckAuthorization());
        Assert.False(automation.CheckAuthorization());
    }

    [Fact]
    public void OptionsAreReadAsTheirTypesAndMissingOnesTakeTheirDefaults()
    {
        var options = new Inventor.InMemory.TransientObjects().CreateNameValueMap();
        options[AutomationInterface.ExportDesignViewRepresentations] = new object[] { "Front", "Top" };
        // Each stored value is converted to the type of its default: the object array to a string
        // array, and the integers to the enum and to double.
        options[AutomationInterface.VisualizationQuality] = 69379;
        options[AutomationInterface.ViewPDFWhenFinished] = true;
        options[AutomationInterface.StepExportFitTolerance] = 1;

        Assert.Equal(new[] { "Front", "Top" }, NameValueMapHelpers.Get(options, AutomationInterface.ExportDesignViewRepresentations, new string[0]));
        Assert.Equal(AccuracyEnum.kHigh, NameValueMapHelpers.Get(options, AutomationInterface.VisualizationQuality, AccuracyEnum.kMedium));
        Assert.True(NameValueMapHelpers.Get(options, AutomationInterface.ViewPDFWhenFinished, false));
        Assert.Equal(1.0, NameValueMapHelpers.Get(options, AutomationInterface.StepExportFitTolerance, 0.001));
        // A missing key and a null map both yield the default.
        Assert.Equal("", NameValueMapHelpers.Get(options, AutomationInterface.FileOutputLocation, ""));
        Assert.Equal(AccuracyEnum.kMedium, NameValueMapHelpers.Get<AccuracyEnum>(null, AutomationInterface.VisualizationQuality, AccuracyEnum.kMedium));
    }

    [Fact]
    public void AnAttachedFilesRemoveCommandTakesItOutOfTheList()
    {
        var files = new ObservableCollection<AttachedFileItem>();
        var remove = new RemoveCommand<AttachedFileItem>(files);
        var spec = new AttachedFileItem { FullPath = "spec.pdf", RemoveCommand = remove };
        var notes = new AttachedFileItem { FullPath = "notes.txt", RemoveCommand = remove };
        files.Add(spec);
        files.Add(notes);

        // One RemoveCommand shared by all items removes the item passed as its parameter from the
        // collection it was built with, leaving the others in order.
        Assert.True(spec.RemoveCommand.CanExecute(spec));
        spec.RemoveCommand.Execute(spec);

        Assert.Equal(new[] { notes }, files);
    }
}
