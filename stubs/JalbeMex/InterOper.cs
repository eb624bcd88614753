// Stand-in for the outside library's JalbeMex.InterOper: converts between WPF units (1/96 inch)
// and device pixels at the screen's DPI, as the file dialog's settings need.
using System.Drawing;

namespace JalbeMex
{
    public static class InterOper
    {
        public static void WPFPointToGDIPoint(System.Windows.Point point, out int x, out int y)
        {
            _GetScale(out double scaleX, out double scaleY);
            x = (int)System.Math.Round(point.X * scaleX);
            y = (int)System.Math.Round(point.Y * scaleY);
        }

        public static void WPFSizeToGDISize(System.Windows.Size size, out uint width, out uint height)
        {
            _GetScale(out double scaleX, out double scaleY);
            width = (uint)System.Math.Round(size.Width * scaleX);
            height = (uint)System.Math.Round(size.Height * scaleY);
        }

        public static System.Windows.Point GDIPointToWPFPoint(int x, int y)
        {
            _GetScale(out double scaleX, out double scaleY);
            return new System.Windows.Point(x / scaleX, y / scaleY);
        }

        // Device pixels per WPF unit, from the screen's DPI
        private static void _GetScale(out double scaleX, out double scaleY)
        {
            using (var graphics = Graphics.FromHwnd(System.IntPtr.Zero))
            {
                scaleX = graphics.DpiX / 96.0;
                scaleY = graphics.DpiY / 96.0;
            }
        }
    }
}
