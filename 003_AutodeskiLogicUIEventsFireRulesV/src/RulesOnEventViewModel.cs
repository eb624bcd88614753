/*
 * Holds the rules for one event in two collections: the event's own rules, wrapped from the
 * RulesOnEvent model, and inherited rules copied from other lists' rows for the same event.
 * AllRules stacks the inherited rules above the own rules for display. The insert and remove
 * methods change only the own rules and set changedInThisSession. BackToModel builds a fresh
 * RulesOnEvent from the own rules in their current order and returns that flag, so inherited rules
 * never reach the model. Callers refresh inheritance by calling ClearInheritedRules and then
 * AddInheritedRules.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Media;
using Autodesk.iLogic.Core.EventsFireRules;
using Autodesk.iLogic.Core.EventsFireRules.Model;
using iLogic;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    internal class RulesOnEventViewModel : RulesOnEventsThemeViewModel
    {
        private readonly RulesOnEvent rulesOnEventModel;
        /// <summary>
        /// These are the own rules in display order, which is the order BackToModel writes back.
        /// </summary>
        private readonly ObservableCollection<RuleOnEventViewModel> rules = new ObservableCollection<RuleOnEventViewModel>();
        private readonly ObservableCollection<InheritedRuleOnEventViewModel> inheritedRules
            = new ObservableCollection<InheritedRuleOnEventViewModel>();
        /// <summary>
        /// Set by every insert or remove and never reset, so it stays true even if an insert is
        /// later undone by a remove.
        /// </summary>
        private bool changedInThisSession;
        private readonly DocumentAndWorkspacePaths documentAndWorkspacePaths;

        internal RulesOnEventViewModel(RulesOnEvent rules, DocumentAndWorkspacePaths documentAndWorkspacePaths)
        {
            this.rulesOnEventModel = rules;
            this.documentAndWorkspacePaths = documentAndWorkspacePaths;
            InitializeChildren();
        }

        /// <summary>
        /// Wrapping the rules that already exist does not mark the row as changed.
        /// </summary>
        private void InitializeChildren()
        {
            foreach (var item in rulesOnEventModel.Rules)
            {
                rules.Add(new RuleOnEventViewModel(item, this));
            }
        }

        internal void ClearInheritedRules()
        {
            inheritedRules.Clear();
        }

        /// <summary>
        /// Copies only otherParent's own rules, not its inherited ones, and wraps the same
        /// ModelRule objects with this row as parent. Each call appends, so callers clear the list
        /// first.
        /// </summary>
        internal void AddInheritedRules(RulesOnEventViewModel otherParent, InventorDocumentTypes sourceTypes)
        {
            foreach (var rule in otherParent.Rules)
            {
                inheritedRules.Add(new InheritedRuleOnEventViewModel(rule.ModelRule, this, sourceTypes));
            }
        }

        public InventorEventCode EventType
        {
            get { return rulesOnEventModel.EventType; }
        }

        public string EventName
        {
            get { return InventorEventNames.GetName(rulesOnEventModel.EventType); }
        }

        public ObservableCollection<RuleOnEventViewModel> Rules
        {
            get { return rules; }
        }

        public ObservableCollection<InheritedRuleOnEventViewModel> InheritedRules
        {
            get { return inheritedRules; }
        }

        public bool IsSelected { get; set; }

        public Color DropIndicatorBorderColor
        {
            // The row's own border is visible only when there are no inherited rules. Otherwise
            // the inherited row marked IsLast draws it.
            get { return inheritedRules.Count > 0 ? Colors.Transparent : CommonUI.UI.WpfThemeColors.BrowserTextColor; }
        }

        /// <summary>
        /// A new CompositeCollection is built on every read. Its containers point at the live
        /// collections, so later edits show through, with inherited rules first.
        /// </summary>
        public CompositeCollection AllRules
        {
            get
            {
                var collection = new CompositeCollection();
                collection.Add(new CollectionContainer { Collection = inheritedRules });
                collection.Add(new CollectionContainer { Collection = rules });
                return collection;
            }
        }

        internal int IndexOf(BaseRuleOnEventViewModel baseRuleVm)
        {
            var vm = baseRuleVm as RuleOnEventViewModel;
            // Only own rules have an index. An inherited row fails the cast and returns -1.
            return vm == null ? -1 : rules.IndexOf(vm);
        }

        internal void AddRuleFile(string filePath)
        {
            var newRule = new RuleOnEvent(filePath, documentAndWorkspacePaths);
            // Rules added this way go to the top of the list, at index 0.
            InsertModelRule(0, newRule);
        }

        internal void AddInternalRule(RuleInDocument ruleInDoc)
        {
            var newRule = new RuleOnEvent(ruleInDoc);
            InsertModelRule(0, newRule);
        }

        internal void InsertRuleFile(int index, string filePath)
        {
            var newRule = new RuleOnEvent(filePath, documentAndWorkspacePaths);
            InsertModelRule(index, newRule);
        }

        internal void InsertModelRule(int index, RuleOnEvent rule)
        {
            // A negative index is ignored without creating a view model.
            if (index < 0)
                return;

            var newVM = new RuleOnEventViewModel(rule, this);
            InsertRule(index, newVM);
        }

        internal void InsertRule(int index, RuleOnEventViewModel rule)
        {
            if (index < 0)
                return;

            // Re-parenting keeps a rule moved from another event's row pointing at this row.
            rule.Parent = this;
            // An index past the end appends: with 3 rules, index 5 puts the rule at position 3.
            if (index >= rules.Count)
                rules.Add(rule);
            else
                rules.Insert(index, rule);

            changedInThisSession = true;
        }

        internal void RemoveRule(RuleOnEventViewModel rule)
        {
            rules.Remove(rule);
            changedInThisSession = true;
        }

        /// <summary>
        /// Returns the next rule if there is one, otherwise the previous one. With [A,B,C], B gives
        /// C and C gives B. A lone rule, or a rule not in the list, gives null.
        /// </summary>
        internal RuleOnEventViewModel GetNextOrPreviousRule(RuleOnEventViewModel rule)
        {
            int itemIndex = rules.IndexOf(rule);

            if (itemIndex >= 0 && itemIndex < rules.Count - 1)
            {
                return rules[itemIndex + 1];
            }
            else if (itemIndex > 0)
            {
                return rules[itemIndex - 1];
            }

            return null;
        }

        internal Tuple<RulesOnEvent, bool> BackToModel()
        {
            // The rebuilt model holds only the own rules. Inherited rules are left out.
            var newModel = new RulesOnEvent(EventType);

            foreach (var item in rules)
            {
                newModel.Rules.Add(item.ModelRule);
            }

            return new Tuple<RulesOnEvent, bool>(newModel, changedInThisSession);
        }
    }
}
