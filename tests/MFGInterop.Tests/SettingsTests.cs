/*
 * Checks that MFGInteropAddInServer keeps its settings in the current user's registry, under a key
 * built from AddIn.RegistryVersion. A second server instance then reads back what the first wrote.
 * The typed getters fall back to the given default when a value is missing or cannot be read as
 * their type.
 */
using Microsoft.Win32;
using Xunit;

namespace MFGInterop.Tests;

/// <summary>The settings under the installation's key of the user.</summary>
public sealed class SettingsTests
{
    [Fact]
    public void SettingsAreKeptUnderTheInstallationsKeyAndReadBackByTheNextSession()
    {
        using (var addIn = new AddIn())
        {
            Assert.False(addIn.Server.IsLaunchFusionAfterUploadComplete());
            Assert.False(addIn.Server.IsWelcomePaneDisabled(FusionWorkspace.eGenerativeFluidPath));
            addIn.Server.SetLaunchFusionAfterUploadComplete(true);
            addIn.Server.DisableWelcomePane(FusionWorkspace.eGenerativeFluidPath);
            addIn.Server.SetRegStrValue("Folder", "urn:folder");
            addIn.Server.SetRegIntValue("Count", 3);

            using var key = Registry.CurrentUser.OpenSubKey(@"Software\Autodesk\Inventor\" + AddIn.RegistryVersion + @"\MFGI");
            // The disabled welcome pane is stored as the integer 1, under a name that ends with
            // the workspace.
            Assert.Equal(1, key!.GetValue("WelcomePaneDisabledGenerativeFluidPath"));

            var next = new MFGInteropAddInServer();
            Assert.True(next.IsLaunchFusionAfterUploadComplete());
            Assert.True(next.IsWelcomePaneDisabled(FusionWorkspace.eGenerativeFluidPath));
            Assert.False(next.IsWelcomePaneDisabled(FusionWorkspace.eDesignModeling));
            Assert.Equal("urn:folder", next.GetRegStrValue("Folder"));
            Assert.Equal(3, next.GetRegIntValue("Count"));
            Assert.Equal(7, next.GetRegIntValue("Missing", 7));
            // next was built before this write yet sees it, so the getters read the registry on
            // each call instead of caching.
            addIn.Server.SetRegStrValue("Count", "not a number");
            Assert.Equal(7, next.GetRegIntValue("Count", 7));
            Assert.False(next.GetRegBoolValue("Folder"));
        }
    }
}
