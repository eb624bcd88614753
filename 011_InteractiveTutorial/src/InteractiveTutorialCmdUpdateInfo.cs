/*
 * Holds a command's internal name with its created and updated version strings, each defaulting to
 * empty.
 */
namespace InteractiveTutorial
{
    public class InteractiveTutorialCmdUpdateInfo
    {
        public string InternalName { get; set; } = string.Empty;
        public string CreatedVersion { get; set; } = string.Empty;
        public string UpdatedVersion { get; set; } = string.Empty;
    }
}
