/*
 * Checks what activation puts on the host's Part and Assembly ribbons, that deactivation takes it
 * away, when buttons are enabled for the opened document, and that a theme change swaps icons.
 * Each test makes its own AddIn and looks up ribbons, tabs, panels and button definitions by
 * internal name.
 */
using System.Linq;
using Inventor.InMemory;
using Xunit;

namespace MFGInterop.Tests;

/// <summary>Load and unload, the environment and document changes, and the theme.</summary>
public sealed class LoadTests
{
    /// <summary>
    /// Internal names of a ribbon's tabs in order; the add-in's tab comes after the host's online
    /// tab.
    /// </summary>
    private static string[] Tabs(AddIn addIn, string ribbon) =>
        addIn.App.UserInterfaceManager.Ribbons[ribbon].RibbonTabs.Cast<RibbonTab>().Select(tab => tab.InternalName).ToArray();

    [Fact]
    public void ActivatePutsTheTabWithItsPanelsAndButtonsOnThePartAndAssemblyRibbons()
    {
        using var addIn = new AddIn();

        foreach (var ribbon in new[] { "Part", "Assembly" })
        {
            Assert.Equal(new[] { "id_OnlineTab", "id_TabMFGInterop" }, Tabs(addIn, ribbon));
            var tab = addIn.App.UserInterfaceManager.Ribbons[ribbon].RibbonTabs["id_TabMFGInterop"];
            Assert.Equal("O3", tab.KeyTip);
            var panels = tab.RibbonPanels.Cast<RibbonPanel>().ToList();
            Assert.Equal(new[] { "id_panelGenerative", "id_panelSimulation", "id_panelManufacturing", "id_panelDesign" },
                panels.Select(panel => panel.InternalName));
            // The four panels hold 17 controls in all, counting slideout controls, and the
            // simulation panel keeps 6 of them behind its slideout.
            Assert.Equal(17, panels.Sum(panel => panel.CommandControls.Count + panel.SlideoutControls.Count));
            Assert.Equal(6, panels[1].SlideoutControls.Count);
            Assert.Equal("I", panels[1].SlideOutKeyTip);
        }
        Assert.Equal("GS", addIn.App.UserInterfaceManager.Ribbons["Part"].RibbonTabs["id_TabMFGInterop"].RibbonPanels["id_panelGenerative"]
            .CommandControls["Autodesk:MFGInterop:SendToFusionWorkspaceCmd:eGenerativeStructuralComponent"].KeyTip);
    }

    [Fact]
    public void DeactivateTakesTheTabAway()
    {
        using var addIn = new AddIn();

        addIn.Server.Deactivate();

        // After Deactivate only the host's online tab remains on both ribbons.
        Assert.Equal(new[] { "id_OnlineTab" }, Tabs(addIn, "Part"));
        Assert.Equal(new[] { "id_OnlineTab" }, Tabs(addIn, "Assembly"));
        // Activates again on a fresh application so that the fixture's Dispose, which deactivates,
        // finds an active add-in.
        addIn.Server.Activate(new ApplicationAddInSite(new Application()), true);
    }

    [Fact]
    public void TheButtonsAreEnabledOnlyForAModifiablePartOrAssemblyAndManualInspectionOnlyForAPart()
    {
        using var addIn = new AddIn();
        const string inspection = "Autodesk:MFGInterop:SendToFusionWorkspaceCmd:eManufactureManualInspection";
        const string additive = "Autodesk:MFGInterop:SendToFusionWorkspaceCmd:eManufactureAdditive";

        // Each block checks the buttons for the document opened last.
        addIn.Open("bracket.ipt");
        Assert.True(addIn.Button(additive).Enabled);
        Assert.True(addIn.Button(inspection).Enabled);
        Assert.True(addIn.Button("Autodesk:MFGInterop:DeleteIFIBrowserNode").Enabled);

        addIn.Open("frame.iam");
        Assert.True(addIn.Button(additive).Enabled);
        Assert.False(addIn.Button(inspection).Enabled);

        // A document that isn't modifiable disables both sending and updating.
        addIn.Open("readonly.iam", "{ \"IsModifiable\": false }");
        Assert.False(addIn.Button(additive).Enabled);
        Assert.False(addIn.Button("Autodesk:MFGInterop:UpdateIFIBrowserNode").Enabled);

        // A substitute model state disables sending even though this file doesn't set IsModifiable
        // to false.
        addIn.Open("substitute.iam", "{ \"ComponentDefinition\": { \"ModelStates\": [ { \"Name\": \"Substitute1\", \"ModelStateType\": \"kSubstituteModelStateType\" } ] } }");
        Assert.False(addIn.Button(additive).Enabled);
    }

    [Fact]
    public void AThemeChangeGivesEveryWorkspaceButtonNewIcons()
    {
        using var addIn = new AddIn();
        var button = addIn.Button("Autodesk:MFGInterop:SendToFusionWorkspaceCmd:eDesignModeling");
        var lightIcon = button.LargeIcon;
        Assert.NotNull(lightIcon);

        // After the host's theme change the add-in records the new theme, and its buttons hold new
        // icon objects.
        addIn.App.ChangeTheme(Inventor.ApplicationFrameColorTypeEnum.kApplicationFrameColorDarkType);

        Assert.Equal(Inventor.ApplicationFrameColorTypeEnum.kApplicationFrameColorDarkType, addIn.Server.ActiveTheme);
        Assert.NotSame(lightIcon, button.LargeIcon);
        Assert.NotNull(button.StandardIcon);
    }
}
