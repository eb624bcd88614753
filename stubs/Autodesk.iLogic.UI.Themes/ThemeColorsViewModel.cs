// Stand-in for the rules add-in's theme library: the base of its themed view-models. Part 003
// derives from it and uses none of its members.
namespace Autodesk.iLogic.UI.Themes
{
    public class ThemeColorsViewModel
    {
    }
}
