/*
 * Edge values combine into corners, e.g. Top 2 | Left 1 = TopLeft 3.
 */
namespace JalbeMex.InvDockUI
{
	internal enum BorderDirection
	{
		Left = 1,
		Top = 2,
		Right = 4,
		Bottom = 8,
		TopLeft = 3,
		BottomRight = 12,
		TopRight = 6,
		BottomLeft = 9,
		Horizontal = 16,
		Vertical = 32
	}
}
