/*
 * Builds one list of event rows for a scope, either a global document type or the current
 * document. The rows come from a fixed event set chosen by document type and by whether rules
 * stored in the document are used. Each row wraps the model's stored rules for that event, or an
 * empty set if none are stored. Properties derive permission and status text for the global rules
 * file; a null permission status means a document list that is always writable.
 * UpdateInheritedRules fills rows from parent lists by matching event. BackToModel rebuilds a
 * model from the rows and reports whether any row changed.
 */
using Autodesk.iLogic.Core.EventsFireRules;
using Autodesk.iLogic.Core.EventsFireRules.Model;
using Autodesk.iLogic.UI.EventsFireRules.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using iLogic;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    internal class RulesOnEventsViewModel : RulesOnEventsThemeViewModel
    {
        private readonly RulesOnEvents rulesModel;
        private readonly FilePermissionStatus permissionStatus;
        private readonly ObservableCollection<RulesOnEventViewModel> rulesOnEvents;
        private readonly DocumentAndWorkspacePaths documentAndWorkspacePaths;

        public RulesInDocumentSourceViewModel RulesInDocumentSource { get; }

        /// <summary>
        /// Has an internal setter so ReplaceRulesOnEventsForThisDocument can keep the earlier
        /// external source.
        /// </summary>
        public ExternalRulesSourceViewModel ExternalRulesSource { get; internal set; }

        public bool UseRulesInDocument { get; }

        public UiBuilder.RuleConnector RuleConnector { get; }

        internal RulesOnEventsViewModel(RulesOnEvents rulesModel, FilePermissionStatus permissionStatus,
            RulesSourceViewModel rulesSource, bool useRulesInDocument, UiBuilder.RuleConnector ruleConnector)
        {
            this.rulesModel = rulesModel;
            this.permissionStatus = permissionStatus;
            rulesOnEvents = new ObservableCollection<RulesOnEventViewModel>();
            RulesInDocumentSource = rulesSource.RulesInDocument;
            ExternalRulesSource = rulesSource.ExternalRules;
            documentAndWorkspacePaths = rulesSource.DocumentAndWorkspacePaths;
            UseRulesInDocument = useRulesInDocument;
            RuleConnector = ruleConnector;

            InitializeView();
        }

        /// <summary>
        /// The order of these calls sets the row order. A global Part list gets 11 rows: Open, New,
        /// Save, SaveCopy, DesignAccelerator, Close, Activate, ViewChange, InventorStartup,
        /// RefreshView, ClientEvent. A Part document list also gets Delete and Rename, for 13.
        /// </summary>
        private void InitializeView()
        {
            AddEvent(InventorEventCode.OnOpenDocument);
            AddEvent(InventorEventCode.OnNewDocument);
            AddEvent(InventorEventCode.OnSaveDocument);
            AddEvent(InventorEventCode.OnSaveCopyDocument);
            AddEvent(InventorEventCode.OnDesignAccelerator);
            AddEvent(InventorEventCode.OnCloseDocument);

            if (rulesModel.DocumentTypes == InventorDocumentTypes.Part
                || rulesModel.DocumentTypes == InventorDocumentTypes.Assembly)
            {
                AddEvent(InventorEventCode.OnDocumentActivate);
                AddEvent(InventorEventCode.OnViewChange);
            }

            AddEvent(InventorEventCode.OnInventorStartup);

            if (UseRulesInDocument)
            {
                AddEvent(InventorEventCode.OnDeleteDocument);
            }

            if (rulesModel.DocumentTypes == InventorDocumentTypes.Part)
            {
                AddEvent(InventorEventCode.OnRefreshView);

                if (UseRulesInDocument)
                {
                    AddEvent(InventorEventCode.OnRenameDocument);
                }

                AddEvent(InventorEventCode.OnClientEvent);
            }

            if (rulesModel.DocumentTypes == InventorDocumentTypes.Assembly && UseRulesInDocument)
            {
                AddEvent(InventorEventCode.OnOccurrenceAdd);
                AddEvent(InventorEventCode.OnOccurrenceDelete);
            }

            if (rulesModel.DocumentTypes == InventorDocumentTypes.Drawing && UseRulesInDocument)
            {
                AddEvent(InventorEventCode.OnPrintDocument);
            }
        }

        /// <summary>
        /// A missing event gets a new empty RulesOnEvent that is not added to the model here. It
        /// reaches the model only through BackToModel, and only if it then has rules.
        /// </summary>
        private void AddEvent(InventorEventCode eventType)
        {
            if (rulesModel.RulesCollection.Contains(eventType))
                rulesOnEvents.Add(new RulesOnEventViewModel(rulesModel.RulesCollection[eventType], documentAndWorkspacePaths));
            else
                rulesOnEvents.Add(new RulesOnEventViewModel(new RulesOnEvent(eventType), documentAndWorkspacePaths));
        }

        public ObservableCollection<RulesOnEventViewModel> RulesOnEvents
        {
            get
            {
                return rulesOnEvents;
            }
        }

        public InventorDocumentTypes DocumentTypes
        {
            get
            {
                return rulesModel.DocumentTypes;
            }
        }

        public bool HaveWritePermission
        {
            get
            {
                // A null status counts as writable.
                return permissionStatus == null || permissionStatus.HaveWritePermission;
            }
        }

        public bool RulesAreReadonly
        {
            get
            {
                return !HaveWritePermission;
            }
        }

        public bool ExternalRulesFolderIsUndefined
        {
            get
            {
                // A null status means the folder is never reported as undefined.
                return permissionStatus != null && permissionStatus.PathIsUndefined;
            }
        }

        public string RulesOnEventsFilePathMessage
        {
            get
            {
                if (permissionStatus == null)
                    return null;

                var path = permissionStatus.FilePath;
                // An empty or missing path gives null instead of a message.
                return string.IsNullOrEmpty(path)
                    ? null
                    : string.Format(DialogResources.StoredInTheFile, path);
            }
        }

        public string ExternalRulesToolTip
        {
            get
            {
                return ExternalRulesFolderIsUndefined
                     ? DialogResources.YouHaventConfiguredExternalRules
                     : DialogResources.DragSourceToolTip;
            }
        }

        public bool LockedTextVisible
        {
            // The locked text is hidden while the external rules folder is undefined.
            get { return !ExternalRulesFolderIsUndefined; }
        }

        public string RulesPermissionStatusText
        {
            get
            {
                if (permissionStatus == null)
                    return null;

                // The undefined-folder message takes priority over any write-permission message.
                if (ExternalRulesFolderIsUndefined)
                {
                    return DialogResources.YouHaventConfiguredExternalRules
                        + Environment.NewLine + DialogResources.PleaseUseiLogicConfigurationDialog;
                }

                if (!permissionStatus.HaveWritePermission)
                {
                    // Without a lock holder a generic denial is shown; otherwise the message names
                    // the holder's user and machine.
                    if (permissionStatus.LockHolder == null)
                        return DialogResources.GlobalTriggersModifyPermissionDenied;

                    return string.Format(DialogResources.GlobalTriggersBeingModifiedByOtherUser,
                                         permissionStatus.LockHolder.UserName,
                                         permissionStatus.LockHolder.MachineName);
                }

                return null;
            }
        }

        /// <summary>
        /// Counts only own rules; inherited rules are not included.
        /// </summary>
        public int TotalRuleCount
        {
            get
            {
                var ruleCount = 0;
                foreach (var rulesOnEvent in rulesOnEvents)
                {
                    ruleCount += rulesOnEvent.Rules.Count;
                }
                return ruleCount;
            }
        }

        internal void UpdateInheritedRules(RulesOnEventsViewModel firstParent, RulesOnEventsViewModel secondParent)
        {
            // Clears every row first, because AddInheritedRules appends.
            foreach (var item in RulesOnEvents)
            {
                item.ClearInheritedRules();
            }

            // The first parent's rules are added before the second's. For example, if All has 2
            // Save rules and Part has 1, the Save row gets 3 inherited rules and the Part rule is
            // last.
            UpdateInheritedRules(firstParent);
            UpdateInheritedRules(secondParent);

            // Marks only the final inherited entry of each row. The entries are newly created
            // objects, so no earlier flag remains.
            foreach (var item in RulesOnEvents)
            {
                var last = item.InheritedRules.LastOrDefault();
                if (last != null)
                {
                    last.IsLast = true;
                }
            }
        }

        internal void UpdateInheritedRules(RulesOnEventsViewModel parent)
        {
            if (parent == null)
                return;

            var parentRowsByEvent = new Dictionary<InventorEventCode, RulesOnEventViewModel>();
            foreach (var otherOnEvents in parent.RulesOnEvents)
            {
                // Assigning through the indexer means a duplicate event row in the parent replaces
                // the earlier one instead of throwing.
                parentRowsByEvent[otherOnEvents.EventType] = otherOnEvents;
            }

            foreach (var item in RulesOnEvents)
            {
                RulesOnEventViewModel otherOnEvents;
                if (parentRowsByEvent.TryGetValue(item.EventType, out otherOnEvents))
                    item.AddInheritedRules(otherOnEvents, parent.DocumentTypes);
            }
        }

        internal Tuple<RulesOnEvents, bool> BackToModel()
        {
            var newModel = rulesModel.NewInstance();
            var valueChanged = false;

            foreach (var item in rulesOnEvents)
            {
                var itemModel = item.BackToModel();
                // Events with no own rules are left out of the rebuilt model.
                if (itemModel.Item1.Rules.Count > 0)
                    newModel.RulesCollection.Add(itemModel.Item1);

                // The list counts as changed if any single row reports a change.
                if (itemModel.Item2)
                    valueChanged = true;
            }

            return new Tuple<RulesOnEvents, bool>(newModel, valueChanged);
        }
    }
}
