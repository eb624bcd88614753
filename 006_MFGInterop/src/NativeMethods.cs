/*
 * Imports user32 SetFocus; SetLastError lets callers read the Win32 error after a call.
 */
using System;
using System.Runtime.InteropServices;

namespace MFGInterop
{
    static class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "SetFocus", SetLastError = true)]
        internal static extern IntPtr SetFocus(IntPtr hWnd);
    }
}
