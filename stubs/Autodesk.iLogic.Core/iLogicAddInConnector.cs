// Stand-in for the rules engine's connection to the rules add-in (namespace Autodesk.iLogic.Core).
// The add-in hands it the host application when it starts. The engine's compiler and runner are not
// rebuilt here: a rule with code compiles to that code, one without fails with an error; running a
// rule first has the editors save it (RuleSavedCheck), compiles it unless its code is kept from an
// earlier compile, and writes that code to standard error, line by line, as the run. Error messages
// go to standard error too, as the stand-in host has no screen.
using System;
using System.Collections.Generic;
using iLogic;

namespace Autodesk.iLogic.Core
{
    public static class iLogicAddInConnector
    {
        private static Inventor.Application _application;

        public static Inventor.Application Application
        {
            get { return _application; }
            set
            {
                _application = value;
                iLogicCentral.Instance.TransactionEventsManager.Attach(value);
            }
        }

        public static object CompileRule(Inventor.Document document, ILmiRule rule)
        {
            var errors = new List<string>();
            if (string.IsNullOrWhiteSpace(rule.RuleText))
                errors.Add($"The rule '{rule.Name}' has no code.");
            else
                iLogicCentral.Instance.CodeAssemblies[iLogicCentral.CodeKey(rule)] = rule.RuleText;
            return new RuleCompileResult(rule.Name, errors);
        }

        public static void RunRule(Inventor.Document document, ILmiRule rule)
        {
            RuleVisitorRunner.OnRuleSavedCheck(document, rule);
            if (!iLogicCentral.Instance.CodeAssemblies.TryGetValue(iLogicCentral.CodeKey(rule), out string code))
            {
                var result = (RuleCompileResult)CompileRule(document, rule);
                if (!result.Success)
                {
                    ShowErrorMessage(new InvalidOperationException(string.Join(Environment.NewLine, result.Errors)));
                    return;
                }
                code = rule.RuleText;
            }
            Console.Error.WriteLine($"[iLogic] rule {rule.Name} runs in {document.FullFileName}:");
            foreach (string line in code.Split('\n'))
                Console.Error.WriteLine("  " + line.TrimEnd('\r'));
        }

        public static void ShowErrorMessage(Exception ex)
        {
            Console.Error.WriteLine("[iLogic] error: " + ex.Message);
        }
    }

    public class RuleCompileResult
    {
        public RuleCompileResult(string ruleName, List<string> errors)
        {
            RuleName = ruleName;
            Errors = errors;
        }

        public string RuleName { get; }
        public bool Success => Errors.Count == 0;
        public List<string> Errors { get; }
    }
}
