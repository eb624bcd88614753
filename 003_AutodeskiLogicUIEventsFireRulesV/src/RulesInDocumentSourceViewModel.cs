using Autodesk.iLogic.Core.EventsFireRules.Model;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    /// <summary>
    /// The rules stored in the document, from which rules are dragged onto events.
    /// </summary>
    internal class RulesInDocumentSourceViewModel : RulesOnEventsThemeViewModel
    {
        private readonly RulesInDocumentSource rulesInDocumentSource;

        internal RulesInDocumentSourceViewModel(RulesInDocumentSource rulesInDocumentSource)
        {
            this.rulesInDocumentSource = rulesInDocumentSource;
        }
    }
}
