// Stand-in for the content server's library calls. Each library is a JSON file
// "<attach name>.json" in the store folder of the security context, so what is saved can be read
// back. A library with no file is unknown: reading it throws FileNotFoundException.
using System.IO;
using CCServerProxies.Security;
using Newtonsoft.Json;

namespace CCServerProxies.Content
{
    public static class ContentServiceMethods
    {
        public static LibraryInfo GetLibraryInfo(SecurityContext sc, string attachName)
        {
            return JsonConvert.DeserializeObject<LibraryInfo>(File.ReadAllText(LibraryFile(sc, attachName)));
        }

        public static void UpdateLibraryInfo(SecurityContext sc, string attachName, LibraryInfo lib)
        {
            File.WriteAllText(LibraryFile(sc, attachName), JsonConvert.SerializeObject(lib, Formatting.Indented));
        }

        private static string LibraryFile(SecurityContext sc, string attachName)
        {
            return Path.Combine(sc.StoreFolder, attachName + ".json");
        }
    }
}
