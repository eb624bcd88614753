using System.Collections.Generic;
using Inventor;

namespace Autodesk.iLogic.Codeblocks.RuleEditor
{
    /// <summary>
    /// Remembers, for each document, the name of the rule last shown in the editor, so that the
    /// rule comes back when the document is active again.
    /// </summary>
    internal class ActiveRuleTracker
    {
        internal static ActiveRuleTracker Instance { get; } = new ActiveRuleTracker();

        private readonly Dictionary<Document, string> _activeRuleNames = new Dictionary<Document, string>();

        internal void SetActiveRuleName(Document doc, string ruleName)
        {
            if (doc != null)
            {
                _activeRuleNames[doc] = ruleName;
            }
        }

        internal string GetActiveRuleName(Document doc)
        {
            return _activeRuleNames.TryGetValue(doc, out string ruleName) ? ruleName : null;
        }

        internal void ClearActiveRuleName(Document doc)
        {
            _activeRuleNames.Remove(doc);
        }
    }
}
