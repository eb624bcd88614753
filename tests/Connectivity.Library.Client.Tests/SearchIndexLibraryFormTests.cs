/*
 * Drives the search-index settings dialog of one library record, which each test writes first with
 * Store into a temporary folder of its own. The dialog is shown modeless so that its controls can
 * be set directly. Click closes any modal box a button raises and records its caption, so a test
 * can tell a refused or failed OK (a box, DialogResult None) from a save (OK). The saved
 * attributes are then read back through the same content-service methods, and some tests reopen
 * the dialog to check what it loads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CCServerProxies.Content;
using CCServerProxies.Security;
using Connectivity.Library.Client.ContentCenter.Browse;
using Connectivity.Library.Common.ContentCenter.Objects;
using Connectivity.Library.Common.Windows;
using Xunit;

namespace Connectivity.Library.Client.Tests
{
    // Drives the dialog as a user does (radio buttons, Add/Remove, typing an id, OK) on a library
    // in the content-service stand-in's store, and reads back what was saved.
    public class SearchIndexLibraryFormTests : IDisposable
    {
        /// <summary>
        /// The name of the library record in the store. It is also the name of the record's JSON
        /// file, which AFailedSaveKeepsTheDialogOpen deletes.
        /// </summary>
        private const string Library = "Fasteners";
        private readonly SecurityContext m_sc;
        /// <summary>
        /// Captions of the modal boxes Click has closed, in the order they appeared.
        /// </summary>
        private readonly List<string> m_messageBoxes = new List<string>();

        public SearchIndexLibraryFormTests()
        {
            // Each test instance gets its own folder, so stored libraries never carry over between
            // tests. Dispose deletes the folder.
            var folder = Path.Combine(Path.GetTempPath(), "p008-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            m_sc = new SecurityContext(folder);
        }

        public void Dispose()
        {
            Directory.Delete(m_sc.StoreFolder, true);
        }

        [Fact]
        public void SpecifiedColumnsAreSavedAndReadBack()
        {
            var revision = Guid.NewGuid();
            // A known revision is stored so the test can check that saving gives the record a new
            // one. "Other" is there to show that unrelated attributes are not kept.
            Store(revision, ("LibraryUpdateStatus", "3"), ("ExtSearchIdxGenerate", "0"), ("Other", "x"));

            using (var form = Open())
            {
                Get<RadioButton>(form, "radBtnSpecifyCols").PerformClick();
                Type(form, "PARTNUMBER", "MATERIAL");
                Click(form, "btnOK");
                Assert.Empty(m_messageBoxes);
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }

            var saved = ContentServiceMethods.GetLibraryInfo(m_sc, Library);
            Assert.NotEqual(revision, saved.RevisionId);
            // The save keeps LibraryUpdateStatus and drops "Other". It writes mode 2, update
            // status 0, 0 as the last chunk index and the ids joined by semicolons.
            Assert.Equal(new[]
            {
                "LibraryUpdateStatus=3", "ExtSearchIdxGenerate=2", "ExtSearchIdxUpdateStatus=0",
                "ExtSearchIdxColsIndex=0", "ExtSearchIdxCols_0=PARTNUMBER;MATERIAL",
            }, saved.Attributes.Select(a => a.Name + "=" + a.Value));

            using (var form = Open())
            {
                // A second dialog loads the mode and the ids back from the stored attributes.
                Assert.True(Get<RadioButton>(form, "radBtnSpecifyCols").Checked);
                Assert.Equal(new[] { "PARTNUMBER", "MATERIAL" }, Ids(form));
            }
        }

        // OK saves only a changed column list: an id that was not there before (an id that is
        // part of an old one, "ab" of "abc", included), or another count of ids.
        [Theory]
        [InlineData("ab;d", true)]
        [InlineData("abc", true)]
        [InlineData("d;abc", false)]
        public void OkSavesOnlyAChangedColumnList(string newIds, bool saved)
        {
            // The stored list is "abc;d" with mode 2, so the dialog opens in the specify-columns
            // mode with two ids.
            Store(Guid.Empty, ("ExtSearchIdxGenerate", "2"), ("ExtSearchIdxCols_0", "abc;d"));

            using (var form = Open())
            {
                var grid = Get<DataGridView>(form, "dataGridViewCols");
                // All rows are selected and removed, so the grid holds only the ids typed next.
                grid.SelectAll();
                Click(form, "btnRemoveCol");
                Type(form, newIds.Split(';'));
                Click(form, "btnOK");
                // "ab;d" has an id that was not stored and "abc" changes the count from 2 to 1, so
                // both save. "d;abc" is the same two ids in another order, so OK shows a box and
                // DialogResult stays None.
                Assert.Equal(saved ? DialogResult.OK : DialogResult.None, form.DialogResult);
                Assert.Equal(saved ? new string[0] : new[] { "Search Index Settings" }, m_messageBoxes);
            }

            var cols = ContentServiceMethods.GetLibraryInfo(m_sc, Library).Attributes
                .Single(a => a.Name == "ExtSearchIdxCols_0").Value;
            // When the list is unchanged, the stored value stays "abc;d".
            Assert.Equal(saved ? newIds : "abc;d", cols);
        }

        // Switching to "specify columns" is a change, even to the column list stored with "off".
        [Fact]
        public void OkSavesAChangeOfModeWithTheStoredColumns()
        {
            // The mode is stored as 0 with columns "abc;d". Typing the same two ids in the
            // specify-columns mode still saves, because the mode changed.
            Store(Guid.Empty, ("ExtSearchIdxGenerate", "0"), ("ExtSearchIdxCols_0", "abc;d"));

            using (var form = Open())
            {
                Get<RadioButton>(form, "radBtnSpecifyCols").PerformClick();
                Type(form, "abc", "d");
                Click(form, "btnOK");
                Assert.Empty(m_messageBoxes);
            }

            Assert.Contains(ContentServiceMethods.GetLibraryInfo(m_sc, Library).Attributes,
                a => a.Name == "ExtSearchIdxGenerate" && a.Value == "2");
        }

        // Ids are joined into chunks of at most 2000 characters, ExtSearchIdxCols_0.._N, and read
        // back from all of them.
        [Fact]
        public void LongColumnListsAreSavedInChunks()
        {
            Store(Guid.Empty, ("ExtSearchIdxGenerate", "0"));
            // 1000 characters, a separator and 999 characters make exactly 2000, which fills chunk
            // 0. The 5-character id starts chunk 1.
            string a = new string('a', 1000), b = new string('b', 999), c = new string('c', 5);

            using (var form = Open())
            {
                Get<RadioButton>(form, "radBtnSpecifyCols").PerformClick();
                Type(form, a, b, c);
                Click(form, "btnOK");
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }

            var attributes = ContentServiceMethods.GetLibraryInfo(m_sc, Library).Attributes
                .ToDictionary(x => x.Name, x => x.Value);
            // ExtSearchIdxColsIndex holds the number of the last chunk, 1 here.
            Assert.Equal("1", attributes["ExtSearchIdxColsIndex"]);
            Assert.Equal(a + ";" + b, attributes["ExtSearchIdxCols_0"]);
            Assert.Equal(c, attributes["ExtSearchIdxCols_1"]);

            using (var form = Open())
            {
                // Reading back joins both chunks and splits them again into the three ids.
                Assert.Equal(new[] { a, b, c }, Ids(form));
            }
        }

        [Fact]
        public void AFailedSaveKeepsTheDialogOpen()
        {
            Store(Guid.Empty, ("ExtSearchIdxGenerate", "0"));

            using (var form = Open())
            {
                Get<RadioButton>(form, "radBtnAllColumns").PerformClick();
                // The record's file is deleted after the dialog has loaded it, so the save on OK
                // fails.
                File.Delete(Path.Combine(m_sc.StoreFolder, Library + ".json"));
                Click(form, "btnOK");
                // The failure shows a box with the dialog's caption, and DialogResult stays None,
                // so the dialog stays open.
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.Equal(new[] { "Search Index Settings" }, m_messageBoxes);
            }
        }

        [Fact]
        public void HelpShowsTheDialogsTopic()
        {
            Store(Guid.Empty, ("ExtSearchIdxGenerate", "0"));
            // The help folder is pointed at the test folder. The topic path then appears in the
            // trace written while Help runs.
            RegistryUtils.HelpFolder = m_sc.StoreFolder;
            var trace = new StringWriter();
            var listener = new TextWriterTraceListener(trace);
            // The listener is added for this test only and removed in finally, even on failure, so
            // trace output from other tests does not reach it.
            Trace.Listeners.Add(listener);
            try
            {
                using (var form = Open())
                {
                    Click(form, "m_btnHelp");
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            Assert.Contains(Path.Combine(m_sc.StoreFolder, "CC_SearchIndexSettings_Dialog.htm"), trace.ToString());
        }

        private void Store(Guid revision, params (string Name, string Value)[] attributes)
        {
            // Each call writes the record with a new LibraryId and the given revision and
            // attributes.
            ContentServiceMethods.UpdateLibraryInfo(m_sc, Library, new LibraryInfo
            {
                LibraryId = Guid.NewGuid(),
                RevisionId = revision,
                Attributes = attributes.Select(x => new CategoryAttribute { Name = x.Name, Value = x.Value }).ToArray(),
            });
        }

        private SearchIndexLibraryForm Open()
        {
            // Show rather than ShowDialog keeps the test thread free to set controls and click
            // buttons. Show also raises Load, where the stored settings can be read.
            var form = new SearchIndexLibraryForm(m_sc, new LibInfo { AttachName = Library });
            form.Show();
            return form;
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Find searches nested containers too. Single fails the test if the name is missing or
            // appears more than once.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static string[] Ids(Form form)
        {
            // Reads the first cell of every grid row as an id string.
            return Get<DataGridView>(form, "dataGridViewCols").Rows.Cast<DataGridViewRow>()
                .Select(row => (string)row.Cells[0].Value).ToArray();
        }

        // Adds a row per id with the Add button and enters the id in it.
        private static void Type(Form form, params string[] ids)
        {
            var grid = Get<DataGridView>(form, "dataGridViewCols");
            foreach (var id in ids)
            {
                Get<Button>(form, "btnAddCol").PerformClick();
                // The Add click has just appended a row, so the id goes into the last row.
                grid.Rows[grid.Rows.Count - 1].Cells[0].Value = id;
            }
        }

        // Clicks a button; a message box that it shows is closed, and its caption noted.
        private void Click(Form form, string button)
        {
            // A Windows Forms timer ticks on the UI thread. It therefore fires inside the message
            // loop a modal box runs during PerformClick, checking every 100 ms.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // Every open modal form other than the dialog counts as a box. ToArray copies
                    // the list first, because closing a form changes OpenForms.
                    foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != form && f.Modal).ToArray())
                    {
                        m_messageBoxes.Add(box.Text);
                        box.Close();
                    }
                };
                timer.Start();
                // When the click returns, the end of the using block disposes the timer, so it
                // stops ticking.
                Get<Button>(form, button).PerformClick();
            }
        }
    }
}
