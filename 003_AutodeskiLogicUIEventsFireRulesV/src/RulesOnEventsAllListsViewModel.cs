/*
 * Top-level view model of the event-rules dialog, built over RulesOnEventsAllLists. It creates the
 * rule source view models once and shares them between the global rules view model and the list
 * for this document. Per-type global lists are created on first request by GetGlobalRulesViewModel
 * and stored in RulesByDocumentType, so later reads return the same instance. The Update methods
 * rebuild inherited rows: each type list inherits from All, and the this-document list inherits
 * from All and then from its own type. WriteChangesBackToModel stores only the lists that report
 * changes.
 */
using Autodesk.iLogic.Core.EventsFireRules.Model;
using Autodesk.iLogic.CommonUI.UI;
using Autodesk.iLogic.Core;
using iLogic;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    internal class RulesOnEventsAllListsViewModel : RulesOnEventsThemeViewModel
    {
        private readonly RulesOnEventsAllLists allLists;
        private readonly GlobalRulesOnEventsViewModel globalRulesViewModel;
        private readonly RulesSourceViewModel rulesSource;
        /// <summary>
        /// Not readonly, because ReplaceRulesOnEventsForThisDocument swaps it.
        /// </summary>
        private RulesOnEventsViewModel rulesForThisDocument;

        internal UiBuilder.RuleConnector RuleConnector { get; }

        internal RulesOnEventsAllListsViewModel(RulesOnEventsAllLists allLists, UiBuilder.RuleConnector ruleConnector)
        {
            this.allLists = allLists;
            RuleConnector = ruleConnector;
            rulesSource = new RulesSourceViewModel(
                new RulesInDocumentSourceViewModel(allLists.RulesInDocumentSource),
                new ExternalRulesSourceViewModel(allLists.ExternalRulesSource),
                allLists.DocumentAndWorkspacePaths);
            globalRulesViewModel = new GlobalRulesOnEventsViewModel(allLists.GlobalRules, allLists.FilePermissionStatus, rulesSource, ruleConnector);
            // A null permission status makes this list writable and hides the file-path text.
            // Passing true adds the events that apply only to rules stored in a document.
            rulesForThisDocument = new RulesOnEventsViewModel(allLists.InDocumentRuleList, null, rulesSource, true, ruleConnector);
        }

        internal RulesOnEventsViewModel GetGlobalRulesViewModel(InventorDocumentTypes documentTypes)
        {
            // Returns the cached list for this type when one exists.
            if (globalRulesViewModel.RulesByDocumentType.Contains(documentTypes))
                return globalRulesViewModel.RulesByDocumentType[documentTypes];

            // Otherwise creates an empty list with the global file's permission status and without
            // the document-only events, then registers it so the next call finds it.
            var newModel = new RulesOnEvents(documentTypes);
            var newViewModel = new RulesOnEventsViewModel(newModel, allLists.FilePermissionStatus,
                rulesSource, false, RuleConnector);

            globalRulesViewModel.RulesByDocumentType.Add(newViewModel);

            return newViewModel;
        }

        internal void ReplaceRulesOnEventsForThisDocument(RulesOnEventsViewModel replacement)
        {
            // The replacement keeps the current ExternalRulesSource; its own value is overwritten.
            var oldExternalRulesSource = rulesForThisDocument.ExternalRulesSource;
            rulesForThisDocument = replacement;
            rulesForThisDocument.ExternalRulesSource = oldExternalRulesSource;
        }

        public RulesOnEventsViewModel RulesForThisDocument
        {
            get
            {
                return rulesForThisDocument;
            }
        }

        public RulesOnEventsViewModel RulesForAll
        {
            get
            {
                return GetGlobalRulesViewModel(InventorDocumentTypes.All);
            }
        }

        public RulesOnEventsViewModel RulesForParts
        {
            get
            {
                return GetGlobalRulesViewModel(InventorDocumentTypes.Part);
            }
        }

        public RulesOnEventsViewModel RulesForAssemblies
        {
            get
            {
                return GetGlobalRulesViewModel(InventorDocumentTypes.Assembly);
            }
        }

        public RulesOnEventsViewModel RulesForDrawings
        {
            get
            {
                return GetGlobalRulesViewModel(InventorDocumentTypes.Drawing);
            }
        }

        public void UpdatePartInheritedRules()
        {
            // A null second parent means part rules inherit only from All.
            RulesForParts.UpdateInheritedRules(RulesForAll, null);
        }

        public void UpdateAssemblyInheritedRules()
        {
            RulesForAssemblies.UpdateInheritedRules(RulesForAll, null);
        }

        public void UpdateDrawingInheritedRules()
        {
            RulesForDrawings.UpdateInheritedRules(RulesForAll, null);
        }

        public void UpdateThisDocumentInheritedRules()
        {
            var thisDocumentType = allLists.DocumentType;
            // For a part document, each event row first receives the All rules and then the Part
            // rules, so a Part rule ends up marked IsLast when Part has any for that event.
            RulesForThisDocument.UpdateInheritedRules(RulesForAll, GetGlobalRulesViewModel(thisDocumentType));
        }

        public bool HavePermissionToModifyGlobalRules
        {
            get { return allLists.FilePermissionStatus.HaveWritePermission; }
        }

        public System.Windows.Media.ImageSource HelpImageSource
        {
            get
            {
                // The bitmap is chosen by the current theme and converted again on every read.
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                    (ThemeState.IsDarkTheme
                        ? CommonUI.Resources.CommonDarkImages.help
                        : CommonUI.Resources.CommonLightImages.help
                    ).GetHbitmap(),
                    System.IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
        }

        internal void WriteChangesBackToModel()
        {
            var globalRuleModel = globalRulesViewModel.BackToModel();

            // The modified global rules are set only when something changed; otherwise the earlier
            // value stays.
            if (globalRuleModel.Item2)
            {
                allLists.ModifiedGlobalRules = globalRuleModel.Item1;
            }

		    var rulesInDocModel = rulesForThisDocument.BackToModel();

            if (rulesInDocModel.Item2)
            {
                // The as cast gives null if the rebuilt model is not a RulesOnEventsInDocument.
                allLists.ModifiedInDocumentRules = rulesInDocModel.Item1 as RulesOnEventsInDocument;
            }
        }
    }
}
