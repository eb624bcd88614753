// Stand-in for the outside library's offline-mode switch of the CAD host: the stand-in host is
// never set to work offline.
namespace JalbeMex
{
    public static partial class OfflineMode
    {
        public static bool Value => false;
    }
}
