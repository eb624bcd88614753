// Stand-in for the rules add-in's shared UI library: its image resources for each theme. The
// images are blank placeholders of the usual 16 pixel size.
using System.Drawing;

namespace Autodesk.iLogic.CommonUI.Resources
{
    public static partial class CommonDarkImages
    {
        public static Bitmap help
        {
            get { return new Bitmap(16, 16); }
        }
    }

    public static partial class CommonLightImages
    {
        public static Bitmap help
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
