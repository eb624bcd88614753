using System.IO;
using System.Runtime.Versioning;
using Inventor;
using Application = Inventor.Application;

namespace RalleVan;

/// <summary>
/// Host helpers: the host's file dialog, the active document's file, the STEP export.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class InventorUtils
{
    // The host's STEP translator add-in.
    private const string StepTranslatorClientId = "{90AF7F40-0C01-11D5-8E83-0010B541CD80}";

    /// <summary>
    /// Shows the host's file dialog, to open an existing file or to name one to save; returns the
    /// chosen path, empty when the user cancels.
    /// </summary>
    public static string GetFile(Application inventorApplication, string title, string filter, bool openExisting, string initialFile)
    {
        inventorApplication.CreateFileDialog(out var dialog);
        dialog.DialogTitle = title;
        dialog.Filter = filter;
        dialog.FileName = initialFile;
        if (!string.IsNullOrEmpty(initialFile))
            dialog.InitialDirectory = Path.GetDirectoryName(initialFile);
        if (openExisting)
            dialog.ShowOpen();
        else
            dialog.ShowSave();
        return dialog.FileName;
    }

    /// <summary>
    /// The active document's file, empty while it was never saved; null without a document.
    /// </summary>
    public static string GetActiveFileFullPath(Application inventorApplication) =>
        inventorApplication.ActiveDocument?.FullFileName;

    /// <summary>
    /// Saves a copy of the active document as STEP through the host's STEP translator add-in,
    /// with the options under the translator's names; throws when the export fails.
    /// </summary>
    public static void ExportToStep(Application inventorApplication, string path, StepOptionsViewModel options)
    {
        var stepTranslator = (TranslatorAddIn)inventorApplication.ApplicationAddIns[StepTranslatorClientId];
        var context = inventorApplication.TransientObjects.CreateTranslationContext();
        context.Type = IOMechanismEnum.kFileBrowseIOMechanism;
        var stepOptions = inventorApplication.TransientObjects.CreateNameValueMap();
        stepOptions[AutomationInterface.StepApplicationProtocolType] = options.ApplicationProtocolType;
        stepOptions[AutomationInterface.StepAuthor] = options.Author;
        stepOptions[AutomationInterface.StepAuthorization] = options.Authorization;
        stepOptions[AutomationInterface.StepDescription] = options.Description;
        stepOptions[AutomationInterface.StepOrganization] = options.Organization;
        stepOptions[AutomationInterface.StepIncludeSketches] = options.IncludeSketches;
        stepOptions[AutomationInterface.StepExportFitTolerance] = options.ExportFitTolerance;
        var dataMedium = inventorApplication.TransientObjects.CreateDataMedium();
        dataMedium.FileName = path;
        stepTranslator.SaveCopyAs(inventorApplication.ActiveDocument, context, stepOptions, dataMedium);
    }
}
