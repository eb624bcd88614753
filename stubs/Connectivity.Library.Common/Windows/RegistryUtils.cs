// Stand-in for the library client's registry helpers. The help folder, which the CAD host's
// install names in the registry, is the HelpFolder setting here (by default a Help folder beside
// the program). A topic's page that exists there opens in the system's viewer.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace Connectivity.Library.Common.Windows
{
    public static class RegistryUtils
    {
        public static string HelpFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help");

        public static void ShowHelpOfTheTopic(string topic)
        {
            var page = Path.Combine(HelpFolder, topic);
            Trace.TraceInformation("Help topic " + page);
            if (!File.Exists(page))
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(page) { UseShellExecute = true });
            }
            catch (Win32Exception ex)
            {
                Trace.TraceWarning("No viewer for " + page + ": " + ex.Message);
            }
        }
    }
}
