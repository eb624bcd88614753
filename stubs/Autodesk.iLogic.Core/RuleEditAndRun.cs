// Stand-in for the rules engine's runner (namespace iLogic): the check it makes before a rule runs,
// which lets an editor save the rule first, and the dropping of a rule's compiled code once the
// rule has changed.
using System;
using Autodesk.iLogic.Core;
using Inventor;

namespace iLogic
{
    public static class RuleVisitorRunner
    {
        public static event EventHandler<RuleSavedCheckEventArgs> RuleSavedCheck;

        internal static void OnRuleSavedCheck(Document document, ILmiRule rule)
        {
            RuleSavedCheck?.Invoke(null, new RuleSavedCheckEventArgs(document, rule));
        }

        public class RuleSavedCheckEventArgs : EventArgs
        {
            public RuleSavedCheckEventArgs(Document document, ILmiRule rule)
            {
                Document = document;
                Rule = rule;
            }

            public Document Document { get; }
            public ILmiRule Rule { get; }
        }
    }

    public static class RuleEditAndRun
    {
        public static void ClearCodeAssembly(ILmiRule rule, iLogicCentral central)
        {
            central.CodeAssemblies.Remove(iLogicCentral.CodeKey(rule));
        }
    }
}
