// Stand-in for the CAD host's API: the members that part 005 (the style library manager) calls.
// It reaches the host out of process: the apprentice server (locale, help, the style library
// locks), the server object's styles manager (the style collections the host knows), and, to
// migrate a library, the application by its ProgID.
using System.Runtime.InteropServices;

namespace Inventor
{
    public partial interface Application
    {
        bool Ready { get; }
        bool SilentOperation { get; set; }
        bool Visible { get; set; }
        void _MigrateStylesLibrary(string LibraryPath, out string Result, out int NumLibraries);
    }

    public partial interface ApprenticeServer
    {
        int Locale { get; }
        bool _GetStylesLibraryLockStatus(string LibraryPath);
        void _SetStylesLibraryLockStatus(string LibraryPath, bool Locked);
    }

    /// <summary>Created with <c>new</c>, which makes its coclass, the in-memory apprentice server.</summary>
    [ComImport]
    [Guid("8a1f0dac-5751-4c9e-b62c-c1e2f7ef3109")]
    [CoClass(typeof(InMemory.ApprenticeServerComponent))]
    public partial interface ApprenticeServerComponent : ApprenticeServer
    {
        HelpManager HelpManager { get; }
    }

    public partial interface InventorServerObject
    {
        StylesManager StylesManager { get; }
    }

    public partial interface StylesManager
    {
        void GetStyleLibraryCount(out int Count);
        void GetStyleLibraryMetaInfo(int Index, out string InternalName, out string FileName, out int Version);
        void GetStyleLibraryInfo(string FullFileName, out string InternalName, out int Version);
    }
}
