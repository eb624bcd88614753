/*
 * Exercises the editor launcher and the rule converter on documents whose rules start with the
 * text "text of NAME" and the blocks "blocks of NAME", so a stored value shows whether an edit was
 * saved. Edits reach the editor through the page's cache command. Queued console answers decide
 * each save prompt. Undoing the host's last transaction shows which transaction, and which
 * document's, held a save or a conversion.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.iLogic.Codeblocks.RuleEditor;
using iLogic;
using Xunit;

namespace Autodesk.iLogic.Codeblocks.Tests
{
    /// <summary>The rules add-in's calls: edit a rule, prompt to save it, convert rules to text.</summary>
    public class EditorLauncherTests : EditorFixture
    {
        [Fact]
        public void EditRule_ShowsTheRuleAndLoadsItIntoThePageOfItsDocumentType()
        {
            // A part (.ipt) and an assembly (.iam) are opened so that the page's docType query
            // differs: 1 for the part and 2 for the assembly.
            var part = Open("Bracket.ipt", "Rule0");
            var assembly = Open("Frame.iam", "Rule1");

            Edit(part, Stored(part, "Rule0"));

            Assert.True(Window.Visible);
            Assert.Equal("Codeblocks - Rule0", Window.Title);
            Assert.EndsWith("/Codeblocks/index.html?docType=1", Page.LoadedUrls.Single());
            // The rule name is set before the page is asked to load. LoadRule then answers the
            // stored blocks of the rule being edited.
            Assert.Equal(new[] { "iLogic.setRuleName(\"Rule0\",false);", "iLogic.loadRule();" }, Page.ExecutedScripts);
            Assert.Equal("blocks of Rule0", Page.CallQuery("LoadRule", ""));

            // Editing a rule of the other document type loads the page again under that type
            // instead of reusing the part's page.
            Edit(assembly, Stored(assembly, "Rule1"));

            Assert.EndsWith("?docType=2", Page.LoadedUrls.Last());
            Assert.Equal("blocks of Rule1", Page.CallQuery("LoadRule", ""));
        }

        [Fact]
        public void EditRule_InAnotherDocument_SavesTheEditsInTheTransactionOfTheirOwnDocument()
        {
            var part = Open("Bracket.ipt", "Rule0");
            var assembly = Open("Frame.iam", "Rule1");
            Edit(part, Stored(part, "Rule0"));
            EditBlocks("new blocks", "new text");
            // "y" answers the save prompt that moving to another rule raises while Rule0 still has
            // unsaved edits.
            Answer("y");

            Edit(assembly, Stored(assembly, "Rule1"));

            Assert.Equal("new blocks", Stored(part, "Rule0").CodeblocksData);
            // The save is the last transaction, so one undo reverts it. This shows the edits were
            // stored on the part even though the assembly's edit had started.
            Assert.True(Transactions.UndoTransaction());
            Assert.Equal("blocks of Rule0", Stored(part, "Rule0").CodeblocksData);
        }

        [Fact]
        public void PromptToSaveRuleIfNecessary_SavesOrDropsTheEditsAsTheUserAnswers()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            EditBlocks("dropped blocks", "dropped text");
            // "n" drops the edits. The cache stops reporting unsaved changes and the stored blocks
            // stay as the fixture wrote them.
            Answer("n");

            EditorLauncher.PromptToSaveRuleIfNecessary();

            // The prompt goes to the console error writer the fixture captures, with the window
            // title as its caption.
            Assert.Contains("Codeblocks - Rule0: The rule has changes", Reported.ToString());
            Assert.False(Host.CurrentRuleCache.HasUnsavedChanges);
            Assert.Equal("blocks of Rule0", Stored(document, "Rule0").CodeblocksData);

            EditBlocks("kept blocks", "kept text");
            Answer("y");
            EditorLauncher.PromptToSaveRuleIfNecessary();

            Assert.Equal("kept blocks", Stored(document, "Rule0").CodeblocksData);
        }

        [Fact]
        public void ConvertToText_SavesAndClosesTheOpenRule_ThenMakesTheRulesTextInOneTransaction()
        {
            var document = Open("Bracket.ipt", "Rule0", "Rule1");
            var rule0 = Stored(document, "Rule0");
            Edit(document, rule0);
            EditBlocks("edited blocks", "edited text");
            Answer("y");

            // Rule0 is open with unsaved edits, and "y" saves them first. Rule0's text therefore
            // becomes "edited text" and its blocks are emptied, while Rule1 keeps its written
            // text.
            RuleConverter.ConvertToText(new List<ILmiRule> { rule0, Stored(document, "Rule1") }, App, document);

            Assert.Equal(("edited text", ""), (Stored(document, "Rule0").RuleText, Stored(document, "Rule0").CodeblocksData));
            Assert.Equal(("text of Rule1", ""), (Stored(document, "Rule1").RuleText, Stored(document, "Rule1").CodeblocksData));
            Assert.Null(Host.CurrentRule);
            Assert.Equal("Codeblocks", Window.Title);
            Assert.Null(ActiveRuleTracker.Instance.GetActiveRuleName(document));

            // One undo brings back both rules' blocks, and Rule0 returns to the edited blocks
            // rather than the written ones. The save is a transaction of its own, made before the
            // conversion's single transaction.
            Assert.True(Transactions.UndoTransaction());
            Assert.Equal("edited blocks", Stored(document, "Rule0").CodeblocksData);
            Assert.Equal("blocks of Rule1", Stored(document, "Rule1").CodeblocksData);
        }

        [Fact]
        public void ConvertToText_DeclinedOrFailing_LeavesEveryRule()
        {
            var document = Open("Bracket.ipt", "Rule0", "Rule1");
            var rule0 = Stored(document, "Rule0");
            var deleted = Stored(document, "Rule1");
            // Rule1 is removed from the document while its object is kept, so a later conversion
            // of a list holding it cannot complete.
            new RuleStorage.DocumentRuleList(document).RemoveRule(deleted);

            // No answer is queued, because the fixture starts with empty input. The conversion
            // prompt is therefore declined and Rule0 keeps its blocks.
            RuleConverter.ConvertToText(new List<ILmiRule> { rule0 }, App, document);

            Assert.Equal("blocks of Rule0", Stored(document, "Rule0").CodeblocksData);

            Answer("y");
            // With "y" the conversion starts but meets the removed rule. Rule0 keeps its blocks
            // and there is no transaction to undo, so no partial conversion is committed.
            RuleConverter.ConvertToText(new List<ILmiRule> { rule0, deleted }, App, document);

            Assert.Equal("blocks of Rule0", Stored(document, "Rule0").CodeblocksData);
            Assert.False(Transactions.UndoTransaction());
        }
    }
}
