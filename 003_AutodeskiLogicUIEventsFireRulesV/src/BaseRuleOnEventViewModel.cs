using System;
using System.ComponentModel;
using System.Windows.Media;
using Autodesk.iLogic.CommonUI.UI;
using Autodesk.iLogic.Core.EventsFireRules.Model;
using Autodesk.iLogic.UI.EventsFireRules.Resources;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    /// <summary>
    /// Base class for <see cref="RuleOnEventViewModel"/>
    /// </summary>
    internal class BaseRuleOnEventViewModel : RulesOnEventsThemeViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the <see cref="RuleOnEvent"/> instance
        /// </summary>
        protected readonly RuleOnEvent ruleOnEvent;
        /// <summary>
        /// The parent ViewModel as a <see cref="RulesOnEventViewModel"/>
        /// </summary>
        protected RulesOnEventViewModel parent;
        private bool _isSelected;

        /// <summary>
        /// This border has a visible bottom thickness. In order to avoid IListBoxItemStyle conflicts with IsSelected behavior, we use both LeftBorder and BottomBorder with Visibility property
        /// </summary>
        protected static System.Windows.Thickness BottomLineThickness = new System.Windows.Thickness(0, 0, 0, 1);
        /// <summary>
        /// This border has an invisible thickness. In order to avoid IListBoxItemStyle conflicts with IsSelected behavior, we use both LeftBorder and BottomBorder with Visibility property
        /// </summary>
        protected static System.Windows.Thickness InvisibleThickness = new System.Windows.Thickness(0);


        /// <summary>
        /// Creates a <see cref="BaseRuleOnEventViewModel"/>
        /// </summary>
        /// <param name="rule"></param>
        /// <param name="parent"></param>
        internal BaseRuleOnEventViewModel(RuleOnEvent rule, RulesOnEventViewModel parent)
        {
            // Name, display name and icon are read from this model on each access rather than
            // copied here.
            ruleOnEvent = rule;
            // This parent can later be replaced through the Parent setter, and the insert methods
            // always use the current one.
            this.parent = parent;
        }

        /// <summary>
        /// Rule name
        /// </summary>
        public string RuleName => ruleOnEvent.RuleName;
        /// <summary>
        /// Rule display name
        /// </summary>
        public string DisplayName => ruleOnEvent.DisplayName;

        /// <summary>
        /// Name for the image image source element
        /// </summary>
        public string ImageSourceName => ruleOnEvent.IsCodeblocks ? CodeblocksRuleImageSource : RuleImageSource;

        /// <summary>
        /// The <see cref="RuleOnEvent"/> associated to the ViewModel
        /// </summary>
        internal RuleOnEvent ModelRule => ruleOnEvent;
        
        /// <summary>
        /// If the ViewModel supports a context menu, for example <see cref="RuleOnEventViewModel"/>, then override this with "true"
        /// </summary>
        public virtual bool SupportsContextMenu => false;
        
        /// <summary>
        /// The opacity of the ViewModel's item. Override this to dim the item.
        /// </summary>
        public virtual double Opacity => 1;
        
        /// <summary>
        /// A foreground Brush which uses the theme context
        /// </summary>
        public virtual System.Windows.Media.Brush RuleNameForegroundBrush => WpfThemeColors.BrowserTextBrush;
        
        /// <summary>
        /// A border color which uses the theme context
        /// </summary>
        public virtual System.Windows.Media.Color DropIndicatorBorderColor => WpfThemeColors.BrowserTextColor;

        /// <summary>
        /// The ToolTip to display
        /// </summary>
        public virtual string ToolTip => DialogResources.DragDestinationToolTip;

        /// <summary>
        /// The parent View Model as an <see cref="RulesOnEventViewModel"/>
        /// </summary>
        public virtual RulesOnEventViewModel Parent { get => parent; internal set => parent = value; }
        
        /// <summary>
        /// If the ViewModel is selected. It could be used to set the border visibility.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // The event is raised on every set, even when the value does not change, so bound
                // list styling refreshes each time.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>
        /// Event when a property change
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Asks the parent ViewModel to insert a rule file after this instance
        /// </summary>
        internal void AddRuleFileAfterThis(string filePath)
        {
            // The rule's position is looked up at call time, so insertion stays correct after
            // earlier items are added, removed or reordered.
            int index = parent.IndexOf(this);
            // Adding one places the file directly after this rule. If this rule sits at index 2,
            // the file goes in at 3 and everything from 3 onward moves down one.
            parent.InsertRuleFile(index + 1, filePath);
        }
        /// <summary>
        /// Asks the parent ViewModel to insert an intern rule after this instance
        /// </summary>
        internal void AddInternalRuleAfterThis(RuleInDocument inDocRule)
        {
            int index = parent.IndexOf(this);
            // The in-document rule is wrapped in a new RuleOnEvent because the parent inserts
            // RuleOnEvent models, not RuleInDocument instances.
            RuleOnEvent modelRule = new RuleOnEvent(inDocRule);
            // As with rule files, index + 1 puts the new rule immediately after this one.
            parent.InsertModelRule(index + 1, modelRule);
        }
    }
}
