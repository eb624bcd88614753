/*
 * Removes a tutorial locally, on the tutorials service, or both, depending on its type string. The
 * local path deletes the step folder and the JSON file under the product/release/language tutorial
 * path, plus the packaged zip in the doc store. It first confirms that each of these paths lies
 * inside its root folder. The cloud path sends a GET to the service's Delete endpoint.
 */
using System;
using System.IO;
using System.Net;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.Utility;

namespace InteractiveTutorial
{
    internal class DeleteTutorialsBackendClient : GuidedTutorialsBackendClient
    {
        private const string kJsonExt = ".json";
        private const string kZipExt = ".zip";
        private const string kLocal = "local";
        private const string kCloud = "cloud";
        private const string kAll = "all";

        internal DeleteTutorialsBackendClient() : base()
        {
        }

        /// <summary>
        /// Returns "True" or "False" as text. For type "all" both deletes run and the returned
        /// value is the cloud one; a null argument or an unrecognised type gives "False".
        /// </summary>
        internal string DeleteTutorial(TutorialIdentifierMetaData tutorialIdMetaData)
        {
            bool success = false;
            if (tutorialIdMetaData != null)
            {
                if (tutorialIdMetaData.Type == kLocal || tutorialIdMetaData.Type == kAll)
                {
                    success = DeleteLocalTutorial(tutorialIdMetaData);
                }

                if (tutorialIdMetaData.Type == kCloud || tutorialIdMetaData.Type == kAll)
                {
                    success = DeleteCloudTutorial(tutorialIdMetaData);
                }
            }
            return success.ToString();
        }

        internal bool DeleteLocalTutorial(TutorialIdentifierMetaData tutorialIdMetaData)
        {
            // With an empty client id the combined paths would be the tutorial folder itself and
            // the doc store root plus an extension, so nothing is attempted.
            if (tutorialIdMetaData.ClientId == null || tutorialIdMetaData.ClientId == string.Empty)
            {
                return false;
            }

            string docStoreRoot = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath();

            string tutorialPath = TEUtil.MakeTutorialPath(tutorialIdMetaData.Upi_line, tutorialIdMetaData.Upi_release, LanguageDescriptions.GetCode(tutorialIdMetaData.Language));

            // step, tutorial json and zip location
            string currentTutorialPath = Path.Combine(tutorialPath, tutorialIdMetaData.ClientId);
            string currentTutorialJson = Path.Combine(tutorialPath, tutorialIdMetaData.ClientId) + kJsonExt;
            string currentTutorialDocStoreZip = Path.Combine(docStoreRoot, tutorialIdMetaData.ClientId) + kZipExt;

            // A client id with ".." segments or a rooted form would make the combined paths
            // resolve outside their roots; any such case returns false before anything is deleted.
            if (!IsInsideFolder(tutorialPath, currentTutorialPath)
                || !IsInsideFolder(tutorialPath, currentTutorialJson)
                || !IsInsideFolder(docStoreRoot, currentTutorialDocStoreZip))
            {
                return false;
            }

            if (Directory.Exists(currentTutorialPath))
            {
                Directory.Delete(currentTutorialPath, true);
            }

            if (File.Exists(currentTutorialJson))
            {
                File.Delete(currentTutorialJson);
            }

            if (File.Exists(currentTutorialDocStoreZip))
            {
                File.Delete(currentTutorialDocStoreZip);
            }
            return true;
        } 

        /// <summary>
        /// Resolves both paths to absolute form and compares a case-insensitive prefix. The
        /// separator appended to the root stops a sibling such as "Store2" from matching a root
        /// "Store", and it means the root itself does not count as inside. An empty base folder
        /// stands for the current directory.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!Path.EndsInDirectorySeparator(root))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        internal bool DeleteCloudTutorial(TutorialIdentifierMetaData tutorialIdMetaData)
        {
            try
            {
                if (tutorialIdMetaData.Id != String.Empty)
                {
                    string url = GetBaseUrl() + "/Delete/" + tutorialIdMetaData.Id;
                    // The answer has no body; closing it frees its connection.
                    Request(url, WebRequestMethods.Http.Get)?.Close();
                }
            }
            catch (WebException)
            {
                // Nothing to do if this delete fails, the file is gone, or the API is down
            }

            // Always true: request failures are swallowed, so callers cannot tell whether the
            // service removed anything.
            return true;
        }
    }
}
