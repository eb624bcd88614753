/*
 * Names the sides, corners and axes of a border as bit values, so that each corner is the OR of
 * two side bits.
 */
using System.Windows;
using System.Windows.Controls;
using Wpf = System.Windows;
using WpfControl = System.Windows.Controls;

namespace JalbeMex.InvDockUI
{
    internal enum BorderDirection
    {
        Left = 0x1,
        Top = 0x2,
        Right = 0x4,
        Bottom = 0x8,
        /// <summary>
        /// TopLeft is 0x2 | 0x1 = 0x3; Horizontal (0x10) and Vertical (0x20) use bits that no side
        /// or corner sets.
        /// </summary>
        TopLeft = Top | Left,
        BottomRight = Bottom | Right,
        TopRight = Top | Right,
        BottomLeft = Bottom | Left,
        Horizontal = 0x10,
        Vertical = 0x20,
    }
}
