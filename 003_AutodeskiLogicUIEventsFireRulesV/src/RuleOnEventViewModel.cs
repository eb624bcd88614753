using Autodesk.iLogic.Core.EventsFireRules.Model;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    /// <summary>
    /// One of an event's own rules: unlike an inherited rule it can be edited, so it has a context
    /// menu.
    /// </summary>
    internal class RuleOnEventViewModel : BaseRuleOnEventViewModel
    {
        internal RuleOnEventViewModel(RuleOnEvent rule, RulesOnEventViewModel parent)
            : base(rule, parent)
        {
        }

        public override bool SupportsContextMenu => true;
    }
}
