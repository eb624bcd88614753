/*
 * Constant identifiers for one ribbon control: its ribbon, tab, panel and control ids, plus a
 * display name and an internal name.
 */
namespace InteractiveTutorial
{
    public class CreatorButtonData
    {
        public const string RibbonId = "ZeroDoc";
        public const string TabId = "id_GetStarted";
        public const string PanelId = "id_Panel_Tutorial";
        public const string ControlId = "AppInteractiveTutorialsCmd";
        public const string DisplayName = "Creator";
        public const string InternalName = "interactive tutorial creator";
    }
}
