/*
 * Describes one style library: its file name, internal name, version, localized display names and
 * an icon index chosen from the internal name. The constructor uses the file name as a resource
 * key in StyleManager's style resources and stores the resulting text under the current Apprentice
 * locale. Later reads go through the Name indexer or the Names collection. Any exception during
 * that lookup is rethrown unchanged to the caller.
 */
using System;
using Inventor;
using Microsoft.VisualBasic;
namespace Autodesk.JalbeMex.StyleManager
{
	public class StyleLibraryInfo
	{
		// Member variables

		private string _fileName;
		private string _internalName;
		private int _version;
		private GlobalizedString _names = new GlobalizedString();

		// Properties

		public string FileName
		{
			get
			{
				return _fileName;
			}
		}
		public string InternalName
		{
			get
			{
				return _internalName;
			}
		}
		public int Version
		{
			get
			{
				return _version;
			}
		}
		/// <summary>
		/// GetString takes its locale by ref, so the indexer passes its own parameter copy and the
		/// caller's argument is never changed; the default locale argument is 0.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Name")]
		public LocalizedString this[int locale = 0]
		{
			get
			{
				return _names.GetString(ref locale);
			}
		}
		public GlobalizedString Names
		{
			get
			{
				return _names;
			}
		}
		public int IconIndex
		{
			get
			{
				// A null internal name is switched as an empty string, so it falls to the default
				// like any unknown name and yields 0. For example, "Hatch" gives 6.
				switch (_internalName ?? "")
				{
					case "Balloon":
						return 1;
					case "CenterMark":
						return 2;
					case "DatumTarget":
						return 3;
					case "Dimension":
						return 4;
					case "FeatureControlFrame":
						return 5;
					case "Hatch":
						return 6;
					case "HoleTable":
						return 7;
					case "Id":
						return 8;
					case "Layers":
						return 9;
					case "Leader":
						return 10;
					case "Lighting":
						return 11;
					case "ObjectDefaults":
						return 12;
					case "PartsList":
						return 13;
					case "RevisionTable":
						return 14;
					case "SheetMetalRules":
						return 15;
					case "SheetMetalUnfold":
						return 16;
					case "Standard":
						return 17;
					case "StudioLighting":
						return 18;
					case "StudioScene":
						return 19;
					case "SurfaceTexture":
						return 20;
					case "Table":
						return 21;
					case "Text":
						return 22;
					case "ViewAnnotation":
						return 23;
					case "Weld":
						return 24;
					case "WeldBead":
						return 25;
					case "Mark":
						return 26;
					case "EdgeSymbol":
						return 27;
					case "TransitionSymbol":
						return 28;
					default:
						return 0;
				}
			}
		}

		// Constructor

		public StyleLibraryInfo(ref string fileName, ref string internalName, int version)
		{
			_fileName = fileName;
			_internalName = internalName;
			_version = version;
			try
			{
				int locale = Utilities.oApprentice.Locale;
				System.Resources.ResourceManager resources = StyleManager.StyleResources;
				string item0 = "";
				string item1 = "";
				string item2 = "";
				// The file name is the resource key and no format arguments are used. A missing
				// key yields an empty display name rather than an exception.
				string sValue = Utilities.SafeLoadString(ref resources, ref _fileName, ref item0, ref item1, ref item2);
				LocalizedString localizedName = new LocalizedString(ref locale, ref sValue);
				_names.Add(ref localizedName);
			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
