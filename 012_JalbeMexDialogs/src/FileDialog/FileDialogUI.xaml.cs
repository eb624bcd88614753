/*
 * Runs the file dialog window over a FileDialogData shared with the opening program. The
 * constructor restores saved settings, labels the controls from the bridge's string resources,
 * binds the combos and lists to the data's collections and navigates to CurrentDir. Typed text
 * (OK, or Enter in the address box) and opened files go through a FileDialogPathResolver. When it
 * finishes, it either navigates to a resolved folder, accepts the files or shows a warning.
 * Accepting records the chosen files, the name history and the recent folders and sets
 * DialogResult; closing cancels any running resolver and writes the settings back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using JalbeMex.Dialogs.FileDialog.Control;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// The file dialog window. The opening program fills a FileDialogData, shows the window with
    /// ShowDialog and, on true, reads FileDialogData.FileNames. Settings are read from and written
    /// to FileDialogSettings.xml in settingsFolder.
    /// </summary>
    public partial class FileDialogUI : Window
    {
        public FileDialogUI(FileDialogData fileDialogData, string settingsFolder)
        {
            // Must run first: every named control used below (OKButton, AddressCombo, FileList…)
            // exists only after it.
            InitializeComponent();
            FileDialogData = fileDialogData;
            FileDlgTheme = new FileDialogTheme(this);
            _SettingsFolder = settingsFolder;

            // Read before the window shows, so that it opens where it was closed
            var presetter = FileDialogPresetter.ReadSettingsAsync(_SettingsFolder).Result;
            // A null presetter means nothing was read, and the window keeps its own startup
            // placement. Manual placement lets a position set by the presetter stand instead of
            // being replaced by centring.
            if (presetter != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                presetter.SyncToDialogPosition(this);
                presetter.SyncToDialogLayouts(this);
            }

            // The title and OK button text depend on IsOpenFileDialog, through the resource keys
            // OpenTitle/SaveTitle and OpenButton/SaveButton.
            Title = _Bridge.GetStringResource(FileDialogData.IsOpenFileDialog ? "OpenTitle" : "SaveTitle");
            OKButton.Content = _Bridge.GetStringResource(FileDialogData.IsOpenFileDialog ? "OpenButton" : "SaveButton");
            CancelButton.Content = _Bridge.GetStringResource("CancelButton");
            NavPaneSwitchButton.Content = _Bridge.GetStringResource("SwitchTree");
            PreviewTab.Header = _Bridge.GetStringResource("PreviewTab");
            RecentFoldersTab.Header = _Bridge.GetStringResource("RecentFoldersTab");

            // The address box items and the file name history are ObservableCollections, so
            // AddHead and Insert calls made later show up in the combos without rebinding.
            AddressCombo.ItemsSource = FileDialogData.AddressHandler.AddressBox.Items;
            FileNameCombo.ItemsSource = FileDialogData.FileNameHistory;
            FileExtCombo.ItemsSource = FileDialogData.Filter.Items;
            FileExtCombo.SelectedIndex = FileDialogData.Filter.SelectedIndex;
            PreviewTabs.SelectedIndex = FileDialogData.LastSelectedTabItemIndex;
            // Shows only the paths (Item1), as a list copied now; later changes to RecentFolders
            // do not reach it.
            RecentFolderList.ItemsSource = FileDialogData.RecentFolders.Select(folder => folder.Item1).ToList();
            FileList.ContextMenu = FileDialogResources.GetResourceContextMenu("FileListContextMenu");
            // The Open and Refresh commands reuse the same paths as a double-click and a filter
            // change.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Open, (sender, e) => _OpenSelectedItem()));
            CommandBindings.Add(new CommandBinding(NavigationCommands.Refresh, (sender, e) => _FillFileList()));

            _FillNavPane();
            // The start folder is its own only history entry, which puts it at the top of the
            // address box.
            _Navigate(FileDialogData.CurrentDir, new[] { FileDialogData.CurrentDir });
        }

        public FileDialogData FileDialogData { get; }

        public FileDialogTheme FileDlgTheme { get; }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The base raises Closing; if a handler cancelled it, the window stays open and
            // nothing is saved.
            base.OnClosing(e);
            if (e.Cancel)
            {
                return;
            }
            // No answer may arrive for a closed window
            _Resolver?.Cancel();

            // Copied into FileDialogData before the settings are taken from the dialog, so the
            // next opening can restore the tab.
            FileDialogData.LastSelectedTabItemIndex = PreviewTabs.SelectedIndex;
            var presetter = new FileDialogPresetter();
            presetter.SyncFromDialog(this);
            // Waits for the write so the file exists before the window is gone.
            presetter.WriteSettingsAsync(_SettingsFolder).Wait();
        }

        #region Resolving typed text
        // The resolver raises ResolverFinished on this (the UI) thread; a newer request cancels the
        // one still running.
        private FileDialogPathResolver _StartResolver()
        {
            // Each request gets a new resolver; the previous one is cancelled so that only the
            // newest finishes into this window.
            _Resolver?.Cancel();
            _Resolver = new FileDialogPathResolver(this, FileDialogData);
            _Resolver.ResolverFinished += _Resolver_ResolverFinished;
            return _Resolver;
        }

        private void _Resolver_ResolverFinished(object sender, EventArgs e)
        {
            var args = (PathResolverFinishedEventArgs)e;
            // A non-zero id list means the text resolved to a folder, so the dialog navigates
            // there. Zero means a file list or a failure, described by Result.
            if (args.ResolvedPIDL != IntPtr.Zero)
            {
                // The folder's id list is ours to free
                NativeMethods.ILFree(args.ResolvedPIDL);
                if (!string.IsNullOrEmpty(args.ResolvedFilterSpec))
                {
                    // A wildcard that came with the folder replaces the selected filter for the
                    // list.
                    _ListFilterSpec = new[] { args.ResolvedFilterSpec };
                }
                _Navigate(args.ResolvedFullPath, args.PathListForHistory);
                return;
            }

            // The resource name is the result's enum name, and the resolved text fills its {0}.
            var message = string.Format(_Bridge.GetStringResource(args.Result.ToString()), args.ResolvingPath);
            switch (args.Result)
            {
                case EPathNameResult.OK:
                    // OK with an empty list does nothing, and the dialog stays open.
                    if (args.FullFilePathList.Count > 0)
                    {
                        _Accept(args.FullFilePathList, args.PathListForHistory);
                    }
                    break;
                case EPathNameResult.FileAlreadyExists:
                    // Yes accepts the existing file anyway; No leaves the dialog open.
                    if (MessageBox.Show(this, message, Title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        _Accept(args.FullFilePathList, args.PathListForHistory);
                    }
                    break;
                default:
                    MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
            }
        }

        private void _Accept(List<string> fullFilePathList, List<string> pathListForHistory)
        {
            // Replaces any earlier result rather than adding to it.
            FileDialogData.FileNames.Clear();
            FileDialogData.FileNames.AddRange(fullFilePathList);
            // Works in reverse with Insert(0) so the first path ends on top: for [a, b], b goes in
            // first and then a, giving a, b, …. The Remove before each Insert keeps a path from
            // appearing twice.
            foreach (var path in pathListForHistory.AsEnumerable().Reverse())
            {
                FileDialogData.FileNameHistory.Remove(path);
                FileDialogData.FileNameHistory.Insert(0, path);
            }

            // The first file's folder becomes the newest recent folder, replacing any entry equal
            // to it when case is ignored.
            var folder = Path.GetDirectoryName(fullFilePathList[0]);
            FileDialogData.RecentFolders.RemoveAll(recent => string.Equals(recent.Item1, folder, StringComparison.OrdinalIgnoreCase));
            FileDialogData.RecentFolders.Insert(0, (folder, Path.GetFileName(folder)));
            // Trims to the maximum: with a maximum of 10 and 11 entries, RemoveRange(10, 1) drops
            // the oldest.
            if (FileDialogData.RecentFolders.Count > FileDialogData.MaxCountOfRecentFolders)
            {
                FileDialogData.RecentFolders.RemoveRange(FileDialogData.MaxCountOfRecentFolders, FileDialogData.RecentFolders.Count - FileDialogData.MaxCountOfRecentFolders);
            }
            // Setting DialogResult closes the modal window, which runs OnClosing and saves the
            // settings.
            DialogResult = true;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Several names are typed in quotes: "a.ipt" "b.ipt"
            var text = FileNameCombo.Text;
            // "\"a.ipt\" \"b.ipt\"" gives [a.ipt, b.ipt]; text with no quoted part, such as
            // bracket.ipt, is passed whole as one entry.
            var pathList = Regex.Matches(text, "\"([^\"]*)\"").Cast<Match>().Select(match => match.Groups[1].Value).ToList();
            if (pathList.Count == 0)
            {
                pathList.Add(text);
            }
            _StartResolver().ParseAsDirectoryFileAsync(false, pathList);
        }

        private void AddressCombo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Marks the key handled so no other handler acts on this Enter.
                e.Handled = true;
                _StartResolver().ParseAsDirectoryAsync(true, AddressCombo.Text);
            }
        }
        #endregion

        #region Folder and file list
        private void _Navigate(string folder, IEnumerable<string> pathListForHistory)
        {
            // CurrentDir is set before the list is filled because _FillFileList reads it.
            FileDialogData.CurrentDir = folder;
            // Reversed for the same reason as in _Accept: AddHead puts each path on top, so the
            // first path ends highest.
            foreach (var path in pathListForHistory.Reverse())
            {
                FileDialogData.AddressHandler.AddressBox.AddHead(path);
            }
            AddressCombo.Text = folder;
            _FillFileList();
        }

        private void _FillFileList()
        {
            // A typed wildcard spec takes precedence over the selected filter; an empty spec lists
            // every file. Folders are always listed, and a folder that does not exist gives an
            // empty list.
            var specs = _ListFilterSpec ?? FileDialogData.Filter.GetSelectedFilterSpec();
            var items = new List<FileListItem>();
            if (Directory.Exists(FileDialogData.CurrentDir))
            {
                foreach (var folder in Directory.GetDirectories(FileDialogData.CurrentDir))
                {
                    items.Add(new FileListItem(folder, true, _Bridge.GetFileIcon(folder)));
                }
                foreach (var file in Directory.GetFiles(FileDialogData.CurrentDir))
                {
                    if (specs.Length == 0 || FileDialogUtil.IsMatchFilterSpecItems(file, specs))
                    {
                        items.Add(new FileListItem(file, false, _Bridge.GetFileIcon(file)));
                    }
                }
            }
            FileList.ItemsSource = items;
        }

        private void _OpenSelectedItem()
        {
            // Does nothing when no file list item is selected.
            if (!(FileList.SelectedItem is FileListItem item))
            {
                return;
            }
            if (item.IsFolder)
            {
                _Navigate(item.FullPath, new[] { item.FullPath });
            }
            else
            {
                // An opened file takes the same resolver route as typed names, so it is accepted
                // only through ResolverFinished.
                _StartResolver().ParseAsFileAsync(new List<string> { item.FullPath });
            }
        }

        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            _OpenSelectedItem();
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = FileList.SelectedItem as FileListItem;
            // Shows the item's icon as the preview; with no selection the preview is cleared.
            PreviewImage.Source = item?.Icon;
            if (item != null && !item.IsFolder)
            {
                // Set by the program: the text handler must not take it for typing
                using (new DataSetterLock(_COMBO_CATEGORY, _FILE_NAME_ID))
                {
                    // TextChanged fires while the lock is held, so FileNameCombo_TextChanged
                    // leaves this selection in place.
                    FileNameCombo.Text = item.Name;
                }
            }
        }

        private void FileNameCombo_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typed text no longer names the selected file
            if (!DataSetterLock.IsLocked(_COMBO_CATEGORY, _FILE_NAME_ID))
            {
                // Unselecting raises FileList_SelectionChanged with no item, which clears the
                // preview and leaves the typed text alone.
                FileList.UnselectAll();
            }
        }

        private void FileExtCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing a filter drops any typed wildcard spec and refills the list with the new
            // filter.
            FileDialogData.Filter.SelectedIndex = FileExtCombo.SelectedIndex;
            _ListFilterSpec = null;
            _FillFileList();
        }
        #endregion

        #region Navigation pane and recent folders
        private void _FillNavPane()
        {
            NavPaneSwitchButton.IsEnabled = FileDialogData.IsNavPaneContentTypeSwitchable;
            if (FileDialogData.NavPaneContentCurrentType == FileDialogNavPaneContentType.InventorWorkspaceTree)
            {
                var workspace = FileDialogData.WorkspaceDir;
                // Lists the workspace followed by its direct subfolders. A workspace that is
                // missing or null gives an empty pane.
                NavPane.ItemsSource = Directory.Exists(workspace) ? new[] { workspace }.Concat(Directory.GetDirectories(workspace)).ToList() : new List<string>();
            }
            else
            {
                // Any other type, including LastUsedTree, shows the logical drives.
                NavPane.ItemsSource = Directory.GetLogicalDrives();
            }
        }

        private void NavPaneSwitchButton_Click(object sender, RoutedEventArgs e)
        {
            // Switches between the two trees; starting from LastUsedTree, the first click gives
            // InventorWorkspaceTree.
            FileDialogData.NavPaneContentCurrentType = FileDialogData.NavPaneContentCurrentType == FileDialogNavPaneContentType.InventorWorkspaceTree
                ? FileDialogNavPaneContentType.WindowsNavigationTree
                : FileDialogNavPaneContentType.InventorWorkspaceTree;
            _FillNavPane();
        }

        private void NavPane_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Pane items are plain path strings, and each navigation records the chosen path as
            // its only history entry.
            if (NavPane.SelectedItem is string folder)
            {
                _Navigate(folder, new[] { folder });
            }
        }

        private void RecentFolderList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (RecentFolderList.SelectedItem is string folder)
            {
                _Navigate(folder, new[] { folder });
            }
        }
        #endregion

        internal sealed class FileListItem
        {
            public FileListItem(string fullPath, bool isFolder, ImageSource icon)
            {
                FullPath = fullPath;
                // Name is the last path segment, which the selection handler copies into the file
                // name box.
                Name = Path.GetFileName(fullPath);
                IsFolder = isFolder;
                Icon = icon;
            }

            public string FullPath { get; }
            public string Name { get; }
            public bool IsFolder { get; }
            public ImageSource Icon { get; }
        }

        /// <summary>
        /// Both the selection handler and the text handler use this category and id pair with
        /// DataSetterLock, so the two must match.
        /// </summary>
        private const int _COMBO_CATEGORY = 1;
        private const int _FILE_NAME_ID = 1;

        /// <summary>
        /// Supplies the dialog's strings and the icons of the file list.
        /// </summary>
        private readonly IFileDialogBridge _Bridge = new FileDialog303Bridge();
        private readonly string _SettingsFolder;
        /// <summary>
        /// The resolver of the latest request; _StartResolver replaces it, and closing cancels it.
        /// </summary>
        private FileDialogPathResolver _Resolver;
        // A wildcard typed in the file name box filters the list until another filter is picked
        private string[] _ListFilterSpec;
    }
}
