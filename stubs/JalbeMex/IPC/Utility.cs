// Stand-in for the outside library's JalbeMex.IPC.Utility: keeps a window rectangle (device
// pixels) on a visible screen.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JalbeMex.IPC
{
    public static class Utility
    {
        /// <summary>
        /// Moves the rectangle inside the working area of the screen nearest to it, shrunk to that
        /// area where it is larger.
        /// </summary>
        public static Rectangle EnsureRectVisible(Rectangle rect)
        {
            var area = Screen.GetWorkingArea(rect);
            int width = Math.Min(rect.Width, area.Width);
            int height = Math.Min(rect.Height, area.Height);
            int left = Math.Max(area.Left, Math.Min(rect.Left, area.Right - width));
            int top = Math.Max(area.Top, Math.Min(rect.Top, area.Bottom - height));
            return new Rectangle(left, top, width, height);
        }
    }
}
