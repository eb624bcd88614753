// Stand-in for the rules engine's lists of rules on events, written from the callers in part 003.
using System.Collections.ObjectModel;
using iLogic;

namespace Autodesk.iLogic.Core.EventsFireRules.Model
{
    /// <summary>
    /// The rules on events for one scope: a document type, or all of them.
    /// </summary>
    public class RulesOnEvents
    {
        public RulesOnEvents(InventorDocumentTypes documentTypes)
        {
            DocumentTypes = documentTypes;
        }

        public InventorDocumentTypes DocumentTypes { get; }

        public RulesOnEventCollection RulesCollection { get; } = new RulesOnEventCollection();

        /// <summary>
        /// An empty list of the same kind and scope.
        /// </summary>
        public virtual RulesOnEvents NewInstance()
        {
            return new RulesOnEvents(DocumentTypes);
        }
    }

    /// <summary>
    /// The rules on events stored in one document.
    /// </summary>
    public class RulesOnEventsInDocument : RulesOnEvents
    {
        public RulesOnEventsInDocument(InventorDocumentTypes documentType)
            : base(documentType)
        {
        }

        public override RulesOnEvents NewInstance()
        {
            return new RulesOnEventsInDocument(DocumentTypes);
        }
    }

    /// <summary>
    /// The global rules on events, one list per scope.
    /// </summary>
    public class GlobalRulesOnEvents
    {
        public RulesOnEventsCollection RulesByDocumentType { get; } = new RulesOnEventsCollection();
    }

    public class RulesOnEventCollection : KeyedCollection<InventorEventCode, RulesOnEvent>
    {
        protected override InventorEventCode GetKeyForItem(RulesOnEvent item)
        {
            return item.EventType;
        }
    }

    public class RulesOnEventsCollection : KeyedCollection<InventorDocumentTypes, RulesOnEvents>
    {
        protected override InventorDocumentTypes GetKeyForItem(RulesOnEvents item)
        {
            return item.DocumentTypes;
        }
    }
}
