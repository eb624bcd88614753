namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// The dialog's end of the link to the program that opened it. FileDialogData.FileDialogInterface
    /// is that program's handle, handed back with each request. Called on the UI thread.
    /// </summary>
    internal sealed class FileDialogTerm
    {
        public static readonly FileDialogTerm Instance = new FileDialogTerm();

        /// <summary>
        /// The save dialog keeps the extension as typed: the suitable one is added by the program
        /// before the file is saved, so the path comes back unchanged.
        /// </summary>
        public void ResolveFileExtension(long fileDialogInterface, string filePath, out string resolvedFilePath)
        {
            resolvedFilePath = filePath;
        }
    }
}
