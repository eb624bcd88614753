using System;
using System.IO;
using System.Linq;
using System.Threading;
using Autodesk.iLogic.Codeblocks.Client;
using Autodesk.iLogic.Codeblocks.RuleEditor;
using Autodesk.iLogic.Core;
using iLogic;
using JalbeMex.WebBrowser;
using Newtonsoft.Json.Linq;
using Xunit;

// The editor view, the rules engine's events and the console are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.iLogic.Codeblocks.Tests
{
    /// <summary>
    /// The in-memory host with the rules engine started on it, as the rules add-in starts it;
    /// documents with rules written to a temporary folder; the prompts answered from the console
    /// and what the engine and host report read from it.
    /// </summary>
    public abstract class EditorFixture : IDisposable
    {
        private readonly TextWriter _error = Console.Error;
        private readonly TextReader _in = Console.In;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "codeblocks-tests-" + Guid.NewGuid().ToString("N"));

        protected readonly Inventor.InMemory.Application App = new Inventor.InMemory.Application();
        protected readonly StringWriter Reported = new StringWriter();

        protected EditorFixture()
        {
            Directory.CreateDirectory(_folder);
            iLogicAddInConnector.Application = App;
            Console.SetError(Reported);
            Answer("");
        }

        public void Dispose()
        {
            Answer("n");
            if (CodeblocksWebView.HasInstance)
                CodeblocksWebView.Instance.CloseDockableWindow();
            Console.SetError(_error);
            Console.SetIn(_in);
            Directory.Delete(_folder, true);
        }

        /// <summary>A document whose rules have the text "text of NAME" and the blocks "blocks of NAME".</summary>
        protected Inventor.Document Open(string fileName, params string[] ruleNames)
        {
            string path = Path.Combine(_folder, fileName);
            var rules = new JArray(ruleNames.Select(n => new JObject { ["Name"] = n, ["Text"] = "text of " + n, ["CodeblocksData"] = "blocks of " + n }));
            File.WriteAllText(path, new JObject { ["AddInData"] = new JObject { ["iLogicRules"] = rules } }.ToString());
            return App.Documents.Open(path);
        }

        protected static RuleStorage.RuleInDocument Stored(Inventor.Document document, string ruleName) =>
            new RuleStorage.DocumentRuleList(document).GetRule(ruleName);

        protected static void Answer(string answers) => Console.SetIn(new StringReader(answers));

        protected static CodeblocksHostObject Host => CodeblocksWebView.Instance.GetHostObject();

        protected static RecordingWebBrowser Page => (RecordingWebBrowser)CodeblocksWebView.Instance.WebBrowser;

        protected Inventor.InMemory.TransactionManager Transactions => (Inventor.InMemory.TransactionManager)App.TransactionManager;

        protected Inventor.InMemory.DockableWindow Window =>
            ((Inventor.InMemory.DockableWindows)App.UserInterfaceManager.DockableWindows)["iLogicCodeblocksEditor"];

        protected static void Edit(Inventor.Document document, ILmiRule rule, int addRuleTransactionId = 0) =>
            Assert.Equal(0, new EditorLauncher(document).EditRule(rule, addRuleTransactionId, true));

        /// <summary>What the page sends when the user changes the blocks.</summary>
        protected static void EditBlocks(string blocks, string text) =>
            Page.CallCommand("UpdateRuleDataCache", blocks + '\u001E' + text);

        /// <summary>Runs the window's message loop for a while, as the host's main thread does.</summary>
        protected static void PumpMessages(int milliseconds = 500)
        {
            for (int waited = 0; waited < milliseconds; waited += 10)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
