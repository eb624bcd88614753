using System.Windows.Controls;

namespace RalleVan;

/// <summary>
/// Shows the log that the core tool wrote, read-only.
/// </summary>
public partial class LogViewerControl : UserControl
{
    public LogViewerControl(string log)
    {
        InitializeComponent();
        LogTextBox.Text = log;
    }
}
