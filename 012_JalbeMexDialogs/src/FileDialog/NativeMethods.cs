using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// Windows shell calls of the file dialog.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// These values are the shell's SFGAO bits and can be combined.
        /// </summary>
        [Flags]
        internal enum SFGAOF : uint
        {
            SFGAO_NONE = 0,
            SFGAO_LINK = 0x00010000,
            SFGAO_STREAM = 0x00400000,
            SFGAO_FILESYSANCESTOR = 0x10000000,
            SFGAO_FOLDER = 0x20000000
        }

        /// <summary>
        /// SHGetPathFromIDListW writes up to MAX_PATH characters, so its StringBuilder needs at
        /// least that capacity.
        /// </summary>
        internal const int MAX_PATH = 260;
        internal const uint SHGFI_ICON = 0x000000100;
        internal const uint SHGFI_ATTRIBUTES = 0x000000800;
        internal const uint SHGFI_PIDL = 0x000000008;

        /// <summary>
        /// The layout must match the native SHFILEINFOW. Unicode makes the two strings 260 and 80
        /// wide characters, and the field order must not change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, SFGAOF sfgaoIn, out SFGAOF psfgaoOut);

        [DllImport("shell32.dll")]
        internal static extern IntPtr ILClone(IntPtr pidl);

        /// <summary>
        /// Frees id lists that the caller owns, such as those from SHParseDisplayName, ILClone or
        /// GetIDList.
        /// </summary>
        [DllImport("shell32.dll")]
        internal static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SHGetPathFromIDListW(IntPtr pidl, StringBuilder pszPath);

        /// <summary>
        /// With SHGFI_ICON the returned hIcon belongs to the caller and must be released with
        /// DestroyIcon.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        // Shell link object; only the first two methods of IShellLinkW are called
        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        internal class ShellLink
        {
        }

        /// <summary>
        /// The methods must stay in vtable order. Any later method has to be declared after these
        /// two, with all the ones between them.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        internal interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, uint fFlags);
            void GetIDList(out IntPtr ppidl);
        }
    }
}
