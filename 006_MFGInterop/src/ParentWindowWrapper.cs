using System;
using System.Windows.Forms;
using MFGInterop;
// ReSharper disable once CheckNamespace
namespace MFGInterop
{
    /// <summary>
    /// Gives Inventor's main frame as owner window for Windows Forms dialogs. The handle is read on
    /// each access.
    /// </summary>
    public sealed class ParentWindowWrapper : IWin32Window
    {
        /// <summary>
        /// Returns the parent window handle
        /// </summary>
        public IntPtr Handle
        {
            get { return (IntPtr)MFGInteropAddInServer.Instance.InventorApplication.MainFrameHWND; }
        }
    }
}
