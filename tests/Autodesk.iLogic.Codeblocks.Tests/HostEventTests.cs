/*
 * Follows the engine's browser-node operations, the in-memory transactions and the document events
 * while a rule is open in the editor. Each test checks what the editor makes of the change: the
 * window title, the last scripts sent to the page, the rule held in the host's cache and the rule
 * tracked as active for a document. Undo and redo run through the in-memory transaction manager.
 * Close prompts are answered from the console.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.iLogic.Codeblocks.RuleEditor;
using Autodesk.iLogic.Core;
using iLogic;
using Xunit;

namespace Autodesk.iLogic.Codeblocks.Tests
{
    /// <summary>The rules engine's events the editor follows: rename, delete, undo and redo, document activation.</summary>
    public class HostEventTests : EditorFixture
    {
        [Fact]
        public void RenamingTheOpenRule_RenamesItInTheEditor()
        {
            var document = Open("Bracket.ipt", "Rule0");
            var rule = Stored(document, "Rule0");
            Edit(document, rule);

            // A rename through the engine sends the new name with true as the second argument,
            // where opening a rule sends false. The tracked active rule of the document follows
            // the rename too.
            IlogicBrowserNodeOperations.RenameRule(document, rule, "Thickness");

            Assert.Equal("Codeblocks - Thickness", Window.Title);
            Assert.Equal("iLogic.setRuleName(\"Thickness\",true);", Page.ExecutedScripts.Last());
            Assert.Equal("Thickness", ActiveRuleTracker.Instance.GetActiveRuleName(document));
        }

        [Fact]
        public void DeletingTheOpenRule_SavesItsEditsFirst_ClearsTheEditor_AndARedoClearsItAgain()
        {
            var document = Open("Bracket.ipt", "Rule0");
            var rule = Stored(document, "Rule0");
            Edit(document, rule);
            EditBlocks("last blocks", "last text");

            // The rule is deleted while unsaved edits are in the cache. The editor saves them,
            // then clears the rule name and loads an empty page as its last two scripts.
            IlogicBrowserNodeOperations.DeleteRules(document, new List<RuleStorage.RuleInDocument> { rule });

            Assert.Null(Host.CurrentRule);
            Assert.Equal("Codeblocks", Window.Title);
            Assert.Equal(new[] { "iLogic.clearRuleName();", "iLogic.loadRule();" }, Page.ExecutedScripts.Skip(Page.ExecutedScripts.Count - 2));

            // Undoing the delete restores the rule with "last blocks", which proves the save ran
            // before the delete. The editor stays empty all the same.
            Assert.True(Transactions.UndoTransaction());
            Assert.Equal("last blocks", Stored(document, "Rule0").CodeblocksData);
            Assert.Null(Host.CurrentRule);

            // The restored rule is opened again, so the redone delete must clear the editor a
            // second time.
            Edit(document, Stored(document, "Rule0"));
            Assert.True(Transactions.RedoTransaction());
            Assert.Null(Host.CurrentRule);
        }

        [Fact]
        public void UndoOfTheSave_StashesUnsavedEdits_AndRedoHandsThemBackToThePageOnce()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            EditBlocks("saved blocks", "saved text");
            // SaveRule stores the first edits in a transaction. The second edits exist only in the
            // cache.
            Page.CallCommand("SaveRule", "");
            EditBlocks("unsaved blocks", "unsaved text");

            // Undoing that save drops the cached edits, and the page's next load answers the
            // rule's original blocks.
            Assert.True(Transactions.UndoTransaction());

            Assert.False(Host.CurrentRuleCache.HasUnsavedChanges);
            Assert.Equal("blocks of Rule0", Page.CallQuery("LoadRule", ""));

            Assert.True(Transactions.RedoTransaction());

            // The redo marks the next load as unsaved before it names and loads the rule, so the
            // page shows the rule as changed.
            Assert.Equal(new[] { "iLogic.setRuleSavedStatusForNextLoad(false);", "iLogic.setRuleName(\"Rule0\",false);", "iLogic.loadRule();" },
                Page.ExecutedScripts.Skip(Page.ExecutedScripts.Count - 3));
            // The first LoadRule after the redo answers the stashed unsaved blocks and the second
            // answers the saved ones, so the stash is handed back only once. The cache still
            // counts as changed, and a save stores the unsaved text.
            Assert.Equal("unsaved blocks", Page.CallQuery("LoadRule", ""));
            Assert.Equal("saved blocks", Page.CallQuery("LoadRule", ""));
            Assert.True(Host.CurrentRuleCache.HasUnsavedChanges);
            Page.CallCommand("SaveRule", "");
            Assert.Equal("unsaved text", Stored(document, "Rule0").RuleText);
        }

        [Fact]
        public void RedoOfAddingTheRule_ShowsItAgain()
        {
            var document = Open("Bracket.ipt");
            // The rule is added inside a transaction of its own. Its id is passed to Edit so that
            // the editor ties that transaction to the rule it shows.
            var transaction = App.TransactionManager.StartTransaction((Inventor._Document)document, "Add Rule");
            var added = new RuleStorage.DocumentRuleList(document).AddRule("New Rule", "new text", "new blocks");
            transaction.End();
            Edit(document, added, transaction.Id);

            // Undoing the add removes the rule and clears the editor. The window is then hidden so
            // that the redo must show it again.
            Assert.True(Transactions.UndoTransaction());

            Assert.Null(Host.CurrentRule);
            Window.Visible = false;

            Assert.True(Transactions.RedoTransaction());

            Assert.True(Window.Visible);
            Assert.Equal("Codeblocks - New Rule", Window.Title);
            Assert.Equal("new blocks", Page.CallQuery("LoadRule", ""));
        }

        [Fact]
        public void ClosingTheEditedDocument_AsksFirst_CancelKeepsItOpen_OkDropsTheEditsAndClearsTheEditor()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            EditBlocks("unsaved blocks", "unsaved text");
            // "c" cancels the close prompt, so the document stays open with the rule still in the
            // editor.
            Answer("c");

            document.Close();

            Assert.True(((Inventor.InMemory.Document)document).Open);
            Assert.Equal("Codeblocks - Rule0", Window.Title);
            Assert.Contains("Codeblocks - Rule0: The rule open in the Codeblocks editor has changes", Reported.ToString());

            // "o" lets the close go ahead. The edits are dropped with the document and the editor
            // is cleared.
            Answer("o");
            document.Close();

            Assert.False(((Inventor.InMemory.Document)document).Open);
            Assert.Equal("Codeblocks", Window.Title);
            // CloseRule after the document has closed raises no save prompt, since there are no
            // edits left to offer.
            Page.CallCommand("CloseRule", "");
            Assert.DoesNotContain("The rule has changes", Reported.ToString());
        }

        [Fact]
        public void QuittingTheHost_ClosesTheEditedDocumentAskingNothing()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            EditBlocks("unsaved blocks", "unsaved text");

            // Quitting closes the document holding unsaved edits without a prompt. The CloseRule
            // that follows writes no warning either.
            App.Quit();
            Page.CallCommand("CloseRule", "");

            Assert.False(((Inventor.InMemory.Document)document).Open);
            Assert.DoesNotContain("[Warning]", Reported.ToString());
        }

        [Fact]
        public void ActivatingADocument_BringsBackItsLastRule_WhichTheEditorThenReports()
        {
            var part = Open("Bracket.ipt", "Rule0");
            var assembly = Open("Frame.iam", "Rule1");
            Edit(part, Stored(part, "Rule0"));
            // The assembly's rule is shown last, so activating the part must bring the editor back
            // to Rule0.
            Edit(assembly, Stored(assembly, "Rule1"));

            IlogicBrowserRuleDataEvents.ActivateDocument(part);

            Assert.Equal("Codeblocks - Rule0", Window.Title);
            // GetRuleInEditor answers the same document object as the activated part, together
            // with its rule.
            var inEditor = IlogicBrowserRuleDataEvents.GetRuleInEditor();
            Assert.Same(part, inEditor.Document);
            Assert.Equal("Rule0", inEditor.Rule.Name);
        }
    }
}
