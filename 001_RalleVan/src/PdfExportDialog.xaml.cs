using System.Windows;

namespace RalleVan;

/// <summary>
/// The export dialog. DataContext: PdfExportViewModel, whose commands publish, browse, and close
/// the dialog.
/// </summary>
public partial class PdfExportDialog : Window
{
    public PdfExportDialog()
    {
        // Added here rather than in the markup, which then names no type of this assembly.
        Resources.Add(nameof(RadioBoolToIntConverter), new RadioBoolToIntConverter());
        InitializeComponent();
        Title = Properties.Resources.Export_to_3D_PDF;
    }
}
