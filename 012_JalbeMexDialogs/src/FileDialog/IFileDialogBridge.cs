using System.Windows.Media;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// Icons and strings the dialog window shows.
    /// </summary>
    internal interface IFileDialogBridge
    {
        ImageSource GetFileIcon(string filePath);
        string GetStringResource(string resourceKey);
    }
}
