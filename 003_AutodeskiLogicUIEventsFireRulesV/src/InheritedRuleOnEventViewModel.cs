/*
 * A view-model row for a rule that another rule list supplies to this one. It is shown beside the
 * list's own rules, at half opacity with gray text, and its tooltip names the list it came from.
 * The owning RulesOnEventsViewModel sets IsLast on the final inherited row of each event, and only
 * that row returns a visible drop-indicator border color.
 */
using iLogic;
using System.Windows;
using System.Windows.Media;
using Autodesk.iLogic.Core.EventsFireRules.Model;
using Autodesk.iLogic.UI.EventsFireRules.Resources;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    internal class InheritedRuleOnEventViewModel : BaseRuleOnEventViewModel
    {
        /// <summary>
        /// The scope the rule was inherited from, such as all documents or only parts; ToolTip
        /// picks its text from this value.
        /// </summary>
        private readonly InventorDocumentTypes sourceTypes;

        internal InheritedRuleOnEventViewModel(RuleOnEvent rule, RulesOnEventViewModel parent, InventorDocumentTypes sourceTypes)
            : base(rule, parent)
        {
            this.sourceTypes = sourceTypes;
        }

        public override string ToolTip
        {
            get
            {
                switch (sourceTypes)
                {
                    case InventorDocumentTypes.All:
                        return DialogResources.InheritedFromAllDocuments;
                    case InventorDocumentTypes.Part:
                        return DialogResources.InheritedFromParts;
                    case InventorDocumentTypes.Assembly:
                        return DialogResources.InheritedFromAssemblies;
                    case InventorDocumentTypes.Drawing:
                        return DialogResources.InheritedFromDrawings;
                    default:
                        // Any value other than the four handled scopes gives an empty tooltip.
                        return string.Empty;
                }
            }
        }

        public override double Opacity
        {
            get
            {
                // This is a constant 0.5, whatever the theme or source scope.
                return 0.5;
            }
        }

        public override Brush RuleNameForegroundBrush
        {
            get
            {
                // Dark theme uses the lighter gray, and light theme uses plain gray.
                if (CommonUI.UI.ThemeState.IsDarkTheme)
                    return Brushes.LightGray;

                return Brushes.Gray;
            }
        }

        /// <summary>
        /// RulesOnEventsViewModel.UpdateInheritedRules sets this on the last inherited entry of
        /// each event row after rebuilding. AllRules lists inherited rules first, so this row sits
        /// just above the list's own rules.
        /// </summary>
        internal bool IsLast { get; set; }

        public override Color DropIndicatorBorderColor
        {
            get
            {
                // Only the last inherited row draws the border, in the browser text color. Every
                // other inherited row is transparent.
                return IsLast
                    ? CommonUI.UI.WpfThemeColors.BrowserTextColor
                    : Colors.Transparent;
            }
        }
    }
}
