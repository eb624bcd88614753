// Example for part 002: plays the rules add-in that calls the Codeblocks editor, and the editor's
// web page. It opens a document with a Codeblocks rule in the in-memory host, opens the rule in
// the editor (EditorLauncher.EditRule), sends the page's calls (LoadRule, UpdateRuleDataCache,
// SaveRule, CompileRule, RunRule) through the handler the editor registered with the browser,
// shows the saved rule, and converts it to a text rule (RuleConverter.ConvertToText), which asks
// first: the answer is read from standard input (y converts; the default, No, leaves the rule).
//
//   xvfb-run -a mono CodeblocksExample.exe [DOCUMENT]
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Autodesk.iLogic.Codeblocks.RuleEditor;
using Autodesk.iLogic.Core;
using iLogic;
using JalbeMex.WebBrowser;

namespace CodeblocksExample
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Bracket.ipt");

            // The rules add-in starts with the host and hands the application to the rules engine.
            var application = new Inventor.InMemory.Application();
            iLogicAddInConnector.Application = application;
            Inventor.Document document = application.Documents.Open(path);
            RuleStorage.RuleInDocument rule = new RuleStorage.DocumentRuleList(document).GetRule("Set Thickness");
            Show("Rule in the document", rule);

            // The user opens the rule in the Codeblocks editor.
            new EditorLauncher(document).EditRule(rule, 0, true);
            var browser = (RecordingWebBrowser)CodeblocksWebView.Instance.WebBrowser;
            var window = ((Inventor.InMemory.DockableWindows)application.UserInterfaceManager.DockableWindows)["iLogicCodeblocksEditor"];
            Console.WriteLine($"Window \"{window.Title}\" shown: {window.Visible}; page {browser.LoadedUrls[0]}");
            Console.WriteLine("Scripts run on the page: " + string.Join(" ", browser.ExecutedScripts));

            // The page asks for the rule's blocks, the user edits them, and the page saves, compiles and runs the rule.
            Console.WriteLine("LoadRule: " + browser.CallQuery("LoadRule", ""));
            browser.CallCommand("UpdateRuleDataCache",
                "{\"blocks\":[{\"type\":\"parameter_set\",\"name\":\"Thickness\",\"value\":6}]}" + '\u001E' + "Parameter(\"Thickness\") = 6");
            browser.CallCommand("SaveRule", "");
            Console.WriteLine("Scripts run on the page: " + string.Join(" ", browser.ExecutedScripts.GetRange(2, browser.ExecutedScripts.Count - 2)));
            Console.WriteLine("CompileRule: " + browser.CallQuery("CompileRule", ""));
            browser.CallCommand("RunRule", "");
            // The run starts from a timer of the window's message loop.
            for (int i = 0; i < 50; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
            Show("Rule saved in the document", new RuleStorage.DocumentRuleList(document).GetRule("Set Thickness"));

            // The user converts the rule to a text rule.
            RuleConverter.ConvertToText(new List<ILmiRule> { rule }, application, document);
            Show("Rule after converting", new RuleStorage.DocumentRuleList(document).GetRule("Set Thickness"));
            Console.WriteLine($"Window \"{window.Title}\"");
        }

        private static void Show(string heading, ILmiRule rule)
        {
            Console.WriteLine($"{heading}: \"{rule.Name}\"");
            Console.WriteLine("  text:   " + rule.RuleText);
            Console.WriteLine("  blocks: " + rule.CodeblocksData);
        }
    }
}
