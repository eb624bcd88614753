// Stand-in for the library client's font helper: gives a dialog the CAD host's UI font.
using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Library.Common.Windows
{
    public static class FontUtil
    {
        public static void SetControlFont(Control control, Font font)
        {
            // Child controls that set no font of their own take their parent's.
            control.Font = font;
        }
    }
}
