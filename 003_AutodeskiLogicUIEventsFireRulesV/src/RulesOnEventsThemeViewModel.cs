/*
 * Gives the dialog's icon paths as relative strings under ..\..\Images, in a Light or Dark
 * subfolder chosen by the current theme each time a path is read. For example, in the dark theme
 * LightningImageSource returns ..\..\Images\Dark\lightning_16x16.png, and after a switch to the
 * light theme the same property returns the Light path.
 */
using Autodesk.iLogic.CommonUI.UI;
using Autodesk.iLogic.UI.Themes;

namespace Autodesk.iLogic.UI.EventsFireRules.ViewModel
{
    public class RulesOnEventsThemeViewModel : ThemeColorsViewModel
    {
        public string LightningImageSource
        {
            get
            {
                return ImagesFolder + @"\lightning_16x16.png";
            }
        }

        public string Lightning32ImageSource
        {
            get
            {
                return ImagesFolder + @"\lightning_32x32.png";
            }
        }

        public string RuleImageSource
        {
            get
            {
                return ImagesFolder + @"\addRule_16.png";
            }
        }

        public string CodeblocksRuleImageSource
        {
            get
            {
                return ImagesFolder + @"\rule_enabled_codeblocks.png";
            }
        }
        
        public string InterferenceImageSource
        {
            get
            {
                return ImagesFolder + @"\Interference_Info_16x16.png";
            }
        }

        public string FolderOpenImageSource
        {
            get
            {
                return ImagesFolder + @"\folder_open_node.png";
            }
        }

        public string FolderClosedImageSource
        {
            get
            {
                return ImagesFolder + @"\folder_closed_node.png";
            }
        }

        private string ImagesFolder
        {
            // A relative path that the consumer of the string must resolve.
            get { return @"..\..\Images\" + LightOrDark; }
        }

        private string LightOrDark
        {
            // Re-evaluated on each read, so a theme change is picked up without rebuilding the
            // view model.
            get { return ThemeState.IsDarkTheme ? "Dark" : "Light"; }
        }
    }
}
