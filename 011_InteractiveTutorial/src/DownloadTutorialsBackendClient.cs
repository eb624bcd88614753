using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using InteractiveTutorial.DataContracts;
using WebAppBridge.Messaging;
using AddinNETFramework.Utility;

namespace InteractiveTutorial
{
    internal class DownloadTutorialsBackendClient : GuidedTutorialsBackendClient
    {
        internal DownloadTutorialsBackendClient() : base()
        {
        }

        /// <summary>
        /// Unpacks into a folder named by the cloud id first, then renames it to the id read from
        /// the manifest, because the local id is only known after extraction.
        /// </summary>
        internal bool DownloadTutorialPackage(string id, string productLine, string release, string langCode)
        {
            string pDocStoreRoot = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath();
            string zipFilePath = Path.Combine(pDocStoreRoot, id + ".zip");
            string tutorialPath = Path.Combine(pDocStoreRoot, productLine, release, langCode);
            string tempId = Path.Combine(tutorialPath, id);
            // Both the cloud id and, below, the manifest id are checked to stay inside their
            // roots, as both come from outside.
            if (!IsInsideFolder(pDocStoreRoot, zipFilePath) || !IsInsideFolder(tutorialPath, tempId))
            {
                return false;
            }

            string url = GetBaseUrl() + "/DownloadPackage/" + id;
            HttpWebResponse response = Request(url, WebRequestMethods.Http.Get);
            if (response == null)
            {
                return false;
            }

            using (Stream stream = response.GetResponseStream())
            {
                byte[] buffer = new byte[1024];
                FileStream fos = File.Create(zipFilePath);
                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                while (bytesRead > 0)
                {
                    fos.Write(buffer, 0, bytesRead);
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                }

                fos.Flush();
                fos.Close();
            }

            // Clears an earlier partial extraction; ExtractToDirectory fails if it would overwrite
            // existing files.
            if (Directory.Exists(tempId))
            {
                Directory.Delete(tempId, true);
            }
            ZipFile.ExtractToDirectory(zipFilePath, tempId);

            string manifestJson = File.ReadAllText(Path.Combine(tempId, "manifest.json"));
            Tutorial tutorialTemp = (Tutorial)Json.Deserialize(typeof(Tutorial), manifestJson);
            // Keeps the cloud id in the saved tutorial json so later share and delete calls can
            // address the cloud copy.
            tutorialTemp.CloudId = id;

            string actualId = Path.Combine(tutorialPath, tutorialTemp.Id);
            if (!IsInsideFolder(tutorialPath, actualId)
                || !IsInsideFolder(tutorialPath, Path.Combine(tutorialPath, tutorialTemp.Id + ".json")))
            {
                Directory.Delete(tempId, true);
                return false;
            }

            // A tutorial with the same local id is replaced entirely, not merged.
            bool samePath = string.Equals(Path.GetFullPath(tempId), Path.GetFullPath(actualId), StringComparison.OrdinalIgnoreCase);
            if (!samePath && Directory.Exists(actualId))
            {
                Directory.Delete(actualId, true);
            }
            if (!samePath)
            {
                Directory.Move(tempId, actualId);
            }

            string tutorialJson = JsonParser.Stringify(tutorialTemp);
            File.WriteAllText(Path.Combine(tutorialPath, tutorialTemp.Id + ".json"), tutorialJson);

            // The manifest content now lives in the sibling .json file, so the copy inside the
            // folder is removed.
            File.Delete(Path.Combine(actualId, "manifest.json"));
            return true;
        }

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
    }
}
