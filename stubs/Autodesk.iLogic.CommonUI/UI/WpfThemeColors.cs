// Stand-in for the rules add-in's shared UI library: theme colours for WPF views, as the callers in
// part 003 read them.
using System.Windows.Media;

namespace Autodesk.iLogic.CommonUI.UI
{
    public static partial class WpfThemeColors
    {
        /// <summary>
        /// Text of the browser panes: light on the dark theme, dark on the light one.
        /// </summary>
        public static Color BrowserTextColor
        {
            get { return ThemeState.IsDarkTheme ? Colors.WhiteSmoke : Colors.Black; }
        }

        public static Brush BrowserTextBrush
        {
            get { return new SolidColorBrush(BrowserTextColor); }
        }
    }
}
