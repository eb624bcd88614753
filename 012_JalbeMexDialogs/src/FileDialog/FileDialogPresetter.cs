/*
 * Persists file dialog preferences as XML in a settings folder and copies them to and from a
 * FileDialogUI. SyncFromDialog captures window geometry, theme, tree types, address and file name
 * history, recent folders, column widths and the last tab, and WriteSettingsAsync serializes them.
 * ReadSettingsAsync deserializes a saved instance, after which SyncToDialogPosition and
 * SyncToDialogLayouts push the values back to a dialog. Reading and writing run on the thread pool
 * and swallow every exception, so a missing or unreadable file yields null and a failed save
 * leaves no trace.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Threading.Tasks;
using System.IO;
using JalbeMex;
using static JalbeMex.IPC.Utility;
using JalbeMex.Dialogs.FileDialog;
using JalbeMex.Dialogs.FileDialog.Control;
using JalbeMex.Dialogs.FileDialog.Pressetter;

using Rectangle = System.Drawing.Rectangle;
using Color = System.Drawing.Color;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// XmlSerializer writes the root as "FileDialog" with no namespace, and the element names below
    /// form the file's schema, so changing them changes the file format.
    /// </summary>
    [XmlRoot(Namespace = "", ElementName = "FileDialog", IsNullable = true)]

    public sealed class FileDialogPresetter
    {
        #region xml definition
        /// <summary>
        /// The getter emits an XML comment on each save, and the empty setter makes deserialization
        /// discard it, so comment text in a read file never affects the settings.
        /// </summary>
        [XmlAnyElement("DialogWindowComment")]
        public XmlComment DialogWindowComment
        {
            get { return (new XmlDocument()).CreateComment("The schema of this file is subject to change without notice and is not guaranteed to remain the same from one release to the next"); }
            set { }
        }

        [XmlAnyElement("BrowserTreeComment")]
        public XmlComment BrowserTreeComment
        {
            get { return (new XmlDocument()).CreateComment("Default tree type could be: \n\t0: Last Used Tree\n\t1: Windows Navigation Tree\n\t2: Inventor Workspace Tree"); }
            set { }
        }

        [XmlElement(ElementName = "LastTabItem")]
        public int LastTabItem { get; set; }

        [XmlElement(ElementName = "DialogWindow")]
        public DialogWindow WindowInfo { get; set; } = new DialogWindow();

        [XmlElement(ElementName = "BrowserTree")]
        public BrowserTree BrowserTreeInfo { get; set; } = new BrowserTree();

        /// <summary>
        /// Serialized as one AddressHistory element holding a Path element for each entry.
        /// </summary>
        [XmlArray("AddressHistory")]
        [XmlArrayItem("Path")]
        public List<string> AddressHistory { get; set; } = new();

        [XmlElement(ElementName = "FileNameBox")]
        public FileNameBox FileNameBox { get; set; } = new FileNameBox();

        [XmlElement(ElementName = "FileExtBox")]
        public FileExtBox FileExtBox { get; set; } = new FileExtBox();

        [XmlElement(ElementName = "RecentFolders")]
        public RecentFolders RecentFolders { get; set; } = new RecentFolders();

        [XmlElement(ElementName = "PreviewThumbnailPanel")]
        public PreviewThumbnailPanel PreviewThumbnailPanel { get; set; } = new PreviewThumbnailPanel();
        #endregion

        #region Preset Read & Write
        /// <summary>
        /// StreamWriter creates or overwrites the file, and any failure, including a missing
        /// settings folder, is silently dropped.
        /// </summary>
        internal Task WriteSettingsAsync(string settingsFolder)
        {
            return Task.Run(() =>
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(FileDialogPresetter));
                    using (var writeStream = new StreamWriter(_GetXMLPath(settingsFolder)))
                    {
                        serializer.Serialize(writeStream, this);
                    }
                }
                catch (Exception)
                {
                    // Failed to save
                }
            });
        }

        /// <summary>
        /// Returns null when the file does not exist or cannot be opened or deserialized, so
        /// callers must handle null before calling the Sync methods.
        /// </summary>
        internal static Task<FileDialogPresetter> ReadSettingsAsync(string settingsFolder)
        {
            return Task.Run(() =>
            {
                try
                {
                    string xmlPath = _GetXMLPath(settingsFolder);
                    if (false == File.Exists(xmlPath))
                    {
                        return null;
                    }
                    XmlSerializer serializer = new XmlSerializer(typeof(FileDialogPresetter));
                    using (FileStream stream = new FileStream(xmlPath, FileMode.Open))
                    {
                        return (FileDialogPresetter)serializer.Deserialize(stream);
                    }
                }
                catch (Exception)
                {
                    // Failed to read perset
                }

                return null;
            });
        }

        private static string _GetXMLPath(string settingsFolder)
        {
            return System.IO.Path.Combine(settingsFolder, _FileName);
        }
        #endregion

        #region sync configration from/to dialog
        /// <summary>
        /// Appends to the lists rather than replacing them, so a freshly constructed instance ends
        /// up holding exactly the dialog's current entries.
        /// </summary>
        internal void SyncFromDialog(FileDialogUI dlg)
        {
            // Save the current window size/position
            WindowInfo.Height = dlg.ActualHeight;
            WindowInfo.Width = dlg.ActualWidth;
            WindowInfo.Top = dlg.Top;
            WindowInfo.Left = dlg.Left;
            WindowInfo.Theme = (int)dlg.FileDlgTheme.ThemeMode;

            // Browser tree
            BrowserTreeInfo.DefaultTreeType = (int)dlg.FileDialogData.NavPaneContentDefaultType;
            BrowserTreeInfo.LastUsedTreeType = (int)dlg.FileDialogData.NavPaneContentCurrentType;

            // Address history
            var items = dlg.FileDialogData.AddressHandler.AddressBox.Items;
            // count starts at 1 and is tested after each add, so at most _MAX_COUNT entries are
            // kept: the 30th add makes count 31 and stops the loop.
            int count = 1;
            foreach (var item in items)
            {
                AddressHistory.Add(item.Text);
                count++;
                if (count > _MAX_COUNT)
                {
                    break;
                }
            }

            // File name box
            FileNameBox.Width = dlg.FileNameBoxColumn.ActualWidth;
            FileExtBox.Width = dlg.FileExtBoxColumn.ActualWidth;

            count = 1;
            foreach (var filename in dlg.FileDialogData.FileNameHistory)
            {
                FileNameBox.FileNameHistory.Add(filename);
                count++;
                if (count > _MAX_COUNT)
                {
                    break;
                }
            }
            
            // Recent folders
            count = 1;
            // Recent folders use the dialog's own limit instead of _MAX_COUNT, and that limit is
            // saved as well so it can be restored.
            RecentFolders.MaxCount = dlg.FileDialogData.MaxCountOfRecentFolders;
            foreach (var folder in dlg.FileDialogData.RecentFolders)
            {
                RecentFolders.Items.Add(new RecentFolders.RecentFolder { Path = folder.Item1, Name = folder.Item2 });
                count++;
                if (count > RecentFolders.MaxCount)
                {
                    break;
                }
            }

            // Preview & thumbnail
            PreviewThumbnailPanel.Width = dlg.ThumbnailColumn.ActualWidth;
            LastTabItem = dlg.FileDialogData.LastSelectedTabItemIndex;
        }

        /// <summary>
        /// Moves the saved rectangle on screen through _EnsureRectVisible first, then applies
        /// width, height, top, left and theme; the saved theme integer is cast straight to
        /// FileDialogThemeMode.
        /// </summary>
        internal void SyncToDialogPosition(FileDialogUI dlg)
        {
            // Check position valid
            _EnsureRectVisible(WindowInfo);

            // Restore window
            dlg.Width = WindowInfo.Width;
            dlg.Height = WindowInfo.Height;
            dlg.Top = WindowInfo.Top;
            dlg.Left = WindowInfo.Left;
            dlg.FileDlgTheme.ThemeMode = (FileDialogThemeMode)WindowInfo.Theme;
        }

        internal void SyncToDialogLayouts(FileDialogUI dlg)
        {
            dlg.FileDialogData.NavPaneContentDefaultType = (FileDialogNavPaneContentType)BrowserTreeInfo.DefaultTreeType;
            // Default tree type could be: 
            //		0: Last Used Tree
            //		1: Windows Navigation Tree
            //		2: Inventor Workspace Tree

            if (dlg.FileDialogData.IsNavPaneContentTypeSwitchable == true)
            {
                switch (dlg.FileDialogData.NavPaneContentDefaultType)
                {
                    case FileDialogNavPaneContentType.LastUsedTree:
                        // For LastUsedTree, only a saved type of 1 or 2 is applied; 0 or any other
                        // value leaves the current type as it is.
                        if ((BrowserTreeInfo.LastUsedTreeType > 0) && (BrowserTreeInfo.LastUsedTreeType < 3))
                        {
                            dlg.FileDialogData.NavPaneContentCurrentType = (FileDialogNavPaneContentType)BrowserTreeInfo.LastUsedTreeType;
                        }
                        break;
                    case FileDialogNavPaneContentType.WindowsNavigationTree:
                    case FileDialogNavPaneContentType.InventorWorkspaceTree:
                        dlg.FileDialogData.NavPaneContentCurrentType = dlg.FileDialogData.NavPaneContentDefaultType;
                        break;
                }
            }

            var addressBox = dlg.FileDialogData.AddressHandler.AddressBox;
            foreach (var item in AddressHistory)
            {
                // Saved addresses are appended in stored order with AddTail, the same order
                // SyncFromDialog read them from the box.
                addressBox.AddTail(item);
            }

            // Set fileNameBox width
            if (FileNameBox.Width > 0.0)
            {
                dlg.FileNameBoxColumn.Width = new System.Windows.GridLength(FileNameBox.Width, System.Windows.GridUnitType.Star);
            }
            if (FileExtBox.Width > 0.0)
            {
                dlg.FileExtBoxColumn.Width = new System.Windows.GridLength(FileExtBox.Width, System.Windows.GridUnitType.Star);
            }

            var fileNameHistory = dlg.FileDialogData.FileNameHistory;
            foreach (var filename in FileNameBox.FileNameHistory)
            {
                fileNameHistory.Add(filename);
            }

            dlg.FileDialogData.MaxCountOfRecentFolders = RecentFolders.MaxCount;
            foreach (RecentFolders.RecentFolder folder in RecentFolders.Items)
            {
                // Entries with an empty path, a network path or a path that no longer exists are
                // dropped on load, and the network test runs first, so shares are never probed
                // here.
                if (!string.IsNullOrEmpty(folder.Path) && !FileDialogUtil.IsNetworkPath(folder.Path) && Path.Exists(folder.Path))
                {
                    dlg.FileDialogData.RecentFolders.Add(new ValueTuple<string, string>(folder.Path, folder.Name));
                }
            }

            // Only restore the saved column width
            if (PreviewThumbnailPanel.Width > 0.0)
            {
                // The thumbnail width is restored in pixels, unlike the star-sized name and
                // extension columns.
                dlg.ThumbnailColumn.Width = new System.Windows.GridLength(PreviewThumbnailPanel.Width);
            }
            dlg.FileDialogData.LastSelectedTabItemIndex = LastTabItem;
        }

        /// <summary>
        /// Converts the saved WPF position and size, truncated to int, to GDI pixels and lets
        /// EnsureRectVisible adjust the rectangle. Only the resulting X and Y are converted back,
        /// so the width and height stay as saved.
        /// </summary>
        private static void _EnsureRectVisible(DialogWindow windowInfo)
        {
            int left;
            int top;
            uint width;
            uint height;

            InterOper.WPFPointToGDIPoint(new System.Windows.Point((int)windowInfo.Left, (int)windowInfo.Top), out left, out top);
            InterOper.WPFSizeToGDISize(new System.Windows.Size((int)windowInfo.Width, (int)windowInfo.Height), out width, out height);

            var visibleRect = EnsureRectVisible(new Rectangle(left, top, (int)width, (int)height));
            var wpfPoint = InterOper.GDIPointToWPFPoint(visibleRect.X, visibleRect.Y);
            windowInfo.Left = wpfPoint.X;
            windowInfo.Top = wpfPoint.Y;
        }
        #endregion

        /// <summary>
        /// Upper limit for saved address history and file name history entries.
        /// </summary>
        private const int _MAX_COUNT = 30;
        private const string _FileName = "FileDialogSettings.xml";
    }
}
