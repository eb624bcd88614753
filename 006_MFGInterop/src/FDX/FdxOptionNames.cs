/*
 * Holds option key names; each constant's value is its own identifier.
 */
using Autodesk.Http.Fluent;

namespace MFGInterop.FDX
{
    static class FdxOptionNames
    {
        public const string UpdateAvailable = nameof(UpdateAvailable);
    }
}
