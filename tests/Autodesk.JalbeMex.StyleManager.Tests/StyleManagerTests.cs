/*
 * Tests the style library manager on copies of the sample libraries that sit beside the test
 * binaries, so edits, deletions and read-only flags never reach the samples or another test. Small
 * helpers open a library, find a collection by internal name, and find styles by the text their
 * ToString gives. Answering runs an action that opens modal dialogs, clicks the wanted button in
 * each from a timer on the same thread, and returns the captions it saw, so a test can check both
 * the result and which prompts appeared. Most tests change a copy, save through the library, then
 * open the folder again to check what reached the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.InventorBuilder;
using Autodesk.JalbeMex.StyleManager;
using Xunit;

// the program's state is static, and its dialogs run on the thread that opens them
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.JalbeMex.StyleManager.Tests
{
    public class StyleManagerTests
    {
        /// <summary>
        /// The sample folders, such as SampleLibrary and OlderLibrary, are read from here as
        /// subfolders; CopyOf copies from it.
        /// </summary>
        private static readonly string Samples = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>A copy of a sample library in a folder of its own.</summary>
        private static string CopyOf(string library)
        {
            // A fresh 32-digit folder per call gives each copy its own path, even two copies of
            // one library in the same test, while the last segment keeps the library's name, e.g.
            // Temp/StyleManagerTests/<guid>/SampleLibrary.
            string path = Path.Combine(Path.GetTempPath(), "StyleManagerTests", Guid.NewGuid().ToString("N"), library);
            Directory.CreateDirectory(path);
            // GetFiles lists only the top level, so a sample's subfolders are not copied.
            foreach (string file in Directory.GetFiles(Path.Combine(Samples, library)))
                File.Copy(file, Path.Combine(path, Path.GetFileName(file)));
            return path;
        }

        /// <summary>
        /// The constructor takes the path by ref; passing the helper's own parameter keeps the
        /// caller's variable out of reach of whatever the constructor does with it.
        /// </summary>
        private static StyleLibrary Open(string path) => new StyleLibrary(ref path);

        private static StyleCollection Collection(StyleLibrary library, string internalName) => library.GetStyleCollection(ref internalName);

        /// <summary>
        /// Single throws when no style, or more than one, has exactly this text, so a mistyped or
        /// duplicated name fails at lookup rather than in a later assertion.
        /// </summary>
        private static Style GetStyle(StyleLibrary library, string collection, string name) =>
            Collection(library, collection).Styles.Cast<Style>().Single(style => style.ToString() == name);

        /// <summary>
        /// Keeps the collection's order, which several tests assert, e.g. that an overwritten style
        /// moves to the end.
        /// </summary>
        private static string[] StyleNames(StyleLibrary library, string collection) =>
            Collection(library, collection).Styles.Cast<Style>().Select(style => style.ToString()).ToArray();

        private static List<string> Answering(Action action, params DialogResult[] answers) => Answering(action, form => { }, answers);

        /// <summary>
        /// Runs the action, answering each modal dialog it opens, after the user's part in it
        /// (choose); returns their captions.
        /// </summary>
        private static List<string> Answering(Action action, Action<Form> choose, params DialogResult[] answers)
        {
            var captions = new List<string>();
            // A Windows Forms timer ticks through the message loop of this thread; the modal loop
            // that ShowDialog runs keeps pumping messages, so Tick fires while action is blocked
            // inside a dialog.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // ToArray takes a snapshot, since clicking a button closes the form and changes
                // OpenForms during the loop; non-modal or hidden forms are left alone.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal && form.Visible).ToArray())
                {
                    // Picks the answer by how many dialogs were answered so far, reusing the last
                    // one for any extra: with (Yes, OK) the first dialog gets Yes, the second and
                    // any later ones OK.
                    DialogResult answer = answers[Math.Min(captions.Count, answers.Length - 1)];
                    // Recorded before the click, so captions keep the order the dialogs opened in.
                    captions.Add(form.Text);
                    choose(form);
                    // Tries the button's DialogResult first, then its text with mnemonic
                    // ampersands removed, so "&Yes" matches DialogResult.Yes; Buttons searches
                    // nested containers too.
                    Button button = Buttons(form).FirstOrDefault(b => b.DialogResult == answer)
                        ?? Buttons(form).FirstOrDefault(b => b.Text.Replace("&", "") == answer.ToString());
                    // With no matching button, setting DialogResult on a modal form closes it with
                    // that result.
                    if (button != null)
                        button.PerformClick();
                    else
                        form.DialogResult = answer;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Disposed in finally so no tick outlives the action, even when it throws; a
                // dialog opened after this is not answered.
                timer.Dispose();
            }
            // An empty list means the action opened no modal dialog while the timer ran.
            return captions;
        }

        /// <summary>
        /// Depth first: each control's own button comes before the buttons nested inside it.
        /// </summary>
        private static IEnumerable<Button> Buttons(Control control) =>
            control.Controls.Cast<Control>().SelectMany(child => (child is Button button ? new[] { button } : new Button[0]).Concat(Buttons(child)));

        [Fact]
        public void AddNamedStyleLibrary_PutsTheDefaultProjectFirstAndLoadsEachFolderOnce()
        {
            string path = CopyOf("SampleLibrary");
            string project = "Bracket";
            string defaultProject = "Default";
            // The same folder spelled with a trailing separator, to check that both spellings load
            // one library.
            string sameFolder = path + Path.DirectorySeparatorChar;

            StyleLibraryNameMapItem projectItem = StyleManager.AddNamedStyleLibrary(ref project, ref path);
            StyleLibraryNameMapItem defaultItem = StyleManager.AddNamedStyleLibrary(ref defaultProject, ref sameFolder);

            // The default project is added second yet must come first in the name map.
            Assert.Same(defaultItem, StyleManager.StyleLibraryNameMap[0]);
            Assert.Contains(projectItem, StyleManager.StyleLibraryNameMap.Cast<StyleLibraryNameMapItem>());
            // The default item stores the path without the trailing separator it was given.
            Assert.Equal(path, defaultItem.StyleLibraryPath);
            Assert.Single(StyleManager.AllStyleLibraries.Cast<StyleLibrary>(), library => library.Path == path);
            string missing = Path.Combine(path, "missing");
            // A folder that does not exist yields no item.
            Assert.Null(StyleManager.AddNamedStyleLibrary(ref project, ref missing));
        }

        [Fact]
        public void AddNamedUserStyleLibrary_AddsTheLibraryToEveryPicker()
        {
            // The picker exists before the library is added, so the test shows that existing
            // pickers receive new items.
            using (var picker = new StyleLibraryComboBox())
            {
                string path = CopyOf("SampleLibrary");
                StyleLibraryNameMapItem item = StyleManager.AddNamedUserStyleLibrary(ref path);

                Assert.Equal("User", item.Name);
                Assert.Contains(item, picker.Items.Cast<StyleLibraryNameMapItem>());
                Assert.Contains(item, StyleManager.StyleLibraryNameMap.Cast<StyleLibraryNameMapItem>());
            }
        }

        [Fact]
        public void GetStyleLibrary_FindsALoadedLibraryByItsPathInAnyCase()
        {
            string path = CopyOf("SampleLibrary");
            string project = "Bracket";
            StyleManager.AddNamedStyleLibrary(ref project, ref path);
            string upper = path.ToUpperInvariant();
            string other = CopyOf("SampleLibrary");

            // The upper-cased path still finds the library; a second copy that was never added
            // finds nothing.
            Assert.Equal(path, StyleManager.GetStyleLibrary(ref upper).Path);
            Assert.Null(StyleManager.GetStyleLibrary(ref other));
        }

        [Fact]
        public void StyleLibraryComboBox_ListsTheNameMapWithTheFirstSelected()
        {
            string path = CopyOf("SampleLibrary");
            string project = "Bracket";
            StyleManager.AddNamedStyleLibrary(ref project, ref path);

            using (var picker = new StyleLibraryComboBox())
            {
                // The picker lists the name map's items in the same order.
                Assert.Equal(StyleManager.StyleLibraryNameMap.Cast<object>(), picker.Items.Cast<object>());
                Assert.Equal(0, picker.SelectedIndex);
            }
        }

        /// <summary>
        /// Each row sets the Version of the three collection files: all 3 rates current, one lower
        /// with the rest at 3 older, one higher newer, and one lower with one higher mixed.
        /// </summary>
        [Theory]
        [InlineData(3, 3, 3, StyleLibrary.VersionStatusEnum.CurrentVersion)]
        [InlineData(2, 3, 3, StyleLibrary.VersionStatusEnum.OlderVersion)]
        [InlineData(4, 3, 3, StyleLibrary.VersionStatusEnum.NewerVersion)]
        [InlineData(2, 4, 3, StyleLibrary.VersionStatusEnum.MixedVersion)]
        public void StyleLibrary_OpensOneCollectionPerHostFileAndRatesItsVersions(int dimension, int leader, int text, StyleLibrary.VersionStatusEnum expected)
        {
            string path = CopyOf("SampleLibrary");
            foreach (var file in new[] { ("Dimension", dimension), ("Leader", leader), ("Text", text) })
            {
                string fileName = Path.Combine(path, file.Item1 + ".xml");
                // Rewrites every occurrence of Version="3" in each file to that row's number.
                File.WriteAllText(fileName, File.ReadAllText(fileName).Replace("Version=\"3\"", $"Version=\"{file.Item2}\""));
            }

            StyleLibrary library = Open(path);

            Assert.Equal(new[] { "Dimension", "Leader", "Text" }, library.StyleCollections.Cast<StyleCollection>().Select(c => c.InternalName));
            // Each collection's first item shows text equal to its internal name.
            Assert.Equal(new[] { "Dimension", "Leader", "Text" }, library.StyleCollections.Cast<StyleCollection>().Select(c => c[0].Text));
            Assert.Equal(new[] { dimension, leader, text }, library.StyleCollections.Cast<StyleCollection>().Select(c => c.Version));
            Assert.Equal(expected, library.VersionStatus);
        }

        [Fact]
        public void LibraryState_AllowsEditingOrMigrationAndSaysWhy()
        {
            StyleLibrary current = Open(CopyOf("SampleLibrary"));
            StyleLibrary older = Open(CopyOf("OlderLibrary"));
            string readOnlyPath = CopyOf("SampleLibrary");
            // The read-only flag on this one file is enough for the whole library to report
            // ReadOnlyFiles.
            File.SetAttributes(Path.Combine(readOnlyPath, "Text.xml"), FileAttributes.ReadOnly);
            StyleLibrary readOnly = Open(readOnlyPath);

            Assert.True(current.EditingAllowed);
            Assert.False(current.MigrationAllowed);
            Assert.Equal("", current.StatusText);
            Assert.False(older.EditingAllowed);
            Assert.True(older.MigrationAllowed);
            Assert.Equal("The style library comes from an earlier version." + Environment.NewLine + "It can be migrated."
                + Environment.NewLine + "Migrate it before its styles are edited.", older.StatusText);
            Assert.Equal(StyleLibrary.ReadWriteStatusEnum.ReadOnlyFiles, readOnly.ReadWriteStatus);
            Assert.False(readOnly.EditingAllowed);
            // The read-only text begins with a line break, unlike the older-version text.
            Assert.Equal(Environment.NewLine + "The style library is read-only.", readOnly.StatusText);
        }

        [Fact]
        public void StyleLibrary_WithoutACollectionFileRatesOlderAndOffersMigration()
        {
            string path = CopyOf("SampleLibrary");
            // A library lacking one collection file rates as older and can be migrated, though its
            // other files are current.
            File.Delete(Path.Combine(path, "Text.xml"));

            StyleLibrary library = Open(path);

            Assert.Equal(StyleLibrary.VersionStatusEnum.OlderVersion, library.VersionStatus);
            Assert.False(library.EditingAllowed);
            Assert.True(library.MigrationAllowed);
        }

        [Fact]
        public void Styles_LoadWithTheirNamesAndSubstyleLinks()
        {
            StyleLibrary library = Open(CopyOf("SampleLibrary"));
            // Styles must be loaded, and report LoadedStyles, before lookups find their links.
            foreach (StyleCollection collection in library.StyleCollections)
                Assert.Equal(StyleCollection.LoadStatusEnum.LoadedStyles, collection.LoadStyles());

            Style dimension = GetStyle(library, "Dimension", "Default (ANSI)");
            Style text = GetStyle(library, "Text", "Note Text (ANSI)");

            Assert.Equal(new[] { "Default (ANSI)", "Default (ISO)" }, StyleNames(library, "Dimension"));
            Assert.Equal(1033, dimension[0].Locale);
            Assert.Equal(new[] { text }, dimension.Substyles.Cast<Style>());
            // Note Text (ANSI) is a substyle of the ANSI styles in two collections; the names are
            // sorted because the order of superstyles is not asserted.
            Assert.Equal(new[] { "Dimension > Default (ANSI)", "Leader > Default (ANSI)" },
                text.Superstyles.Cast<Style>().Select(style => style.StyleCollection[0].Text + " > " + style).OrderBy(name => name));
        }

        [Fact]
        public void LoadStyles_WithAnUnresolvedSubstyleShowsTheErrorAndUnloads()
        {
            string path = CopyOf("SampleLibrary");
            string fileName = Path.Combine(path, "Leader.xml");
            // Points the leader style's substyle at a name no Text style has.
            File.WriteAllText(fileName, File.ReadAllText(fileName).Replace(">Note Text (ANSI)<", ">Missing Text<"));
            StyleCollection leader = Collection(Open(path), "Leader");
            // Starts as Unknown, so the assertion proves the call assigned the status.
            StyleCollection.LoadStatusEnum status = StyleCollection.LoadStatusEnum.Unknown;

            // One error dialog, answered OK, and the collection is left unloaded with no styles.
            List<string> captions = Answering(() => status = leader.LoadStyles(), DialogResult.OK);

            Assert.Equal(StyleCollection.LoadStatusEnum.Unloaded, status);
            Assert.Equal("Leader > Default (ANSI): its substyle Text > Missing Text was not found.", leader.ErrorText);
            Assert.Equal(new[] { "Style Library Error" }, captions);
            Assert.Empty(leader.Styles);
        }

        [Fact]
        public void DetermineDifferences_RatesEachStyleFullPartialOrUnique()
        {
            StyleLibrary first = Open(CopyOf("SampleLibrary"));
            StyleLibrary second = Open(CopyOf("OlderLibrary"));
            string dimension = "Dimension";

            // Compares the Dimension collections of both libraries; each side's styles are rated
            // in collection order, and the older library's third style, found only there, is
            // Unique.
            StyleLibrary.DetermineDifferences(ref dimension, ref first, ref second);

            Assert.Equal(new[] { Style.MatchStatusEnum.Full, Style.MatchStatusEnum.Partial },
                Collection(first, "Dimension").Styles.Cast<Style>().Select(style => style.MatchStatus).ToArray());
            Assert.Equal(new[] { Style.MatchStatusEnum.Full, Style.MatchStatusEnum.Partial, Style.MatchStatusEnum.Unique },
                Collection(second, "Dimension").Styles.Cast<Style>().Select(style => style.MatchStatus).ToArray());
        }

        [Fact]
        public void DeleteStyle_RefusesAStyleInUseAndDeletesAndSavesAnother()
        {
            string path = CopyOf("SampleLibrary");
            StyleLibrary library = Open(path);
            Style used = GetStyle(library, "Text", "Note Text (ANSI)");
            Style unused = GetStyle(library, "Text", "Label Text");
            // Starts true, so the later assertion proves DeleteStyle returned false.
            bool refused = true;

            // Note Text (ANSI) is a substyle of Default (ANSI), so deleting it is refused with one
            // Delete Style dialog.
            List<string> captions = Answering(() => refused = library.DeleteStyle(ref used), DialogResult.OK);
            bool deleted = library.DeleteStyle(ref unused);

            Assert.False(refused);
            Assert.Equal(new[] { "Delete Style" }, captions);
            Assert.True(deleted);
            // Reopening the folder shows the deletion was saved to the file.
            Assert.Equal(new[] { "Note Text (ANSI)", "Note Text (ISO)" }, StyleNames(Open(path), "Text"));
            // The library's lock must be released once the save is done.
            Assert.False(((Inventor.ApprenticeServer)Utilities.oApprentice)._GetStylesLibraryLockStatus(path));
        }

        [Fact]
        public void RenameStyle_RefusesATakenNameAndRenamesTheStyleAndItsUses()
        {
            string path = CopyOf("SampleLibrary");
            StyleLibrary library = Open(path);
            Style style = GetStyle(library, "Text", "Note Text (ISO)");
            // Differs from the existing Label Text only in case, and is still refused as taken.
            string taken = "label text";
            string newName = "Note Text (ISO 3098)";
            bool renamedToTaken = true;

            List<string> captions = Answering(() => renamedToTaken = library.RenameStyle(ref style, ref taken), DialogResult.OK);
            bool renamed = library.RenameStyle(ref style, ref newName);

            Assert.False(renamedToTaken);
            Assert.Equal(new[] { "Rename Style" }, captions);
            Assert.True(renamed);
            StyleLibrary reopened = Open(path);
            // After reopening, the Dimension style that linked the old name links the renamed
            // style.
            Assert.Equal(new[] { GetStyle(reopened, "Text", newName) }, GetStyle(reopened, "Dimension", "Default (ISO)").Substyles.Cast<Style>());
        }

        [Fact]
        public void DeleteAndRenameStyle_TakeNamesWithAQuote()
        {
            string path = CopyOf("SampleLibrary");
            foreach (string fileName in new[] { Path.Combine(path, "Text.xml"), Path.Combine(path, "Dimension.xml") })
                File.WriteAllText(fileName, File.ReadAllText(fileName).Replace("Label Text", "Quote \"X\"").Replace("Note Text (ISO)", "Say \"Hi\""));
            StyleLibrary library = Open(path);
            Style quote = GetStyle(library, "Text", "Quote \"X\"");
            Style say = GetStyle(library, "Text", "Say \"Hi\"");
            string newName = "Greeting";

            Assert.True(library.DeleteStyle(ref quote));
            Assert.True(library.RenameStyle(ref say, ref newName));

            StyleLibrary reopened = Open(path);
            Assert.Equal(new[] { "Note Text (ANSI)", newName }, StyleNames(reopened, "Text"));
            Assert.Equal(new[] { GetStyle(reopened, "Text", newName) }, GetStyle(reopened, "Dimension", "Default (ISO)").Substyles.Cast<Style>());
        }

        [Fact]
        public void ImportStyle_BringsItsSubstylesAlongAndGuardsThem()
        {
            string path = CopyOf("SampleLibrary");
            StyleLibrary library = Open(path);
            StyleLibrary older = Open(CopyOf("OlderLibrary"));
            Style din = GetStyle(older, "Dimension", "Default (DIN)");
            Style iso = GetStyle(older, "Dimension", "Default (ISO)");
            // The flag is passed by ref; the two imports differ only in its value.
            bool shallow = false;
            bool deep = true;

            Assert.True(library.ImportStyle(ref din, ref shallow));
            Assert.True(library.ImportStyle(ref iso, ref deep));

            StyleLibrary reopened = Open(path);
            // an overwritten style goes to the end
            Assert.Equal(new[] { "Default (ANSI)", "Default (DIN)", "Default (ISO)" }, StyleNames(reopened, "Dimension"));
            // The Text collection gains Note Text (DIN) through the Dimension imports.
            Assert.Contains("Note Text (DIN)", StyleNames(reopened, "Text"));
            // The overwritten ISO style now holds the older library's Precision of 2.
            Assert.Equal("2", GetStyle(reopened, "Dimension", "Default (ISO)").XmlElement["Precision"].InnerText);
            // the imported style's substyle is in use at once
            Style dinText = GetStyle(library, "Text", "Note Text (DIN)");
            bool deleted = true;
            // The substyle brought in by the import is already in use, so deleting it is refused
            // at once, without reopening.
            Assert.Equal(new[] { "Delete Style" }, Answering(() => deleted = library.DeleteStyle(ref dinText), DialogResult.OK));
            Assert.False(deleted);
        }

        [Fact]
        public void ImportStyle_OverAStyleLinksOnlyTheSourcesSubstyles()
        {
            string source = CopyOf("SampleLibrary");
            string fileName = Path.Combine(source, "Dimension.xml");
            // In the source copy, the ISO style's substyle is switched to Label Text.
            File.WriteAllText(fileName, File.ReadAllText(fileName).Replace(">Note Text (ISO)<", ">Label Text<"));
            Style iso = GetStyle(Open(source), "Dimension", "Default (ISO)");
            StyleLibrary library = Open(CopyOf("SampleLibrary"));
            bool shallow = false;

            Assert.True(library.ImportStyle(ref iso, ref shallow));

            // After the import the target's ISO style links only Label Text, not its former Note
            // Text (ISO).
            Assert.Equal(new[] { GetStyle(library, "Text", "Label Text") }, GetStyle(library, "Dimension", "Default (ISO)").Substyles.Cast<Style>());
        }

        [Fact]
        public void ImportStyle_OverwritesAStyleNamedInAnotherCase()
        {
            string path = CopyOf("SampleLibrary");
            string fileName = Path.Combine(path, "Text.xml");
            // The target's copy of the style differs in name case and holds a height of 9.
            File.WriteAllText(fileName, File.ReadAllText(fileName).Replace("Label Text", "label text").Replace("<Height>5<", "<Height>9<"));
            Style label = GetStyle(Open(CopyOf("SampleLibrary")), "Text", "Label Text");
            StyleLibrary library = Open(path);
            bool shallow = false;

            Assert.True(library.ImportStyle(ref label, ref shallow));

            // The reopened file has the style under the source's exact name with the source's
            // height of 5, so the differently cased style was replaced.
            Assert.Equal("5", GetStyle(Open(path), "Text", "Label Text").XmlElement["Height"].InnerText);
        }

        [Fact]
        public void Migrate_AsksAndThenBringsAnOlderLibraryToTheCurrentVersion()
        {
            string path = CopyOf("OlderLibrary");
            StyleLibrary library = Open(path);
            bool result = false;

            // Declining returns true, shows one dialog, and leaves the files at the older version.
            List<string> declined = Answering(() => result = library.Migrate(), DialogResult.No);
            Assert.True(result);
            Assert.Equal(new[] { "Migrate Style Library" }, declined);
            Assert.Equal(StyleLibrary.VersionStatusEnum.OlderVersion, Open(path).VersionStatus);

            // Accepting shows a second dialog, which is answered OK.
            List<string> captions = Answering(() => result = library.Migrate(), DialogResult.Yes, DialogResult.OK);

            Assert.True(result);
            Assert.Equal(new[] { "Migrate Style Library", "Style Library Migration" }, captions);
            Assert.Equal(StyleLibrary.VersionStatusEnum.CurrentVersion, library.VersionStatus);
            Assert.True(library.EditingAllowed);
            // All three collection files are at version 3 after the migration.
            Assert.Equal(new[] { 3, 3, 3 }, Open(path).StyleCollections.Cast<StyleCollection>().Select(c => c.Version));
            // The styles of the older library's Text collection survive the migration in order.
            Assert.Equal(new[] { "Note Text (ANSI)", "Note Text (ISO)", "Note Text (DIN)" }, StyleNames(library, "Text"));
        }

        [Fact]
        public void NewStyleLibrary_FromTheTemplateHoldsEveryCollectionAtTheCurrentVersion()
        {
            string template = StyleLibrary.TemplateStyleLibraryPath;
            string path = Path.Combine(Path.GetTempPath(), "StyleManagerTests", Guid.NewGuid().ToString("N"), "New");
            bool recursive = true;

            // Copies the template folder recursively into a new folder.
            Assert.True(Utilities.CopyDirectory(ref template, ref path, ref recursive));
            // Called before the folder is opened as a library; the result must be current and
            // editable, with three empty collections.
            StyleLibrary.OverwriteDuplicatedStyleCollectionFiles(path);

            StyleLibrary library = Open(path);
            Assert.Equal(StyleLibrary.VersionStatusEnum.CurrentVersion, library.VersionStatus);
            Assert.True(library.EditingAllowed);
            Assert.Equal(new[] { "Dimension", "Leader", "Text" }, library.StyleCollections.Cast<StyleCollection>().Select(c => c.InternalName));
            Assert.All(library.StyleCollections.Cast<StyleCollection>(), c => Assert.Empty(c.Styles));
        }

        [Fact]
        public void Help_ShowsTheHelpFileOfTheProgramsVersion()
        {
            string fileName = Utilities.HelpFileName;
            string topicName = "";
            var error = new StringWriter();
            TextWriter standardError = Console.Error;
            // Standard error is swapped to capture the help output, and restored in finally so
            // later tests write to the real stream even if the call throws.
            Console.SetError(error);
            try
            {
                Utilities.DisplayHelpTopic(ref fileName, ref topicName);
            }
            finally
            {
                Console.SetError(standardError);
            }

            string expected = $"StyleLibraryManager{new Version(VersionInfo.AssemblyVersion).Major}.0.chm";
            // The file name is passed by ref, so this checks the value the call left in it.
            Assert.Equal(expected, fileName);
            Assert.Contains("[help] " + expected, error.ToString());
        }

        [Fact]
        public void Icons_HoldOneImagePerCollectionTypeAndUnknownTypesGetTheFirst()
        {
            string fileName = "Unknown.xml";
            string internalName = "Unknown";

            Assert.Equal(29, StyleManager.Icons.Images.Count);
            Assert.Equal(new[] { 4, 10, 22 }, StyleLibrary.StyleLibraryInfos.Cast<StyleLibraryInfo>().Select(info => info.IconIndex));
            // An internal name that matches no known collection type gets icon 0.
            Assert.Equal(0, new StyleLibraryInfo(ref fileName, ref internalName, 1).IconIndex);
        }

        [Fact]
        public void OpenDialog_SharesTheLastFolderChosen()
        {
            string chosen = null;
            DialogResult result = DialogResult.None;
            // the user picks the home folder ("Personal") in the folder tree
            Answering(() => { result = StyleManager.OpenDialog.ShowDialog(null); chosen = StyleManager.OpenDialog.SelectedPath; },
                form => { TreeView tree = form.Controls.OfType<TreeView>().Single(); tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().First(node => node.Text == "Personal"); },
                DialogResult.OK);
            Assert.Equal(DialogResult.OK, result);
            // The expected folder has any trailing separator trimmed before the comparison.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal).TrimEnd(Path.DirectorySeparatorChar), chosen);
            var other = new OpenDialog();
            Answering(() => result = other.ShowDialog(null), DialogResult.Cancel);
            Assert.Equal(DialogResult.Cancel, result);
            // A new dialog, cancelled, still reports the folder chosen in the shared one, so the
            // last choice is shared between instances.
            Assert.Equal(chosen, other.SelectedPath);
        }
    }
}
