// Stand-in for the rules add-in's shared UI library: the current theme, as the callers in part 003
// read it.
namespace Autodesk.iLogic.CommonUI.UI
{
    public static partial class ThemeState
    {
        /// <summary>
        /// Set by the add-in when the host's theme changes; light by default.
        /// </summary>
        public static bool IsDarkTheme { get; set; }
    }
}
