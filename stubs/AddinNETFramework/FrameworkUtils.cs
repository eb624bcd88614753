// Stand-in for the add-in framework library: the CAD host's folders. The roaming folder of a
// release is "<the user's application data>/CAD host/<the host's display version>".
using System;
using System.IO;

namespace AddinNETFramework
{
    public static partial class FrameworkUtils
    {
        public static string InventorRoamingFolder(Inventor.Application application) =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CAD host", application.SoftwareVersion.DisplayVersion);
    }
}
