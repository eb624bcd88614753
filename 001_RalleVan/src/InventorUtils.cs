using System;
using System.IO;
using System.Runtime.Versioning;
using Application = Inventor.Application;

namespace RalleVan;

/// <summary>
/// Host helpers: the host's file dialog, the active document's file, the STEP export.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class InventorUtils
{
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

    // Phase 2 of issue 3: the STEP export of the active document.
    public static void ExportToStep(Application inventorApplication, string path, StepOptionsViewModel options) =>
        throw new NotImplementedException();
}
