// Stand-in for the library client's library helpers. The libraries of the stand-in content store
// are all of the current format, so each of them can generate a search index.
namespace Connectivity.Library.Common.Windows
{
    public static class LibraryUtils
    {
        public static bool SupportsLibrarySearchIndexGeneration(string libraryId)
        {
            return true;
        }
    }
}
