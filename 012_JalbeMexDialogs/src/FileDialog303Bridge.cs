/*
 * Serves the file dialog a file's shell icon, through a parsed item ID list, and passes string
 * lookups to its resource table.
 */
using System;
using System.Windows.Media;
using JalbeMex.Dialogs.FileDialog;

namespace JalbeMex.Dialogs
{
    class FileDialog303Bridge : IFileDialogBridge
    {
        #region IFileDialogBridge Members

        public ImageSource GetFileIcon(string filePath)
        {
            ImageSource icon = null;
            NativeMethods.SFGAOF attributes = NativeMethods.SFGAOF.SFGAO_NONE;
            IntPtr pidl = IntPtr.Zero;
            // Success is judged by pidl turning nonzero, not by the call's return value.
            NativeMethods.SHParseDisplayName(filePath, IntPtr.Zero, out pidl, NativeMethods.SFGAOF.SFGAO_FILESYSANCESTOR | NativeMethods.SFGAOF.SFGAO_FOLDER | NativeMethods.SFGAOF.SFGAO_STREAM, out attributes);
            if (pidl != IntPtr.Zero)
            {
                try
                {
                    FileDialogUtil.GetIcon(pidl, out icon);
                }
                finally
                {
                    // The ID list from the parse is freed even if the icon lookup throws.
                    NativeMethods.ILFree(pidl);
                }
            }
            // Null when the path did not parse.
            return icon;
        }

        public string GetStringResource(string resourceKey)
        {
            return FileDialogResources.GetResourceString(resourceKey);
        }

        #endregion
    }
}
