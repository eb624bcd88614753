/*
 * Writes the file dialog's settings to FileDialogSettings.xml in a folder and reads them back,
 * checking that numbers, enum values, histories and recent folders survive. A second test checks
 * failure paths: a missing or truncated file reads back as null, and writing into a missing folder
 * neither throws nor creates that folder. Each test gets its own temp folder, created in the
 * constructor and deleted recursively in Dispose, which xUnit calls after every test.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using JalbeMex.Dialogs.FileDialog;
using JalbeMex.Dialogs.FileDialog.Pressetter;
using Xunit;

namespace InvDialogs.Tests
{
    public class FileDialogPresetterTests : IDisposable
    {
        /// <summary>
        /// The GUID in the name keeps folders of separate tests and runs from colliding.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "InvDialogsTests-" + Guid.NewGuid().ToString("N"));

        public FileDialogPresetterTests()
        {
            Directory.CreateDirectory(_Folder);
        }

        public void Dispose()
        {
            Directory.Delete(_Folder, true);
        }

        [Fact]
        public async Task SavedSettingsReadBackWithHistoriesAndRecentFolders()
        {
            var settings = new FileDialogPresetter { LastTabItem = 1 };
            settings.WindowInfo.Width = 900;
            // A negative, fractional value checks that doubles keep their sign and fraction
            // through the XML.
            settings.WindowInfo.Left = -20.5;
            settings.WindowInfo.Theme = (int)FileDialogThemeMode.Dark;
            settings.BrowserTreeInfo.LastUsedTreeType = (int)FileDialogNavPaneContentType.InventorWorkspaceTree;
            settings.AddressHistory.Add(_Folder);
            settings.AddressHistory.Add(Path.GetTempPath());
            settings.FileNameBox.Width = 3;
            settings.FileNameBox.FileNameHistory.Add("bracket.ipt");
            // The "&" has to be escaped in XML and must come back unchanged.
            settings.FileNameBox.FileNameHistory.Add("plate & bolt.iam");
            settings.FileExtBox.Width = 2;
            settings.RecentFolders.MaxCount = 5;
            settings.RecentFolders.Items.Add(new RecentFolders.RecentFolder { Path = _Folder, Name = "parts" });
            settings.PreviewThumbnailPanel.Width = 220;

            await settings.WriteSettingsAsync(_Folder);
            var xml = File.ReadAllText(Path.Combine(_Folder, "FileDialogSettings.xml"));
            var read = await FileDialogPresetter.ReadSettingsAsync(_Folder);

            // The written file carries an explanatory comment on the tree types besides the data.
            Assert.Contains("<!--Default tree type could be:", xml);
            Assert.Equal(900, read.WindowInfo.Width);
            Assert.Equal(-20.5, read.WindowInfo.Left);
            Assert.Equal((int)FileDialogThemeMode.Dark, read.WindowInfo.Theme);
            // The tree type is stored as its int value, and the enum member written here is
            // expected to read back as 2.
            Assert.Equal(2, read.BrowserTreeInfo.LastUsedTreeType);
            // Histories must keep the order in which items were added.
            Assert.Equal(new[] { _Folder, Path.GetTempPath() }, read.AddressHistory);
            Assert.Equal(new[] { "bracket.ipt", "plate & bolt.iam" }, read.FileNameBox.FileNameHistory);
            Assert.Equal(3, read.FileNameBox.Width);
            Assert.Equal(2, read.FileExtBox.Width);
            Assert.Equal(5, read.RecentFolders.MaxCount);
            var recent = Assert.Single(read.RecentFolders.Items);
            Assert.Equal(_Folder, recent.Path);
            Assert.Equal("parts", recent.Name);
            Assert.Equal(220, read.PreviewThumbnailPanel.Width);
            Assert.Equal(1, read.LastTabItem);
        }

        [Fact]
        public async Task MissingOrBrokenSettingsReadAsNullAndWriteErrorsAreSwallowed()
        {
            Assert.Null(await FileDialogPresetter.ReadSettingsAsync(_Folder));

            // Elements left unclosed make the XML malformed, which reads as null rather than
            // throwing.
            File.WriteAllText(Path.Combine(_Folder, "FileDialogSettings.xml"), "<FileDialog><DialogWindow>");
            Assert.Null(await FileDialogPresetter.ReadSettingsAsync(_Folder));

            // Writing into a folder that does not exist must not throw.
            await new FileDialogPresetter().WriteSettingsAsync(Path.Combine(_Folder, "missing"));
            Assert.False(Directory.Exists(Path.Combine(_Folder, "missing")));
        }
    }
}
