using System ;
using System.IO ;
namespace Autodesk.JalbeMex.StyleManager
{
	/// <summary>
	/// Wrapper for System.Windows.Forms.FolderBrowserDialog that remember's
	/// the composite MRU of all created instances
	/// </summary>
	public class OpenDialog
	{
		/// <summary>
		/// Static, so every OpenDialog shares one dialog and one remembered folder; setting
		/// Description on one instance changes it for all.
		/// </summary>
		private static string _mruPath ;
		private static System.Windows.Forms.FolderBrowserDialog _openDialog = new System.Windows.Forms.FolderBrowserDialog();
		public OpenDialog()
		{
		}
		/// <summary> Gets or sets the descriptive text displayed above the tree view control in the dialog </summary>
		public string Description
		{
			get
			{
				return _openDialog.Description ;
			}
			set
			{
				_openDialog.Description = value ;
			}
		}
		/// <summary> Gets the path selected by the user </summary>
		public string SelectedPath
		{
			get
			{
				// The trailing separator is removed so that "C:\Styles\" and "C:\Styles" give the
				// same string.
				return _openDialog.SelectedPath.TrimEnd(Path.DirectorySeparatorChar) ;
			}
		}
		/// <summary> Gets or sets a value indicating whether the New Folder button appears in the folder browser dialog </summary>
		public bool ShowNewFolderButton
		{
			get
			{
				return _openDialog.ShowNewFolderButton ;
			}

			set
			{
				_openDialog.ShowNewFolderButton = value ;
			}
		}
		public System.Windows.Forms.DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner)
		{
			// Opens at the last folder picked through any instance; before the first pick this is
			// null, and the dialog uses its default start.
			_openDialog.SelectedPath = _mruPath ;
			System.Windows.Forms.DialogResult dr = _openDialog.ShowDialog(owner) ;
			// This is stored even when the user cancels; the dialog's path is then normally left
			// unchanged, so the stored folder stays the same.
			_mruPath = _openDialog.SelectedPath.TrimEnd(Path.DirectorySeparatorChar) ;
			return dr ;
		}
	}
}
