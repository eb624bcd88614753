using System;
using System.Collections.ObjectModel;
using Autodesk.iLogic.Core.EventsFireRules.Model;
using iLogic;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    /// <summary>
    /// The global lists, one per scope (all documents, parts, assemblies, drawings). Scopes that
    /// have no stored rules are added by the owner when first shown.
    /// </summary>
    internal class GlobalRulesOnEventsViewModel
    {
        private readonly RulesOnEventsViewModelCollection rulesByDocumentType = new RulesOnEventsViewModelCollection();

        internal GlobalRulesOnEventsViewModel(GlobalRulesOnEvents globalRules, FilePermissionStatus permissionStatus,
            RulesSourceViewModel rulesSource, UiBuilder.RuleConnector ruleConnector)
        {
            foreach (var rulesModel in globalRules.RulesByDocumentType)
            {
                rulesByDocumentType.Add(new RulesOnEventsViewModel(rulesModel, permissionStatus, rulesSource, false, ruleConnector));
            }
        }

        internal RulesOnEventsViewModelCollection RulesByDocumentType
        {
            get { return rulesByDocumentType; }
        }

        /// <summary>
        /// Scopes left with no events are dropped from the model, as events with no rules are. The
        /// flag is true if any scope changed.
        /// </summary>
        internal Tuple<GlobalRulesOnEvents, bool> BackToModel()
        {
            var newModel = new GlobalRulesOnEvents();
            var valueChanged = false;

            foreach (var item in rulesByDocumentType)
            {
                var itemModel = item.BackToModel();
                if (itemModel.Item1.RulesCollection.Count > 0)
                    newModel.RulesByDocumentType.Add(itemModel.Item1);

                if (itemModel.Item2)
                    valueChanged = true;
            }

            return new Tuple<GlobalRulesOnEvents, bool>(newModel, valueChanged);
        }

        internal class RulesOnEventsViewModelCollection : KeyedCollection<InventorDocumentTypes, RulesOnEventsViewModel>
        {
            protected override InventorDocumentTypes GetKeyForItem(RulesOnEventsViewModel item)
            {
                return item.DocumentTypes;
            }
        }
    }
}
