/*
 * Shows two style libraries side by side for one style collection chosen at the top, and runs the
 * commands on them. Every per-side control sits in a two-element array indexed by side (0 left, 1
 * right), and each command looks up its side's library through the selected combo item. ShowStyles
 * is the single refresh: it reads both libraries and fills the lists, status labels and button
 * states, and every command calls it after a change. Copy moves the selected style into the
 * opposite side's library.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace Autodesk.JalbeMex.StyleManager
{
	/// <summary>
	/// The main window: two style libraries side by side, each picked by project, the styles of the
	/// chosen style collection in each, and the commands on them. The side a command names is the
	/// library it changes; Copy imports the selected style into the other side's library.
	/// </summary>
	public class StyleManagerForm : Form
	{
		// Member variables

		private ComboBox _styleCollectionComboBox = new ComboBox();
		/// <summary>
		/// Read at each Copy and passed to ImportStyle as the deep-copy flag.
		/// </summary>
		private CheckBox _deepCopyCheckBox = new CheckBox();
		private StyleLibraryComboBox[] _styleLibraryComboBoxes = new StyleLibraryComboBox[2];
		private Label[] _statusLabels = new Label[2];
		private ListView[] _styleListViews = new ListView[2];
		private Button[] _deleteButtons = new Button[2];
		private Button[] _renameButtons = new Button[2];
		private Button[] _importButtons = new Button[2];
		private Button[] _migrateButtons = new Button[2];

		public StyleManagerForm()
		{
			Text = "Style Library Manager";
			Size = new Size(900, 600);

			// the style collection shown on both sides
			_styleCollectionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_styleCollectionComboBox.Width = 200;
			foreach (StyleLibraryInfo styleLibraryInfo in StyleLibrary.StyleLibraryInfos) {
				// Items are added in the order of StyleLibraryInfos, so a combo index is also an
				// index into that list, as SelectedStyleLibraryInfo assumes.
				_styleCollectionComboBox.Items.Add(styleLibraryInfo[0].Text);
			}
			_styleCollectionComboBox.SelectedIndexChanged += (sender, e) => ShowStyles();
			_deepCopyCheckBox.Text = "Copy substyles too";
			_deepCopyCheckBox.AutoSize = true;

			FlowLayoutPanel commands = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
			commands.Controls.Add(_styleCollectionComboBox);
			commands.Controls.Add(NewButton("Compare", (sender, e) => Compare()));
			commands.Controls.Add(NewButton("Add Library...", (sender, e) => AddStyleLibrary()));
			commands.Controls.Add(NewButton("New Library...", (sender, e) => NewStyleLibrary()));
			commands.Controls.Add(_deepCopyCheckBox);
			commands.Controls.Add(NewButton("Help", (sender, e) => ShowHelp()));

			TableLayoutPanel panes = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
			panes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			panes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
			// The panes must exist before the collection is selected below, because that selection
			// fires ShowStyles, which reads every per-side array.
			for (int side = 0; side < 2; side++) {
				panes.Controls.Add(NewPane(side), side, 0);
			}
			// The panes are added before the command bar because WinForms docks the last-added
			// control first, so the Top bar takes its strip and the Fill panes get the rest.
			Controls.Add(panes);
			Controls.Add(commands);

			if (_styleCollectionComboBox.Items.Count != 0) {
				_styleCollectionComboBox.SelectedIndex = 0;
			}
			// Called again because an empty collection list fires no selection event, and the
			// labels and buttons still need setting.
			ShowStyles();
		}

		/// <summary>
		/// The handlers capture the side parameter, so each pane's buttons act on their own side
		/// rather than on the constructor loop's final value of 2.
		/// </summary>
		private Control NewPane(int side)
		{
			_styleLibraryComboBoxes[side] = new StyleLibraryComboBox { Dock = DockStyle.Top };
			_styleLibraryComboBoxes[side].SelectedIndexChanged += (sender, e) => ShowStyles();
			_statusLabels[side] = new Label { Dock = DockStyle.Top, AutoSize = true };
			_styleListViews[side] = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, SmallImageList = StyleManager.Icons };
			_styleListViews[side].Columns.Add("Style", 250);
			_styleListViews[side].Columns.Add("Match", 80);
			_deleteButtons[side] = NewButton("Delete", (sender, e) => DeleteStyle(side));
			_renameButtons[side] = NewButton("Rename...", (sender, e) => RenameStyle(side));
			// Side 0's button reads "Copy >" because ImportStyle copies into the other side, which
			// here is the right one.
			_importButtons[side] = NewButton((side == 0) ? "Copy >" : "< Copy", (sender, e) => ImportStyle(side));
			_migrateButtons[side] = NewButton("Migrate...", (sender, e) => MigrateStyleLibrary(side));

			FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
			buttons.Controls.AddRange(new Control[] { _deleteButtons[side], _renameButtons[side], _importButtons[side], _migrateButtons[side] });
			Panel pane = new Panel { Dock = DockStyle.Fill };
			// Added as Fill, Bottom, Top, Top. Docking runs from the last-added control, so the
			// picker sits topmost with the status below it, the buttons sit at the bottom, and the
			// list fills the rest.
			pane.Controls.Add(_styleListViews[side]);
			pane.Controls.Add(buttons);
			pane.Controls.Add(_statusLabels[side]);
			pane.Controls.Add(_styleLibraryComboBoxes[side]);
			return pane;
		}

		private static Button NewButton(string text, EventHandler click)
		{
			Button button = new Button { Text = text, AutoSize = true };
			button.Click += click;
			return button;
		}

		private StyleLibrary GetStyleLibrary(int side)
		{
			// Null when nothing is picked on that side; the path is copied to a local because
			// GetStyleLibrary takes it by ref.
			StyleLibraryNameMapItem item = (StyleLibraryNameMapItem)_styleLibraryComboBoxes[side].SelectedItem;
			if (item == null) {
				return null;
			}
			string styleLibraryPath = item.StyleLibraryPath;
			return StyleManager.GetStyleLibrary(ref styleLibraryPath);
		}

		private StyleLibraryInfo SelectedStyleLibraryInfo {
			get {
				int index = _styleCollectionComboBox.SelectedIndex;
				return (index < 0) ? null : (StyleLibraryInfo)StyleLibrary.StyleLibraryInfos[index];
			}
		}

		private Style GetSelectedStyle(int side)
		{
			ListView.SelectedListViewItemCollection items = _styleListViews[side].SelectedItems;
			// MultiSelect is off, so at most one item is selected; its Tag holds the Style set in
			// ShowStyles.
			return (items.Count == 0) ? null : (Style)items[0].Tag;
		}

		// Shows both sides: the status of each library, the styles of the chosen collection with
		// their match status, and the commands that the library's state allows.
		private void ShowStyles()
		{
			StyleLibraryInfo styleLibraryInfo = SelectedStyleLibraryInfo;
			for (int side = 0; side < 2; side++) {
				// Both libraries are looked up on each pass because a side's Copy button depends
				// on the other side's library.
				StyleLibrary styleLibrary = GetStyleLibrary(side);
				StyleLibrary otherStyleLibrary = GetStyleLibrary(1 - side);
				_statusLabels[side].Text = (styleLibrary == null) ? "" : styleLibrary.StatusText;
				_styleListViews[side].Items.Clear();
				if (styleLibrary != null && styleLibraryInfo != null) {
					string internalName = styleLibraryInfo.InternalName;
					StyleCollection styleCollection = styleLibrary.GetStyleCollection(ref internalName);
					if (styleCollection != null) {
						foreach (Style style in styleCollection.Styles) {
							ListViewItem item = new ListViewItem(new string[] { style.ToString(), style.MatchStatus.ToString() }, styleLibraryInfo.IconIndex);
							item.Tag = style;
							_styleListViews[side].Items.Add(item);
						}
					}
				}
				_deleteButtons[side].Enabled = (styleLibrary != null && styleLibrary.EditingAllowed);
				_renameButtons[side].Enabled = (styleLibrary != null && styleLibrary.EditingAllowed);
				// Copy needs libraries on both sides that are not the same object, and the
				// receiving side must allow editing. For example, with the left side editable and
				// the right side read-only, only the right pane's "< Copy" is enabled.
				_importButtons[side].Enabled = (styleLibrary != null && otherStyleLibrary != null && otherStyleLibrary != styleLibrary && otherStyleLibrary.EditingAllowed);
				_migrateButtons[side].Enabled = (styleLibrary != null && styleLibrary.MigrationAllowed);
			}
		}

		private void Compare()
		{
			StyleLibrary firstStyleLibrary = GetStyleLibrary(0);
			StyleLibrary secondStyleLibrary = GetStyleLibrary(1);
			// With no collection chosen nothing is compared, but the panes are still refreshed.
			if (SelectedStyleLibraryInfo != null) {
				string internalName = SelectedStyleLibraryInfo.InternalName;
				StyleLibrary.DetermineDifferences(ref internalName, ref firstStyleLibrary, ref secondStyleLibrary);
			}
			ShowStyles();
		}

		private void DeleteStyle(int side)
		{
			Style style = GetSelectedStyle(side);
			if (style != null) {
				GetStyleLibrary(side).DeleteStyle(ref style);
				ShowStyles();
			}
		}

		private void RenameStyle(int side)
		{
			Style style = GetSelectedStyle(side);
			if (style != null) {
				string newName = Interaction.InputBox("New name of the style:", "Rename Style", style.ToString());
				// InputBox returns an empty string on Cancel, so both Cancel and an unchanged name
				// leave the style as it is.
				if (newName != "" && newName != style.ToString()) {
					GetStyleLibrary(side).RenameStyle(ref style, ref newName);
					ShowStyles();
				}
			}
		}

		private void ImportStyle(int side)
		{
			Style style = GetSelectedStyle(side);
			if (style != null) {
				bool deepCopy = _deepCopyCheckBox.Checked;
				GetStyleLibrary(1 - side).ImportStyle(ref style, ref deepCopy);
				ShowStyles();
			}
		}

		private void MigrateStyleLibrary(int side)
		{
			// Relies on the Migrate button being enabled only when this side has a library that
			// allows migration.
			GetStyleLibrary(side).Migrate();
			ShowStyles();
		}

		// Adds a style library that the user browses to, to both sides.
		private void AddStyleLibrary()
		{
			StyleManager.OpenDialog.Description = "Choose the folder of a style library.";
			if (StyleManager.OpenDialog.ShowDialog(this) == DialogResult.OK) {
				string styleLibraryPath = StyleManager.OpenDialog.SelectedPath;
				StyleManager.AddNamedUserStyleLibrary(ref styleLibraryPath);
			}
		}

		// Makes a new style library in an empty folder from the template beside the program, each
		// collection file at the current version and without styles, and adds it to both sides.
		private void NewStyleLibrary()
		{
			StyleManager.OpenDialog.Description = "Choose an empty folder for the new style library.";
			if (StyleManager.OpenDialog.ShowDialog(this) == DialogResult.OK) {
				string styleLibraryPath = StyleManager.OpenDialog.SelectedPath;
				string templatePath = StyleLibrary.TemplateStyleLibraryPath;
				bool recursive = true;
				// A non-empty folder is refused, and the dialog's own prompt is shown as the
				// message.
				if (Directory.GetFileSystemEntries(styleLibraryPath).Length != 0) {
					MessageBox.Show(this, StyleManager.OpenDialog.Description, Text);
				}
				else if (Utilities.CopyDirectory(ref templatePath, ref styleLibraryPath, ref recursive)) {
					StyleLibrary.OverwriteDuplicatedStyleCollectionFiles(styleLibraryPath);
					StyleManager.AddNamedUserStyleLibrary(ref styleLibraryPath);
				}
			}
		}

		private void ShowHelp()
		{
			string fileName = Utilities.HelpFileName;
			string topicName = string.Empty;
			Utilities.DisplayHelpTopic(ref fileName, ref topicName);
		}
	}
}
