/*
 * Detects a Fusion installation and runs a downloaded installer. IsFusionInstalled reads the
 * fusion360 shell open command from the registry, finds the quoted part naming NLauncher.exe and
 * checks that this file exists. InstallFusion launches the given file and, when asked to wait,
 * re-checks installation once the process exits.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace MFGInterop.Utilities
{
    public static class FusionInstallUtility
    {
        public const string StreamerFileName = "Streamer.exe";
        private const string fusionCommandKey = @"fusion360\shell\open\command";
        private const string fusionCommand = "NLauncher.exe";

        public static bool IsFusionInstalled()
        {
            try
            {
                using var key = Registry.ClassesRoot.OpenSubKey(fusionCommandKey);
                if (key == null || key.ValueCount == 0) return false;

                string[] valueNames = key.GetValueNames();
                // Only the first registry value is read; if it is missing or not a string, Fusion
                // counts as not installed.
                if (key.GetValue(valueNames[0]) is not string quotedPath) return false;

                // Splitting on quotes separates the executable path from its arguments, e.g.
                // "<dir>\NLauncher.exe" "%1" yields pieces "", "<dir>\NLauncher.exe", " ", "%1",
                // "", and the second piece is tested with File.Exists.
                foreach (var s in quotedPath.Split('\"'))
                {
                    if (s.IndexOf(fusionCommand, System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                        return File.Exists(s);
                }
                return false;
            }
            catch { return false; }
        }

        public static bool InstallFusion(string pathToStreamer, bool waitForIt)
        {
            if (!File.Exists(pathToStreamer))
                return false;
            Process downloadFusion = new()
            {
                StartInfo =
                {
                    WorkingDirectory = Path.GetDirectoryName(pathToStreamer) ?? string.Empty,
                    FileName = Path.GetFileName(pathToStreamer),
                    UseShellExecute = true
                }
            };
            try
            {
                downloadFusion.Start();
                if (waitForIt)
                {
                    downloadFusion.WaitForExit();
                    // Without waiting, true means only that the process started; waiting lets the
                    // result reflect whether the installer actually succeeded.
                    return IsFusionInstalled();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
