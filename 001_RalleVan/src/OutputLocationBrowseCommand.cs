using System.Runtime.Versioning;
using RalleVan.Properties;

namespace RalleVan;

/// <summary>
/// Output File Location Command
/// </summary>
public class OutputLocationBrowseCommand : BasicCommand
{
    private readonly PdfExportViewModel viewModel;
    private readonly Inventor.Application inventorApplication;

    /// <summary>
    /// Output File Location Command constructor.
    /// </summary>
    /// <param name="viewModel">The view model</param>
    /// <param name="inventorApplication">the running Inventor application object</param>
    public OutputLocationBrowseCommand(PdfExportViewModel viewModel, Inventor.Application inventorApplication)
    {
        this.viewModel = viewModel;
        this.inventorApplication = inventorApplication;
        SetCanExecute(true);
    }

    /// <inheritdoc/>
    public override void Execute(object parameter)
    {
        var oldFile = viewModel.OutputPath;
        // Passes false, unlike the template browser, so the dialog is used to choose where to save
        // rather than to pick an existing file.
        var path = InventorUtils.GetFile(inventorApplication, Resources.Please_select_the_output_path, "PDF Files (*.pdf)|*.pdf", false, oldFile);
        // If the dialog is cancelled the previous output path stays in place.
        if (!string.IsNullOrEmpty(path))
            viewModel.OutputPath = path;
    }
}
