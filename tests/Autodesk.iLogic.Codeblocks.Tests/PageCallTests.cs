/*
 * Calls the host as the page does, through commands and queries, and checks the stored rule, the
 * scripts sent back, the transaction stack and the console output. EditBlocks sends the blocks and
 * the text joined by U+001E, the separator a save splits on. A rule run by the engine writes its
 * text, indented on a new line, to the captured console, which shows which text ran.
 */
using System;
using System.Linq;
using System.Threading;
using Autodesk.iLogic.Codeblocks.RuleEditor;
using Autodesk.iLogic.Core;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Autodesk.iLogic.Codeblocks.Tests
{
    /// <summary>The page's calls to the host, through the handler the editor registers with the browser.</summary>
    public class PageCallTests : EditorFixture
    {
        [Fact]
        public void WithoutARule_EditsAreDroppedAndQueriesAnswerEmpty()
        {
            // The editor is shown without opening any rule.
            CodeblocksWebView.Instance.ShowCodeblocksWebView();

            EditBlocks("blocks", "text");

            Assert.False(Host.CurrentRuleCache.HasUnsavedChanges);
            Assert.Equal("", Page.CallQuery("LoadRule", ""));
            // Both queries answer an empty string instead of failing when no rule is open.
            Assert.Equal("", Page.CallQuery("CompileRule", ""));
        }

        [Fact]
        public void SaveRule_StoresTheCachedEditsInATransaction_TellsThePage_AndDropsTheCompiledCode()
        {
            var document = Open("Bracket.ipt", "Rule0");
            var rule = Stored(document, "Rule0");
            Edit(document, rule);
            // The rule is compiled before it is edited. A run after the save would print the old
            // text if that compiled code were kept.
            iLogicAddInConnector.CompileRule(document, rule);
            EditBlocks("new blocks", "new text");

            Assert.True(Host.CurrentRuleCache.HasUnsavedChanges);
            Assert.Equal("blocks of Rule0", Stored(document, "Rule0").CodeblocksData);

            Page.CallCommand("SaveRule", "");

            Assert.Equal(("new blocks", "new text"), (Stored(document, "Rule0").CodeblocksData, Stored(document, "Rule0").RuleText));
            Assert.Equal("iLogic.setRuleSavedStatus(true);", Page.ExecutedScripts.Last());
            Assert.False(Host.CurrentRuleCache.HasUnsavedChanges);
            iLogicAddInConnector.RunRule(document, rule);
            // The run prints the new text, so the save dropped the code compiled earlier. The undo
            // then shows that the save was a transaction.
            Assert.Contains("\n  new text", Reported.ToString());
            Assert.True(Transactions.UndoTransaction());
            Assert.Equal("blocks of Rule0", Stored(document, "Rule0").CodeblocksData);
        }

        [Fact]
        public void SaveRule_OfEditsWithoutTheSeparator_AbortsAndLeavesTheRule()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            // The cache gets data that has no separator character in it.
            Page.CallCommand("UpdateRuleDataCache", "blocks without text");

            // The save throws an ArgumentException or a subtype of it. The stored rule, the
            // unsaved flag and the transaction stack are left as they were, and no saved status is
            // sent.
            Assert.ThrowsAny<ArgumentException>(() => Page.CallCommand("SaveRule", ""));

            Assert.Equal("blocks of Rule0", Stored(document, "Rule0").CodeblocksData);
            Assert.True(Host.CurrentRuleCache.HasUnsavedChanges);
            Assert.DoesNotContain("iLogic.setRuleSavedStatus(true);", Page.ExecutedScripts);
            Assert.False(Transactions.UndoTransaction());
        }

        [Fact]
        public void RunningTheOpenRuleFromTheEngine_SavesItsEditsFirst()
        {
            var document = Open("Bracket.ipt", "Rule0");
            var rule = Stored(document, "Rule0");
            Edit(document, rule);
            EditBlocks("blocks", "edited text");

            // The rules browser runs its own object of the rule, read before the editor saves.
            iLogicAddInConnector.RunRule(document, Stored(document, "Rule0"));

            // After the run, the stored text is the edited one and the output shows it. The editor
            // therefore saved before the engine used the rule object it had read earlier.
            Assert.Equal("edited text", Stored(document, "Rule0").RuleText);
            Assert.Contains("\n  edited text", Reported.ToString());
        }

        [Fact]
        public void CompileRule_SavesTheEditsAndAnswersTheEnginesResultAsJson()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            EditBlocks("blocks", "compiled text");

            // The query saves the cached text first, then answers the engine's compile result as
            // JSON with Success and RuleName.
            var result = JObject.Parse((string)Page.CallQuery("CompileRule", ""));

            Assert.True((bool)result["Success"]);
            Assert.Equal("Rule0", (string)result["RuleName"]);
            Assert.Equal("compiled text", Stored(document, "Rule0").RuleText);
        }

        [Fact]
        public void RunRule_SavesAtOnce_ThenRunsTheRuleFromTheMessageLoop()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            EditBlocks("blocks", "run text");

            // RunRule saves at once but posts the run to the message loop, so nothing has run
            // until messages are pumped.
            Page.CallCommand("RunRule", "");

            Assert.Equal("run text", Stored(document, "Rule0").RuleText);
            Assert.DoesNotContain("runs in", Reported.ToString());
            // PumpMessages calls DoEvents every 10 ms for 500 ms, long enough for the posted run.
            PumpMessages();
            Assert.Contains("[iLogic] rule Rule0 runs in " + document.FullFileName, Reported.ToString());
            Assert.Contains("\n  run text", Reported.ToString());
        }

        [Fact]
        public void GetInstalledFonts_AnswersTheFontNamesAsJson()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));

            // The query answers "{}" until the font list is ready. It is polled up to 100 times,
            // 50 ms apart, which allows about 5 seconds.
            string fonts = "{}";
            for (int i = 0; i < 100 && fonts == "{}"; i++)
            {
                Thread.Sleep(50);
                fonts = (string)Page.CallQuery("GetInstalledFonts", "");
            }

            Assert.NotEmpty(JArray.Parse(fonts));
        }

        [Fact]
        public void RefreshAndHelp_GoToThePageCallbackOnceRegistered_ElseReloadThePage()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));

            // No page callback is registered yet, so RefreshPanel reloads the page. That makes a
            // second URL after the one Edit loaded.
            Page.CallCommand("RefreshPanel", "");
            Assert.Equal(2, Page.LoadedUrls.Count);

            // Once the page registers its callback, RefreshPanel invokes it instead of loading the
            // page again.
            Page.NotifyCallback("refreshPanelCallback", "callback7");
            Page.CallCommand("RefreshPanel", "");
            Assert.Equal(new[] { "callback7" }, Page.InvokedCallbacks);
            Assert.Equal(2, Page.LoadedUrls.Count);

            // ErrorPageRefresh reloads the page even with a callback registered, and the same host
            // object stays registered under "codeblocks".
            Page.CallCommand("ErrorPageRefresh", "");
            Assert.Equal(3, Page.LoadedUrls.Count);
            Assert.Same(Host, Page.HostObjects["codeblocks"]);

            Page.CallCommand("LaunchHelp", "blocks");
            // The help request is written to the console with its topic file.
            Assert.Contains("[help] : Rule_Logger.htm", Reported.ToString());
        }

        [Fact]
        public void CloseRule_OffersToSave_ThenClosesTheEditorAndLetsGoOfTheEngineEvents()
        {
            var document = Open("Bracket.ipt", "Rule0");
            Edit(document, Stored(document, "Rule0"));
            // The page is kept here because closing the rule disposes the view instance, and Page
            // could no longer reach it.
            var closedPage = Page;
            EditBlocks("closing blocks", "closing text");
            Answer("y");

            closedPage.CallCommand("CloseRule", "");

            Assert.False(CodeblocksWebView.HasInstance);
            Assert.Null(Window);
            Assert.Equal("closing blocks", Stored(document, "Rule0").CodeblocksData);
            int scripts = closedPage.ExecutedScripts.Count;
            // Activating the document after the close sends no script to the old page, which shows
            // the engine event handlers were removed.
            IlogicBrowserRuleDataEvents.ActivateDocument(document);
            Assert.Equal(scripts, closedPage.ExecutedScripts.Count);
        }
    }
}
