// Example for part 012: saves the file dialog's settings (FileDialogSettings.xml) to a folder,
// shows the file and reads it back, as the dialog does when it closes and opens.
// Usage: mono FileDialogSettingsExample.exe [folder]
using System;
using System.IO;
using JalbeMex.Dialogs.FileDialog;
using JalbeMex.Dialogs.FileDialog.Pressetter;

namespace JalbeMex.Dialogs.Example
{
    static class Program
    {
        /// <summary>
        /// Returns 0 when the settings were written and read back, and 1 when reading gives null.
        /// The optional first argument is the folder; without it, a folder under the temp path is
        /// used.
        /// </summary>
        static int Main(string[] args)
        {
            var folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "FileDialogSettingsExample");
            // Creates the folder if it is missing, with no effect if it exists, because the
            // settings file is written into it.
            Directory.CreateDirectory(folder);

            var settings = new FileDialogPresetter { LastTabItem = 1 };
            settings.WindowInfo.Width = 900;
            settings.WindowInfo.Height = 560;
            settings.WindowInfo.Left = 120;
            settings.WindowInfo.Top = 80;
            // Enum values are stored as ints (Dark is 1, LastUsedTree 0, InventorWorkspaceTree 2)
            // and are cast back when printed below, so the output shows their names.
            settings.WindowInfo.Theme = (int)FileDialogThemeMode.Dark;
            settings.BrowserTreeInfo.DefaultTreeType = (int)FileDialogNavPaneContentType.LastUsedTree;
            settings.BrowserTreeInfo.LastUsedTreeType = (int)FileDialogNavPaneContentType.InventorWorkspaceTree;
            settings.AddressHistory.Add(folder);
            // The name and type column widths, 3 and 2, are printed below with a trailing '*', as
            // relative shares.
            settings.FileNameBox.Width = 3;
            settings.FileNameBox.FileNameHistory.Add(Path.Combine(folder, "bracket.ipt"));
            settings.FileExtBox.Width = 2;
            // Allows at most 10 recent folders; the one added is the folder itself, named by its
            // last path segment.
            settings.RecentFolders.MaxCount = 10;
            settings.RecentFolders.Items.Add(new RecentFolders.RecentFolder { Path = folder, Name = Path.GetFileName(folder) });
            settings.PreviewThumbnailPanel.Width = 220;
            // Wait blocks the console thread until writing ends, so the file can be read on the
            // next lines; a failure surfaces here wrapped in an AggregateException.
            settings.WriteSettingsAsync(folder).Wait();

            var xmlPath = Path.Combine(folder, "FileDialogSettings.xml");
            Console.WriteLine("Saved " + xmlPath + ":");
            Console.WriteLine(File.ReadAllText(xmlPath));

            // Result blocks in the same way, and a null result counts as failure.
            var read = FileDialogPresetter.ReadSettingsAsync(folder).Result;
            if (read == null)
            {
                Console.WriteLine("The settings could not be read back.");
                return 1;
            }
            Console.WriteLine("Read back:");
            Console.WriteLine($"  window {read.WindowInfo.Width} x {read.WindowInfo.Height} at ({read.WindowInfo.Left}, {read.WindowInfo.Top}), theme {(FileDialogThemeMode)read.WindowInfo.Theme}");
            Console.WriteLine($"  tree: default {(FileDialogNavPaneContentType)read.BrowserTreeInfo.DefaultTreeType}, last used {(FileDialogNavPaneContentType)read.BrowserTreeInfo.LastUsedTreeType}");
            Console.WriteLine($"  address history: {string.Join(", ", read.AddressHistory)}");
            Console.WriteLine($"  file name history: {string.Join(", ", read.FileNameBox.FileNameHistory)}");
            foreach (var recent in read.RecentFolders.Items)
            {
                Console.WriteLine($"  recent folder: {recent.Name} ({recent.Path}), at most {read.RecentFolders.MaxCount}");
            }
            Console.WriteLine($"  columns: file name {read.FileNameBox.Width}*, type {read.FileExtBox.Width}*, thumbnail {read.PreviewThumbnailPanel.Width}; last tab {read.LastTabItem}");
            return 0;
        }
    }
}
