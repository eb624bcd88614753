// Stand-in for the rules engine's document events that rules can be run on, written from the
// callers in part 003.
namespace Autodesk.iLogic.Core.EventsFireRules
{
    /// <summary>
    /// A document or application event that can run rules.
    /// </summary>
    public enum InventorEventCode
    {
        OnOpenDocument,
        OnNewDocument,
        OnSaveDocument,
        OnSaveCopyDocument,
        OnDesignAccelerator,
        OnCloseDocument,
        OnDocumentActivate,
        OnViewChange,
        OnInventorStartup,
        OnDeleteDocument,
        OnRefreshView,
        OnRenameDocument,
        OnClientEvent,
        OnOccurrenceAdd,
        OnOccurrenceDelete,
        OnPrintDocument
    }
}
