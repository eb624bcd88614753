using System;
using System.Collections;
using Microsoft.VisualBasic;
using System.Resources;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.JalbeMex.StyleManager
{
    /// <summary>
    /// Static registry of the known style libraries, the project name map, resources and icons
    /// shared by the application.
    /// </summary>
    public class StyleManager
    {
		// Member variables

		private static ResourceManager _styleResources;
		private static ResourceManager _iconResources;
		private static OpenDialog _openDialog;
		private static ArrayList _styleLibraryNameMap;
		private static ArrayList _allStyleLibraries;
		private static ImageList _icons;

		// Static constructor

		static StyleManager()
		{
			_styleResources = new ResourceManager("Autodesk.JalbeMex.StyleManager.StyleResources", typeof(StyleManager).Assembly);
			_iconResources = new ResourceManager("Autodesk.JalbeMex.StyleManager.IconResources", typeof(StyleManager).Assembly);
			_openDialog = new OpenDialog();
			_styleLibraryNameMap = new ArrayList();
			_allStyleLibraries = new ArrayList();
			// one 16 x 16 icon per style collection type, in the order of StyleLibraryInfo.IconIndex
			_icons = new ImageList();
			_icons.Images.AddStrip((System.Drawing.Image)_iconResources.GetObject("StyleCollectionIcons"));
		}

		// Access methods

		public static ResourceManager StyleResources {
			get { return _styleResources; }
		}

		public static OpenDialog OpenDialog {
			get { return _openDialog; }
		}

		public static ArrayList StyleLibraryNameMap {
			get { return _styleLibraryNameMap; }
		}

		public static ArrayList AllStyleLibraries {
			get { return _allStyleLibraries; }
		}

		public static ImageList Icons {
			get { return _icons; }
		}

		// Static methods

		public static StyleLibraryNameMapItem AddNamedStyleLibrary(ref string theProjectName, ref string theStyleLibraryPath)
		{
			// validate incoming name and path strings
			if (theProjectName == null | theStyleLibraryPath == null | theProjectName == "" | theStyleLibraryPath == "") {
				return null;
			}
			// Normalized to full path without trailing separator so the case-insensitive lookup in
			// GetStyleLibrary finds the same library however it was typed.
			theStyleLibraryPath = Path.GetFullPath(theStyleLibraryPath).TrimEnd(Path.DirectorySeparatorChar);

			// setup a style library info
			StyleLibraryNameMapItem styleLibItem = null;

			// add to the all list if this is a new style library we haven't seen before
			try {
				// Each folder is kept once in the all list even when several projects name it; any
				// failure creating it makes the whole add return null.
				if (GetStyleLibrary(ref theStyleLibraryPath) == null) {
					_allStyleLibraries.Add(new StyleLibrary(ref theStyleLibraryPath));
				}
			}
			catch (Exception) {
                return null;
			}

			// create the map item
			styleLibItem = new StyleLibraryNameMapItem(ref theProjectName, ref theStyleLibraryPath);

			// put the default style library first
			string resourceName = "DefaultLiteral";
			string item0 = "";
			string item1 = "";
			string item2 = "";
			string name = SafeLoadString(ref resourceName, ref item0, ref item1, ref item2);
			// Ordinal, case-sensitive match against the localized default name; only that entry
			// goes to index 0, so the default stays first.
			if (string.Compare(theProjectName, name) == 0) {  //This is the default
				_styleLibraryNameMap.Insert(0, styleLibItem);
			}
			else {
				_styleLibraryNameMap.Add(styleLibItem);
			}
			return styleLibItem;
		}

		public static StyleLibraryNameMapItem AddNamedUserStyleLibrary(ref string theStyleLibraryPath)
		{
			// validate incoming path string
			if ((theStyleLibraryPath == null) || (!Directory.Exists(theStyleLibraryPath))) {
				return null;
			}

			// get the user style library name
			string resourceName = "UserStyleLibraryLiteral";
			string item0 = "";
			string item1 = "";
			string item2 = "";
			string name = SafeLoadString(ref resourceName, ref item0, ref item1, ref item2);

			// add it in
			StyleLibraryNameMapItem result = default(StyleLibraryNameMapItem);
			// May return null, and that null is still passed to the combo box.
			result = StyleManager.AddNamedStyleLibrary(ref name, ref theStyleLibraryPath);

			// add it to the combo box
			StyleLibraryComboBox.AddStyleLibrary(ref result);

			return result;
		}

		/// <summary>
		/// Throws on null or empty path; returns null when no registered library matches, comparing
		/// paths without regard to case.
		/// </summary>
		public static StyleLibrary GetStyleLibrary(ref string theStyleLibraryPath)
		{
			// validate incoming path string
			if (theStyleLibraryPath == null) {
				throw new ArgumentNullException();
			}
			if (theStyleLibraryPath == "") {
				throw new ArgumentException();
			}

			// look through all styles to see which one has this path
			foreach (StyleLibrary styleLibrary in _allStyleLibraries) {
				if (string.Compare(styleLibrary.Path, theStyleLibraryPath, true) == 0) {
					return styleLibrary;
				}
			}
			return null;
		}

		private static string SafeLoadString(ref string strName, [System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.DefaultParameterValue("")] ref string item0, [System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.DefaultParameterValue("")] ref string item1, [System.Runtime.InteropServices.Optional()][System.Runtime.InteropServices.DefaultParameterValue("")] ref string item2)
		{
            ResourceManager resources = StyleResources;
            return Utilities.SafeLoadString(ref resources, ref strName, ref item0, ref item1, ref item2);
		}

	}

}
