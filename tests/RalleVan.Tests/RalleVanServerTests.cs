/*
 * Tests the add-in server's activation against a fresh in-memory application for each test.
 * Activate places the export button and subscribes to the user interface reset events, and
 * Deactivate undoes both. The two resets build the add-in's toolbar and put it into the part
 * sketch environment.
 */
using System.Linq;
using System.Reflection;
using Inventor.InMemory;
using RalleVan;
using Xunit;

namespace RalleVan.Tests;

/// <summary>
/// J1 and J2: the host activates the add-in with its site and deactivates it. J3: the host resets
/// its user interface.
/// </summary>
public class RalleVanServerTests
{
    private readonly Application application = new Application();
    private readonly RalleVanServer server = new RalleVanServer();

    private string[] ExportMenu() =>
        ((UserInterfaceManager)application.UserInterfaceManager).FileBrowserControls["Export"].ChildControls
            .Cast<CommandControl>().Select(control => control.InternalName).ToArray();

    /// <summary>
    /// Reads the private backing field of the named event on the events object. A non-null delegate
    /// means at least one handler is attached, so subscription is checked without raising the
    /// event.
    /// </summary>
    private bool IsHooked(string eventName) =>
        typeof(UserInterfaceEvents).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic)!
            .GetValue(application.UserInterfaceManager.UserInterfaceEvents) != null;

    [Fact]
    public void ActivateAddsTheButtonAfterTheHostsPdfExportAndHooksTheUserInterfaceEvents()
    {
        server.Activate(new ApplicationAddInSite(application), true);

        // The host's PDF export entry is already present, and the button is placed right after it.
        Assert.Equal(new[] { "AppFileExportPDFCmd", "RalleVan:Export3dPdfBtn" }, ExportMenu());
        var button = application.UserInterfaceManager.FileBrowserControls["Export"].ChildControls["RalleVan:Export3dPdfBtn"];
        Assert.Equal("3", button.KeyTip);
        Assert.Equal("Export 3D PDF", application.CommandManager.ControlDefinitions["RalleVan:Export3dPdfBtn"].DisplayName);
        Assert.True(IsHooked("OnResetCommandBars"));
        Assert.True(IsHooked("OnResetEnvironments"));
    }

    [Fact]
    public void DeactivateRemovesTheButtonAndUnhooksTheUserInterfaceEvents()
    {
        server.Activate(new ApplicationAddInSite(application), true);

        server.Deactivate();

        Assert.Equal(new[] { "AppFileExportPDFCmd" }, ExportMenu());
        Assert.False(IsHooked("OnResetCommandBars"));
        Assert.False(IsHooked("OnResetEnvironments"));
    }

    [Fact]
    public void ResetsPutTheButtonOnTheAddInsBarAndTheBarIntoTheSketchEnvironment()
    {
        server.Activate(new ApplicationAddInSite(application), true);
        var userInterfaceManager = (UserInterfaceManager)application.UserInterfaceManager;

        // Command bars are reset before environments. The sketch check compares against the very
        // bar object made by the first reset, so the bar added to the environment is the one that
        // holds the button.
        userInterfaceManager.ResetCommandBars();
        userInterfaceManager.ResetEnvironments();

        var bar = (CommandBar)application.UserInterfaceManager.CommandBars["RalleVan:Toolbar"];
        Assert.Equal(new[] { "RalleVan:Export3dPdfBtn" }, bar.Controls.Cast<CommandControl>().Select(control => control.InternalName));
        var sketchBars = userInterfaceManager.Environments.Cast<Environment>()
            .Single(environment => environment.InternalName == "PMxPartSketchEnvironment").PanelBar.CommandBarList.Cast<object>();
        Assert.Equal(new object[] { bar }, sketchBars);
    }
}
