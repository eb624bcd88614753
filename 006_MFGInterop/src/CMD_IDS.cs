/*
 * Gives each command identifier an explicit integer value, consecutive from zero.
 */
namespace MFGInterop
{
    public enum CMD_IDS
    {
        OpenInFusionWorkspace = 0,
        UpdateFusionNode = 1,
        OpenInFusion = 2,
        DeleteFusionNode = 3,
        OpenInWebBrowser = 4,
        EditFusionNode = 5,
        HowTo = 6,
        UpdateOpenInFusion = 7,
        FDXImport = 8,
    }
}
