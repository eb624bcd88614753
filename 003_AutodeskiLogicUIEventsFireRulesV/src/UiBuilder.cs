// Stand-in for the builder of the event-triggers dialog, which is not in this code: only the type
// that the view-models carry for it.
namespace Autodesk.iLogic.UI.EventsFireRules
{
    /// <summary>
    /// Builds the event-triggers dialog. The dialog and its views are not in this code; here is only
    /// what the view-models carry for them.
    /// </summary>
    internal static class UiBuilder
    {
        /// <summary>
        /// Handed to every list of the dialog for its views; the view-models only pass it on.
        /// </summary>
        internal class RuleConnector
        {
        }
    }
}
