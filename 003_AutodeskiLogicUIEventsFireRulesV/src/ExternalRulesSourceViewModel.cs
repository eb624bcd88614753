using Autodesk.iLogic.Core.EventsFireRules.Model;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    /// <summary>
    /// The rule files of the external rules folders, from which rules are dragged onto events.
    /// </summary>
    internal class ExternalRulesSourceViewModel : RulesOnEventsThemeViewModel
    {
        private readonly ExternalRulesSource externalRulesSource;

        internal ExternalRulesSourceViewModel(ExternalRulesSource externalRulesSource)
        {
            this.externalRulesSource = externalRulesSource;
        }
    }
}
