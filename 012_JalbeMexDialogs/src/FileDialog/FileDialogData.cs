using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JalbeMex.Dialogs.FileDialog.Control;

namespace JalbeMex.Dialogs.FileDialog
{
    /// <summary>
    /// What the program opening FileDialogUI sets (folder, open or save, filters) and what the
    /// dialog keeps while open: histories, navigation pane, recent folders and, after OK, the
    /// chosen files.
    /// </summary>
    public class FileDialogData
    {
        public string CurrentDir { get; set; } = Environment.CurrentDirectory;

        public bool IsOpenFileDialog { get; set; } = true;

        public FileDialogFilter Filter { get; set; } = new FileDialogFilter(string.Empty);

        // Handle of the opening program's file dialog, handed back to it through FileDialogTerm
        public long FileDialogInterface { get; set; }

        // Folder the workspace tree of the navigation pane shows
        public string WorkspaceDir { get; set; }

        public FileDialogNavPaneContentType NavPaneContentDefaultType { get; set; } = FileDialogNavPaneContentType.LastUsedTree;

        public FileDialogNavPaneContentType NavPaneContentCurrentType { get; set; } = FileDialogNavPaneContentType.WindowsNavigationTree;

        public bool IsNavPaneContentTypeSwitchable { get; set; } = true;

        public FileDialogAddressHandler AddressHandler { get; } = new FileDialogAddressHandler();

        // Newest first
        public ObservableCollection<string> FileNameHistory { get; } = new ObservableCollection<string>();

        public int MaxCountOfRecentFolders { get; set; } = 10;

        // (path, name), newest first
        public List<(string, string)> RecentFolders { get; } = new List<(string, string)>();

        public int LastSelectedTabItemIndex { get; set; }

        // Set when the dialog closes with OK
        public List<string> FileNames { get; } = new List<string>();
    }

    public class FileDialogAddressHandler
    {
        public AddressBox AddressBox { get; } = new AddressBox();
    }

    /// <summary>
    /// File type filters in the form Windows file dialogs take,
    /// "Part Files (*.ipt)|*.ipt|All Files (*.*)|*.*": a name, then its patterns joined by ';'.
    /// </summary>
    public class FileDialogFilter
    {
        public FileDialogFilter(string filter)
        {
            var parts = filter.Split('|');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                Items.Add(new KeyValuePair<string, string>(parts[i], parts[i + 1]));
            }
        }

        public List<KeyValuePair<string, string>> Items { get; } = new List<KeyValuePair<string, string>>();

        public int SelectedIndex { get; set; }

        // Empty when there is no filter
        public string[] GetSelectedFilterSpec()
        {
            if (SelectedIndex < 0 || SelectedIndex >= Items.Count)
            {
                return new string[0];
            }
            var specs = Items[SelectedIndex].Value.Split(';');
            for (int i = 0; i < specs.Length; i++)
            {
                specs[i] = specs[i].Trim();
            }
            return specs;
        }
    }
}
