using AddinNETFramework;
using JalbeMex;
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Text.Json;

namespace InteractiveTutorial
{
    public static class TEUtil
    {
        public static void DownloadFile(string url, string fileName)
        {
            try
            {
                // Download errors propagate to the caller.
                System.Net.WebClient webClient = new System.Net.WebClient();
                System.Uri uri = new System.Uri(url);
                webClient.DownloadFile(uri, fileName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void UpdateCulture()
        {
            // Only the UI culture of the current thread changes, so formatting culture stays as it
            // was.
            if (CultureInfo.CurrentUICulture.LCID != InteractiveTutorialServer.Instance.InventorApplication.Locale)
            {
                // Change the culture if it is not the same as Inventor.                
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(InteractiveTutorialServer.Instance.InventorApplication.Locale);
            }
        }

        /// <summary>
        /// Returns the program data path for the running Inventor release.
        /// </summary>
        /// <returns>Returns the path to "'CommonApplicationData'/Autodesk/'release folder name'"</returns>
        public static string GetInventorProgramDataPath()
        {
            // The release folder name is the last segment of the roaming folder path.
            string releaseName = new DirectoryInfo(FrameworkUtils.InventorRoamingFolder(InteractiveTutorialServer.Instance.InventorApplication)).Name;
            return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Autodesk", releaseName);
        }

        /// <summary>
        /// Directory used for temporary storage by the TE Web App
        /// The location is looked up in the following order
        /// 1. The _GUIDEDTUTORIALS_DEV_BUILD environment variable
        /// 2. The _GUIDEDTUTORIALS environment variable
        /// 3. Otherwise the "Guided Tutorials" folder under the Inventor program data path
        /// </summary>
        /// <returns>The directory path, or an empty string if it cannot be determined.</returns>
        public static string GetWebAppDirectoryPath()
        {
            try
            {
                string path = Environment.GetEnvironmentVariable("_GUIDEDTUTORIALS_DEV_BUILD");
                // Only an unset (null) variable falls through to the next choice; a variable set
                // to an empty string is returned as it is.
                path = path == null ? Environment.GetEnvironmentVariable("_GUIDEDTUTORIALS") : path;
                path = path == null ? Path.Combine(GetInventorProgramDataPath(), "Guided Tutorials") : path;
                return path;
            }
            catch (Exception e)
            {
                // Any failure here, including one from resolving the program data path, gives ""
                // instead of an exception, so callers must treat "" as "unknown".
                Console.Error.WriteLine(e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Generates a path for the Tutorial. If param Id is provided, it will return a path that contains the Id parameter.
        /// </summary>
        /// <param name="Upi_line"></param>
        /// <param name="Upi_release"></param>
        /// <param name="Language"></param>
        /// <param name="Id"></param>
        /// <returns>Returns empty string if any of the first 3 params are null. Otherwise it returns the path to the tutorial,
        /// e.g : {plugin doc store path}/{upi line}/{upi release}/{language}[/{id}]</returns>
        public static string MakeTutorialPath(string Upi_line, string Upi_release, string Language, string Id = null)
        {
            if (Upi_line == null || Upi_release == null || Language == null)
            {
                return string.Empty;
            }
            var pathPlugin = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath();
            // With no doc store path, this returns the same empty result as a missing argument.
            if (pathPlugin == null)
            {
                return string.Empty;
            }
            var path = Path.Combine(pathPlugin, Upi_line, Upi_release, Language);
            if (Id != null)
            {
                path = Path.Combine(path, Id);
            }
            return path;
        }

        public static string GetFileExtension(string path)
        {
            // The result keeps the dot and uses only the last one, e.g. "notes.v2.txt" gives
            // ".txt"; a path without a dot gives "".
            var index = path.LastIndexOf(".");
            if(index == -1)
            {
                return "";
            }
            return path.Substring(index);
        }

        public static string MakeClientId()
        { 
            // This gives 32 uppercase hex digits with no hyphens.
            return Guid.NewGuid().ToString().Replace("-", "").ToUpper();
        }
    }

    internal class Mode
    {
        private static string? _val = null;

        public static string Value
        {
            get 
            {
                // The value is worked out on the first read and then cached, so later changes to
                // OfflineMode.Value are not picked up.
                if(_val ==  null)
                {
                    if (OfflineMode.Value)
                    {
                        _val = "offline";
                    }
                    else
                    {
                        _val = "enabled";
                    }
                }
                return _val;
            }
        }
    }
}
