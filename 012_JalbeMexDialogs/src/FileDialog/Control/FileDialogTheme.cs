/*
 * Sets the dialog window's background and foreground brushes each time ThemeMode is assigned. Dark
 * gets a fixed RGB background and white-smoke text, and any other mode gets the system window
 * brushes.
 */
using System.Windows;
using System.Windows.Media;

namespace JalbeMex.Dialogs.FileDialog.Control
{
    /// <summary>
    /// Colours of the dialog window for its theme mode.
    /// </summary>
    public class FileDialogTheme
    {
        public FileDialogTheme(Window window)
        {
            _Window = window;
        }

        public FileDialogThemeMode ThemeMode
        {
            get { return _ThemeMode; }
            set
            {
                _ThemeMode = value;
                if (_ThemeMode == FileDialogThemeMode.Dark)
                {
                    _Window.Background = new SolidColorBrush(Color.FromRgb(0x3B, 0x44, 0x53));
                    _Window.Foreground = Brushes.WhiteSmoke;
                }
                else
                {
                    _Window.Background = SystemColors.WindowBrush;
                    _Window.Foreground = SystemColors.WindowTextBrush;
                }
            }
        }

        private readonly Window _Window;
        /// <summary>
        /// Starts as Light without going through the setter, so the window's brushes change only
        /// once ThemeMode is set; a window whose theme is never set keeps the colours it already
        /// had.
        /// </summary>
        private FileDialogThemeMode _ThemeMode = FileDialogThemeMode.Light;
    }
}
