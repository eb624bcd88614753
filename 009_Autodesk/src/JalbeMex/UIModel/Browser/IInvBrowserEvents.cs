/*
 * Declares the shared contracts between a browser control and its host: small enums for search
 * results, tooltip kinds and search progress, a callback interface, a native-handle interface and
 * two Win32 imports for releasing icon and cursor handles. Through the callback interface the
 * control reports pointer, keyboard, selection, expansion, rename, delete and scroll activity on
 * entries or the root. It also asks the host for tooltips, cursors, editable text and node ids.
 * None of these types holds state, and none fixes an order of calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace JalbeMex.UIModel.Browser
{
    /// <summary>
    /// Represents a search result type
    /// </summary>
    internal enum InvBrowserSearchResultType
    {
        /// <summary>
        /// The values 1, 2 and 4 are separate bits, so they can be OR-ed together, and a combined
        /// value such as 3 (NodeName | IProperty) still shows each kind.
        /// </summary>
        NodeName = 1,
        IProperty = 2,
        ExceptionName = 4
    }

    /// <summary>
    /// Represents an Extended Tooltip Type
    /// </summary>
    internal enum InvBrowserExtendedTooltipType
    {
        /// <summary>
        /// Text is 0, so a default-initialized value of this enum is Text.
        /// </summary>
        Text = 0,
        DirectImage = 1,
        XAMLImage = 2
    }

    /// <summary>
    /// Implemented by the host and called by the control. The void members notify the host of
    /// events, while the members that return a value supply answers that the control then acts on.
    /// </summary>
    internal interface IInvBrowserEvents
    {
        void OnMouseEnterBrowser(InvBrowserRoot ctrl);
        void OnBrowserEntryCreating(InvBrowserEntry entry);
        void OnBrowserEntryDestroying(InvBrowserEntry entry);
        /// <summary>
        /// One callback covers both expanding and collapsing, with bExpanded telling them apart.
        /// </summary>
        void OnBrowserEntryExpanded(InvBrowserEntry entry, bool bExpanded, bool bNeedToFill, uint nDepth);
        void OnMouseEnter(InvBrowserEntry entry, BrowserPartEnum part);
        void OnMouseEnterBlankArea(InvBrowserRoot root);
        void OnLButtonDown(InvBrowserEntry entry, BrowserPartEnum part);
        void OnLButtonUp(InvBrowserEntry entry, BrowserPartEnum part);
        void OnRButtonDown(InvBrowserEntry entry, BrowserPartEnum part);
        /// <summary>
        /// This overload takes only the root, separating a right press that is not tied to an entry
        /// from the per-entry overload above.
        /// </summary>
        void OnRButtonDown(InvBrowserRoot root);
        void OnDoubleClickBrowserEntry(InvBrowserEntry entry, BrowserPartEnum part);
        void OnHostedTabActive(InvBrowserRoot root, string tabId, bool bActive);
        /// <summary>
        /// CanRenameNode, GetEditableText and RenameNode make up the rename contract, and
        /// RenameNode returns a bool so the host can report whether it accepted the text.
        /// </summary>
        bool CanRenameNode(InvBrowserEntry entry);
        string GetEditableText(InvBrowserEntry entry);
        bool RenameNode(InvBrowserEntry entry, string text);
        void OnKeyboardDelete(InvBrowserRoot root);
        void NotifyDeleteNode(InvBrowserEntry entry);
        string GetNodeToolTip(InvBrowserEntry entry, BrowserPartEnum part);
        int GetNodeId(InvBrowserEntry entry);
        void OnMouseHoverOver(InvBrowserEntry entry, BrowserPartEnum part);
        void OnContextMenu(InvBrowserRoot root);
        void OnInitDragDrop(InvBrowserRoot root);
        /// <summary>
        /// bSelectedByRMB is optional and defaults to false, and that default is bound at each call
        /// site when the caller compiles.
        /// </summary>
        void OnSelectedNodes(InvBrowserRoot root, List<InvBrowserEntry> entries, bool bSelectedByRMB = false);
        void OnScroll(InvBrowserRoot root, bool bHorizontalScrollBar);
        void OnShowIPropertyDialog(InvBrowserEntry entry);
        void OnClickEditScope(InvBrowserEntry entry);
        void OnClickBlueDot(InvBrowserEntry entry);
        /// <summary>
        /// Lets the host supply the WPF Cursor shown over the root.
        /// </summary>
        Cursor OnQueryCursor(InvBrowserRoot root);
        void TryCloseContextMenu();
        InvBrowserExtendedTooltip GetNodeTextToolTip(InvBrowserEntry entry);
    }

    /// <summary>
    /// Public, unlike the callback interface, so code outside the assembly can expose a native
    /// handle as a 64-bit unsigned value.
    /// </summary>
    public interface INativeConnection
    {
        ulong Handle { get; }
    }

    /// <summary>
    /// Represents the search status
    /// </summary>
    public enum SearchStatus
    {
        /// <summary>
        /// NoSearch is 0, so it is the value of an uninitialized SearchStatus.
        /// </summary>
        NoSearch = 0,
        Searching = 1,
        SearchCompleted = 2,
        SearchCanceled = 3
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Both imports return the Win32 BOOL as an int, where nonzero means the handle was
        /// released and zero means the call failed.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(IntPtr handle);

        [DllImport("user32.dll", EntryPoint = "DestroyCursor")]
        public static extern int DestroyCursor(IntPtr handle);
    }
}
