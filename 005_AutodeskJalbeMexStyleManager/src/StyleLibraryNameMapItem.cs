/*
 * Pairs a project name with an existing style library folder and validates both on construction.
 * Null arguments throw ArgumentNullException, and an empty name or a missing folder throws
 * ArgumentException.
 */
using System;
using Microsoft.VisualBasic;
using System.IO;
namespace Autodesk.JalbeMex.StyleManager
{
	public class StyleLibraryNameMapItem
	{
		private string _name;
		private string _styleLibraryPath;

		// Access methods

		public string Name {
			get { return _name; }
		}
		public string StyleLibraryPath {
			get { return _styleLibraryPath; }
		}

		public StyleLibraryNameMapItem(ref string theName, ref string theStyleLibraryPath)
		{
			// validate incoming name and path strings
			if (theName == null | theStyleLibraryPath == null) {
				throw new ArgumentNullException();
			}
			if (theName == "" | !Directory.Exists(theStyleLibraryPath)) {
				throw new ArgumentException();
			}

			_name = theName;
			// The path is stored absolute and without a trailing separator (C:\Styles\ becomes
			// C:\Styles), matching how StyleManager normalizes library paths.
			_styleLibraryPath = Path.GetFullPath(theStyleLibraryPath).TrimEnd(Path.DirectorySeparatorChar);
		}
	}
}
