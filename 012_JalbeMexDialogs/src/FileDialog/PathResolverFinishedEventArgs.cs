using System;
using System.Collections.Generic;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// What FileDialogPathResolver hands to ResolverFinished. A non-zero ResolvedPIDL belongs to
    /// the handler, which frees it with ILFree.
    /// </summary>
    internal class PathResolverFinishedEventArgs : EventArgs
    {
        public PathResolverFinishedEventArgs(object owner)
        {
            Owner = owner;
        }

        public object Owner { get; }

        public EPathNameResult Result { get; set; } = EPathNameResult.OK;

        // Files the text resolved to
        public List<string> FullFilePathList { get; set; } = new List<string>();

        // The folder the text resolved to, with its id list and any wildcard filter typed after it
        public IntPtr ResolvedPIDL { get; set; } = IntPtr.Zero;
        public string ResolvedFullPath { get; set; } = string.Empty;
        public string ResolvedFilterSpec { get; set; } = string.Empty;

        // The path being resolved when the resolver stopped, for the error message
        public string ResolvingPath { get; set; }

        // Paths to keep in the dialog's histories: a shortcut's own path rather than its target
        public List<string> PathListForHistory { get; set; }
    }
}
