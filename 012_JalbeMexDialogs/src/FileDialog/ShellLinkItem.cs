using System;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// A shortcut (.lnk) and what FileDialogUtil.GetShellLinkInfo read from it. The target id
    /// list is owned here and freed on reset and dispose.
    /// </summary>
    internal class ShellLinkItem : IDisposable
    {
        public string LinkFullPath { get; set; } = string.Empty;
        public string TargetFullPath { get; set; } = string.Empty;
        public IntPtr TargetPIDL { get; set; } = IntPtr.Zero;

        // SFGAO attributes: SFGAO_LINK once the file loaded as a shortcut, with the target's
        // SFGAO_FOLDER or SFGAO_STREAM
        public int Flag { get; set; }

        public void ResetResult()
        {
            _FreeTargetPIDL();
            TargetFullPath = string.Empty;
            Flag = 0;
        }

        public void Dispose()
        {
            _FreeTargetPIDL();
        }

        private void _FreeTargetPIDL()
        {
            if (TargetPIDL != IntPtr.Zero)
            {
                NativeMethods.ILFree(TargetPIDL);
                TargetPIDL = IntPtr.Zero;
            }
        }
    }
}
