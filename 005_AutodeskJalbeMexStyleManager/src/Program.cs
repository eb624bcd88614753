using System;
using System.Windows.Forms;

namespace Autodesk.JalbeMex.StyleManager
{
	/// <summary>
	/// Starts the style library manager. Each argument maps a project to its style library folder,
	/// as PROJECT=FOLDER; a FOLDER alone is the default project's.
	/// </summary>
	public class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			foreach (string argument in args) {
				int separator = argument.IndexOf('=');
				string projectName = (separator < 0) ? StyleManager.StyleResources.GetString("DefaultLiteral") : argument.Substring(0, separator);
				string styleLibraryPath = argument.Substring(separator + 1);
				StyleManager.AddNamedStyleLibrary(ref projectName, ref styleLibraryPath);
			}
			Application.Run(new StyleManagerForm());
		}
	}
}
