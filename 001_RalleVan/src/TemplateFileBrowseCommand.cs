using System.Runtime.Versioning;
using RalleVan.Properties;

namespace RalleVan;

/// <summary>
/// Template File Browse Command
/// </summary>
public class TemplateFileBrowseCommand : BasicCommand
{
    private readonly PdfExportViewModel viewModel;
    private readonly Inventor.Application inventorApplication;

    /// <summary>
    /// Template File Browse Command constructor.
    /// </summary>
    /// <param name="viewModel">The view model</param>
    /// <param name="inventorApplication">the running Inventor application object</param>
    public TemplateFileBrowseCommand(PdfExportViewModel viewModel, Inventor.Application inventorApplication)
    {
        this.viewModel = viewModel;
        this.inventorApplication = inventorApplication;
        SetCanExecute(true);
    }

    /// <inheritdoc/>
    public override void Execute(object parameter)
    {
        var oldFile = viewModel.TemplateFile;
        // Passes the current template as the starting file; the true argument differs from the
        // output browser's false, which selects the dialog mode for an existing file.
        var path = InventorUtils.GetFile(inventorApplication, Resources.Please_select_a_PDF_template_file, "PDF Template Files (*.pdf)|*.pdf", true, oldFile);
        // An empty result means the dialog was dismissed, so the current template is kept.
        if (!string.IsNullOrEmpty(path))
            viewModel.TemplateFile = path;
    }
}
