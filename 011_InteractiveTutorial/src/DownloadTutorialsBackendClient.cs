/*
 * Fetches a tutorial package zip from the service by its cloud id, saves it in the doc store,
 * unpacks it, and files the result under product/release/language. The unpacked folder is first
 * named after the cloud id and is then moved to the tutorial id read from the package's manifest.
 * The manifest, with CloudId set, is rewritten as the tutorial's JSON file beside that folder and
 * removed from inside it.
 */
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

        internal bool DownloadTutorialPackage(string id, string productLine, string release, string langCode)
        {
            string docStoreRoot = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath();
            string zipFilePath = Path.Combine(docStoreRoot, id + ".zip");
            string tutorialPath = Path.Combine(docStoreRoot, productLine, release, langCode);
            string tempFolder = Path.Combine(tutorialPath, id);
            // Both checks run before the request, so an id that resolves outside the doc store or
            // the tutorial path returns false without downloading anything.
            if (!IsInsideFolder(docStoreRoot, zipFilePath) || !IsInsideFolder(tutorialPath, tempFolder))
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
                // Copies 1 KiB at a time until Read returns 0; File.Create overwrites an earlier
                // zip with the same id.
                FileStream fileStream = File.Create(zipFilePath);
                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                while (bytesRead > 0)
                {
                    fileStream.Write(buffer, 0, bytesRead);
                    bytesRead = stream.Read(buffer, 0, buffer.Length);
                }

                fileStream.Flush();
                fileStream.Close();
            }

            // ExtractToDirectory throws when a file it would write already exists, so any earlier
            // unpack of this id is cleared first.
            if (Directory.Exists(tempFolder))
            {
                Directory.Delete(tempFolder, true);
            }
            ZipFile.ExtractToDirectory(zipFilePath, tempFolder);

            string manifestJson = File.ReadAllText(Path.Combine(tempFolder, "manifest.json"));
            Tutorial tutorial = (Tutorial)Json.Deserialize(typeof(Tutorial), manifestJson);
            tutorial.CloudId = id;

            string tutorialFolder = Path.Combine(tutorialPath, tutorial.Id);
            // The manifest id decides the final folder and JSON name, so it is checked like the
            // cloud id; on failure the unpacked folder is removed.
            if (!IsInsideFolder(tutorialPath, tutorialFolder)
                || !IsInsideFolder(tutorialPath, Path.Combine(tutorialPath, tutorial.Id + ".json")))
            {
                Directory.Delete(tempFolder, true);
                return false;
            }

            // When the manifest id equals the cloud id the unpacked folder is already in place and
            // the move is skipped; otherwise an older folder with the manifest id is replaced.
            bool samePath = string.Equals(Path.GetFullPath(tempFolder), Path.GetFullPath(tutorialFolder), StringComparison.OrdinalIgnoreCase);
            if (!samePath)
            {
                if (Directory.Exists(tutorialFolder))
                {
                    Directory.Delete(tutorialFolder, true);
                }
                Directory.Move(tempFolder, tutorialFolder);
            }

            string tutorialJson = JsonParser.Stringify(tutorial);
            File.WriteAllText(Path.Combine(tutorialPath, tutorial.Id + ".json"), tutorialJson);

            // The manifest is only needed inside the package; its content now lives in the sibling
            // JSON file.
            File.Delete(Path.Combine(tutorialFolder, "manifest.json"));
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
