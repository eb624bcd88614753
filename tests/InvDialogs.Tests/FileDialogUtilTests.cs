/*
 * Tests the static path and name rules of FileDialogUtil and the filter parsing of
 * FileDialogFilter directly. The named files are never created, so every rule is tested on path
 * text alone. Filters are parsed from a description|spec string, and GetSelectedFilterSpec returns
 * the pattern list that the matching methods then apply to a path's file name.
 */
using System.IO;
using JalbeMex.Dialogs.FileDialog;
using Xunit;

namespace InvDialogs.Tests
{
    /// <summary>
    /// The rules FileDialogPathResolver applies to typed text. The resolver itself reports through
    /// a WPF dispatcher, which does not run here.
    /// </summary>
    public class FileDialogUtilTests
    {
        /// <summary>
        /// The temp path gives a rooted folder, so Path.Combine yields absolute paths.
        /// </summary>
        private static readonly string _Folder = Path.GetTempPath();

        [Fact]
        public void WildcardsAndInvalidCharsAreFound()
        {
            Assert.True(FileDialogUtil.HasWildChar(Path.Combine(_Folder, "*.ipt")));
            // A wildcard in a bare file name counts as well.
            Assert.True(FileDialogUtil.HasWildChar("bracket?.ipt"));
            Assert.False(FileDialogUtil.HasWildChar(Path.Combine(_Folder, "bracket.ipt")));

            // A wildcard left in a folder path (the address box keeps it) makes the path invalid
            Assert.True(FileDialogUtil.HasInvalidChar(true, Path.Combine(_Folder, "*.ipt")));
            Assert.False(FileDialogUtil.HasInvalidChar(true, Path.Combine(_Folder, "parts")));
            // A NUL character is invalid in a file name.
            Assert.True(FileDialogUtil.HasInvalidChar(false, "bra\0cket.ipt"));
            // "?" is invalid in a file name, as in a folder path.
            Assert.True(FileDialogUtil.HasInvalidChar(false, "bracket?.ipt"));
            // Spaces and parentheses are allowed.
            Assert.False(FileDialogUtil.HasInvalidChar(false, "bracket (2).ipt"));

            // Only the "\\" prefix marks a network path; rooted local and relative paths do not.
            Assert.True(FileDialogUtil.IsNetworkPath(@"\\server\share\parts"));
            Assert.False(FileDialogUtil.IsNetworkPath(_Folder));
            Assert.False(FileDialogUtil.IsNetworkPath("parts"));
        }

        [Fact]
        public void DeviceNamesAreReservedWithAnyExtension()
        {
            // A device name is reserved with or without an extension, in any case.
            Assert.True(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "CON")));
            Assert.True(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "nul.ipt")));
            // Only the part before the first dot counts, so "Lpt9.tar.gz" is checked as "Lpt9".
            Assert.True(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "Lpt9.tar.gz")));
            // A trailing space before the extension is ignored, so "com1 " is taken as COM1.
            Assert.True(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "com1 .ipt")));
            // A name that only starts with a device name is not reserved, and neither is a device
            // name used as the extension.
            Assert.False(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "console.ipt")));
            Assert.False(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "bracket.con")));
            // COM followed by two digits is not reserved.
            Assert.False(FileDialogUtil.IsReservedFileName(Path.Combine(_Folder, "COM10")));
        }

        [Fact]
        public void FileNamesMatchTheSelectedFilter()
        {
            // The string is read as description|spec pairs, and each spec is split on ";" with
            // spaces trimmed.
            var filter = new FileDialogFilter("CAD Files (*.ipt, *.iam)|*.ipt; *.iam|All Files (*.*)|*.*");
            var cadFiles = filter.GetSelectedFilterSpec();
            filter.SelectedIndex = 1;
            var allFiles = filter.GetSelectedFilterSpec();
            // SelectedIndex is zero-based, so index 2 lies past both pairs and yields an empty
            // spec.
            filter.SelectedIndex = 2;

            Assert.Equal(new[] { "*.ipt", "*.iam" }, cadFiles);
            Assert.Empty(filter.GetSelectedFilterSpec());
            // Matching ignores case: "ASSEMBLY.IAM" matches "*.iam".
            Assert.True(FileDialogUtil.IsMatchFilterSpecItems(Path.Combine(_Folder, "ASSEMBLY.IAM"), cadFiles));
            Assert.False(FileDialogUtil.IsMatchFilterSpecItems(Path.Combine(_Folder, "drawing.idw"), cadFiles));
            // Only the file name counts, not its folder
            Assert.False(FileDialogUtil.IsMatchFilterSpecItems(Path.Combine(_Folder, "old.ipt", "bracket"), cadFiles));
            // "*.*" takes names without extension too; "?" is one character; other characters are literal
            Assert.True(FileDialogUtil.IsMatchFilterSpecItems(Path.Combine(_Folder, "Makefile"), allFiles));
            // "?" takes exactly one character, so "bracket.ip" fails.
            Assert.True(FileDialogUtil.IsMatchFilterSpecItem("bracket.ipt", "*.ip?"));
            Assert.False(FileDialogUtil.IsMatchFilterSpecItem("bracket.ip", "*.ip?"));
            // Parentheses and "+" are matched literally, not as regex syntax; "X" does not stand
            // in for "(".
            Assert.True(FileDialogUtil.IsMatchFilterSpecItem("part(1)+.ipt", "part(1)+.*"));
            Assert.False(FileDialogUtil.IsMatchFilterSpecItem("partX1+.ipt", "part(1)+.*"));
            // An empty pattern list matches nothing.
            Assert.False(FileDialogUtil.IsMatchFilterSpecItems("bracket.ipt", new string[0]));
        }
    }
}
