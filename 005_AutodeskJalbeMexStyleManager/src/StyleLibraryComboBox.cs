/*
 * Owner-drawn, drop-down-list combo box that lists style libraries as "Name (Path)". A static list
 * tracks every live instance so AddStyleLibrary can push a new entry into all open boxes; each box
 * joins that list in its constructor and leaves it in Dispose. A new box loads the current
 * StyleManager.StyleLibraryNameMap entries and selects the first one if any exist.
 */
using System ;
using System.Collections ;
using System.Drawing ;
using System.Windows.Forms ;
namespace Autodesk.JalbeMex.StyleManager
{
	public class StyleLibraryComboBox : System.Windows.Forms.ComboBox
	{
		private static ArrayList _styleLibraryComboBoxes = new ArrayList() ;
		public StyleLibraryComboBox()
		{
			this.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.StyleLibraryComboBox_DrawItem);
			DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed ;
			DropDownStyle = ComboBoxStyle.DropDownList ;
			_styleLibraryComboBoxes.Add(this) ;
			foreach (StyleLibraryNameMapItem item in StyleManager.StyleLibraryNameMap)
			{
				Items.Add(item) ;
			}
			if (Items.Count != 0)
			{
				SelectedIndex = 0 ;
			}
		}

		public static void AddStyleLibrary(ref StyleLibraryNameMapItem item)
		{
			foreach (StyleLibraryComboBox comboBox in _styleLibraryComboBoxes)
			{
				comboBox.Items.Add(item) ;
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Removing the box first keeps AddStyleLibrary from adding items to a disposed
			// control.
			_styleLibraryComboBoxes.Remove(this) ;
			base.Dispose( disposing );
		}

		protected void StyleLibraryComboBox_DrawItem(object sender, DrawItemEventArgs e)
		{
			// The index is -1 when there is no item to draw, and then nothing is painted.
			if ((e.Index >= 0) && (Items.Count > e.Index))
			{
				// Draw the background
				e.DrawBackground();

				StyleLibraryNameMapItem item = (StyleLibraryNameMapItem)Items[e.Index];
				string text = string.Format("{0} ({1})", item.Name, item.StyleLibraryPath);
				Brush brush = new SolidBrush(e.ForeColor);
				e.Graphics.DrawString(text, e.Font, brush, new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height)); 
				 e.DrawFocusRectangle();
			}
		}
	}
}
