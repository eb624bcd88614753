// Example: opens the search index settings of a content center library, as the library browser
// does for the library that the user picked.
//   SearchIndexLibraryExample.exe [store folder] [library attach name]
// The store folder (default: Libraries beside the program) holds one "<attach name>.json" per
// library: the content-service stand-in's store. OK writes the settings back to that file.
using System;
using System.IO;
using System.Windows.Forms;
using CCServerProxies.Security;
using Connectivity.Library.Client.ContentCenter.Browse;
using Connectivity.Library.Common.ContentCenter.Objects;

namespace Connectivity.Library.Client.Example
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var store = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libraries");
            var lib = new LibInfo { AttachName = args.Length > 1 ? args[1] : "Fasteners" };
            Application.EnableVisualStyles();
            using (var form = new SearchIndexLibraryForm(new SecurityContext(store), lib))
            {
                Console.WriteLine(form.ShowDialog());
            }
        }
    }
}
