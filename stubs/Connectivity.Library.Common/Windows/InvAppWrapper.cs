// Stand-in for the library client's wrapper of the CAD host application. Without a host, its UI
// font is the system's dialog font.
using System.Drawing;

namespace Connectivity.Library.Common.Windows
{
    public static class InvAppWrapper
    {
        public static Font CurrentFont => SystemFonts.MessageBoxFont;
    }
}
