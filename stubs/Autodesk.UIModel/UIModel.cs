// Stand-in for the host's shared UI model library (assembly AdUIModel): the colour theme that
// panels bind their background to, and the selection button and image controls that panels
// place. The controls are the plain WPF controls they derive from.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Autodesk.UIModel
{
    /// <summary>A control that follows the theme of the shared theme manager.</summary>
    public interface IThemeSupport
    {
    }

    public enum UIMThemeType
    {
        Light,
        Dark,
    }

    /// <summary>The named colours of one theme.</summary>
    public class UIMColorTheme
    {
        private readonly Dictionary<string, object> values;

        public UIMColorTheme(UIMThemeType type, Dictionary<string, object> values)
        {
            Type = type;
            this.values = values;
        }

        public UIMThemeType Type { get; }

        /// <summary>The named value, or null when the theme has none of that name.</summary>
        public object this[string name] => values.TryGetValue(name, out var value) ? value : null;

        public Brush PanelBackground => this["PanelBackground"] as Brush;
    }

    public class UIMThemeManager
    {
        public static UIMThemeManager Instance { get; } = new UIMThemeManager();

        public UIMColorTheme UIMTheme { get; set; } = new UIMColorTheme(UIMThemeType.Light,
            new Dictionary<string, object> { { "PanelBackground", Brushes.White } });
    }

    /// <summary>The state of a select button: how many items are picked, and whether picking is on.</summary>
    public class UIMSelectButton
    {
        public int SelectionCount { get; set; }
        public Visibility Visibility { get; set; }
        public bool IsActive { get; set; }
    }

    public class SelectButton : Button
    {
    }

    public class ToolTipTextBlock : TextBlock
    {
    }

    public class UIMVectorImagePresenter : ContentControl
    {
    }
}
