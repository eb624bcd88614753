/*
 * Publishes a local tutorial to the tutorials service as a chunked zip upload. PublishTutorial
 * runs fixed steps in order, each using state set by the one before. The steps are: get an upload
 * URL and id, get a cloud id for the tutorial, zip its folder into the doc store, get an upload
 * token, upload the chunks, and check that the service lists the tutorial as pending. Any failed
 * step returns null. On success the tutorial is saved with status Processing and its modified flag
 * cleared. One instance serves one tutorial and keeps the upload state in fields.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using AddinNETFramework.Utility;
using InteractiveTutorial.DataContracts;
using InteractiveTutorial.EventPayloads;
using InteractiveTutorial.Event;
using InteractiveTutorial.Diagnostic;

namespace InteractiveTutorial
{
    internal class PublishTutorialBackendClient : GuidedTutorialsBackendClient
    {
        private const string jsonExt = ".json";
        private const string zipExt = ".zip";
        private const string manifestFile = "manifest.json";
        private const string published = "Published";

        private string m_docStoreRoot;
        private string m_zipFullPathFile;

        /// <summary>
        /// Set by GetUploadUrlAndId. The URL is the POST target that starts the upload and the PUT
        /// target for every chunk, and GetTutorialCloudId derives the id endpoint from it.
        /// </summary>
        private string m_uploadUrl;
        private string m_uploadId;
        /// <summary>
        /// Set by StartUploadTutorial and sent with every chunk.
        /// </summary>
        private string m_uploadToken;

        private Tutorial m_tutorial;

        internal PublishTutorialBackendClient(Tutorial tutorial) : base()
        {
            m_tutorial = tutorial;
            m_docStoreRoot = InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetPlugInDocStorePath();
        }

        /// <summary>
        /// Returns the same Tutorial instance it was built with, updated, or null if any step
        /// fails.
        /// </summary>
        internal Tutorial PublishTutorial()
        {
            if (!IsValid() || m_docStoreRoot == null)
            {
                return null;
            }

            // Notify tutorial is about to be published
            InteractiveTutorialServer.Instance.AppBridgeManager.SendMessage(new OnPublishTutorialStartedPayload(m_tutorial));

            if (!GetUploadUrlAndId())
            {
                return null;
            }

            // Query server to get Cloud ID
            if (!GetTutorialCloudId())
            {
                return null;
            }

            if (!ZipTutorial())
            {
                return null;
            }

            if (!StartUploadTutorial())
            {
                return null;
            }

            if (!UploadTutorialChunks())
            {
                return null;
            }

            if (!VerifyPending())
            {
                return null;
            }

            m_tutorial.Status = "Processing";
            TutorialWriter.SaveTutorial(m_tutorial);
            InteractiveTutorialServer.Instance.DocStore.SetTutorialModified(m_tutorial.Id, false);

            return m_tutorial;
        }

        private bool IsValid()
        {
            if (m_tutorial.Product == null
                || m_tutorial.Release == null
                || m_tutorial.Id == null)
            {
                return false;
            }

            return true;
        }

        private bool GetUploadUrlAndId()
        {
            string productionHost = "api.tutorials-upload.example";
            string domainPrefix = GetDomainPrefix();
            string url = ServiceAddress("https://" + domainPrefix + productionHost) + "/GTUpload/v2";

            HttpWebResponse response = Request(url, WebRequestMethods.Http.Get);
            if(response != null)
            {
                m_uploadUrl = response.GetResponseHeader("X-Upload-Url");
                m_uploadId = response.GetResponseHeader("X-Upload-Id");
                // Only the headers are read; closing the answer frees its connection.
                response.Close();
            }

            // A null response or missing headers leave these fields null and fail this step.
            if (m_uploadUrl == null || m_uploadId == null)
            {
                return false;
            }

            return true;
        }

        private bool GetTutorialCloudId()
        {
            // A tutorial that already has a cloud id keeps it and skips the id request.
            if(!String.IsNullOrEmpty(m_tutorial.CloudId))
            {
                return true;
            }

            // Keeps everything in the upload URL before "/UploadGT"; if that segment is absent,
            // IndexOf returns -1 and Substring throws out of PublishTutorial.
            string getGTIdUrl = m_uploadUrl.Substring(0, m_uploadUrl.IndexOf("/UploadGT")) + "/GetGTId/v2/" + m_uploadId;
            WebRequest request = WebRequest.Create(getGTIdUrl);
            request.Method = WebRequestMethods.Http.Post;
            // The POST has no body: its length is sent as 0, which Mono leaves out and a server
            // then refuses (411).
            request.ContentLength = 0;

            request.Headers.Add("X-Upload-Authorization: " + InteractiveTutorialServer.Instance.AutodeskUser.AuthToken);
            request.Headers.Add("X-Upload-Title: " + Uri.EscapeDataString(m_tutorial.Name));
            // Any privacy other than "public", in any letter case, is sent as Private.
            request.Headers.Add("X-Upload-Privacy: " + (m_tutorial.Privacy.ToLower() == "public" ? "Public" : "Private"));

            HttpWebResponse response = ExecuteWebRequest(request);
            if (response != null)
            {
                m_tutorial.CloudId = response.GetResponseHeader("X-Upload-GT-Id");
                response.Close();
                // Saved at once so the new cloud id stays on disk even if a later step fails.
                TutorialWriter.SaveTutorial(m_tutorial);
            }

            return !String.IsNullOrEmpty(m_tutorial.CloudId);
        }

        // Zip the tutorial into a single .zip file
        private bool ZipTutorial()
        {
            // The tutorial's JSON sits next to its folder; it is copied into the folder as
            // manifest.json so the zip carries it, and the copy is removed after zipping.
            string srcFolder = Path.Combine(TEUtil.MakeTutorialPath(m_tutorial.Product, m_tutorial.Release, m_tutorial.Lang), m_tutorial.Id);
            string srcFile = srcFolder + jsonExt;
            string dstFile = Path.Combine(srcFolder, manifestFile);
            if (File.Exists(dstFile))
            {
                File.Delete(dstFile);
            }
            File.Copy(srcFile, dstFile);

            try
            {
                string zipFile = m_tutorial.Id + zipExt;
                m_zipFullPathFile = Path.Combine(m_docStoreRoot, zipFile);
                if (File.Exists(m_zipFullPathFile))
                {
                    File.Delete(m_zipFullPathFile);
                }

                // Zip the tutorial json file and any assets to the docstore
                ZipFile.CreateFromDirectory(srcFolder, m_zipFullPathFile);
            }
            catch (Exception)
            {
                // A zip failure returns here and leaves the manifest copy in the folder; the next
                // attempt deletes it before copying.
                return false;
            }

            File.Delete(dstFile);
            return File.Exists(m_zipFullPathFile);
        }

        private bool StartUploadTutorial()
        {
            FileInfo zipFileInfo = new FileInfo(m_zipFullPathFile);
            int chunkSize = 512 * 1024;
            long size = zipFileInfo.Length;
            // As many chunks as UploadTutorialChunks sends: a 1 MiB file gives 2, 600 KiB gives 2.
            // Upload must use the same 512 KiB chunk size.
            long chunkCount = (size + chunkSize - 1) / chunkSize;

            WebRequest request = CreateWebRequest(m_uploadUrl, WebRequestMethods.Http.Post);
            request.Headers.Add("X-Upload-Authorization: " + InteractiveTutorialServer.Instance.AutodeskUser.AuthToken);
            request.Headers.Add("X-Upload-Title: " + Uri.EscapeDataString(m_tutorial.Name));
            request.Headers.Add("Accept-Encoding: gzip");
            request.Headers.Add("Accept-Language:en-US,*");
            request.Headers.Add("X-Upload-Size: " + size);
            request.Headers.Add("X-Upload-Chunks: " + chunkCount);
            request.Headers.Add("X-Upload-Chunk-Size: " + chunkSize);
            request.Headers.Add("X-Upload-GT-Id: " + m_tutorial.CloudId);
            request.Timeout = 90000;
            // An empty body is written and closed before the request is sent; all upload
            // parameters travel in headers.
            var writer = new StreamWriter(request.GetRequestStream());
            writer.Write("");
            writer.Close();

            HttpWebResponse response = ExecuteWebRequest(request);
            if (response != null)
            {
                if (response.Headers != null && response.Headers.Count > 0)
                {
                    m_uploadToken = response.GetResponseHeader("X-Upload-Token");
                }
                response.Close();
            }

            // The token is read only when the response carries headers; without it publishing
            // stops here.
            return m_uploadToken != null;
        }

        private bool UploadTutorialChunks()
        {
            FileInfo zipFileInfo = new FileInfo(m_zipFullPathFile);
            int chunkSize = 512 * 1024;
            long size = zipFileInfo.Length;
            long count = size / chunkSize;

            string hash = null;
            long offset = 0;
            // Chunk indexes start at 1.
            int chunkIndex = 1;

            // Send each chunk in order
            while (offset < size)
            {
                long end = 0;
                byte[] data;
                // Only the last chunk can be shorter. For example, 614400 bytes gives chunk 1 with
                // range 0-524287/614400, then chunk 2 with 90112 bytes and range
                // 524288-614399/614400.
                if (offset + chunkSize > size)
                {
                    end = size - 1;   // end needs to account for 0 index of bytes
                    data = GetChunk(zipFileInfo.FullName, offset, size - offset, out hash);
                }
                else
                {
                    end = offset + chunkSize - 1;
                    data = GetChunk(zipFileInfo.FullName, offset, chunkSize, out hash);
                }

                string range = offset + "-" + end + "/" + size;
                // The returned range is not used here; only null, from a failed request, stops the
                // loop.
                string response = UploadFile(chunkIndex + "", range, hash, data);
                if (response == null)
                {
                    return false;
                }

                // Advancing by the fixed chunk size ends the loop once the offset reaches or
                // passes the file size.
                offset += chunkSize;
                chunkIndex++;
            }

            return true;
        }

        /// <summary>
        /// Returns the SHA-1 of the chunk as 40 uppercase hex characters with no separators; this
        /// value goes in the chunk hash header.
        /// </summary>
        private static string GetHash(byte[] bytes)
        {
            byte[] hashBytes;
            using (SHA1 sha1 = SHA1.Create())
                hashBytes = sha1.ComputeHash(bytes);
            return BitConverter.ToString(hashBytes).Replace("-", string.Empty);
        }

        private static byte[] GetChunk(string filename, long offset, long size, out string hash)
        {
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (file.CanSeek)
                    file.Seek(offset, SeekOrigin.Begin);

                byte[] data = new byte[size];
                file.Read(data, 0, data.Length);
                hash = GetHash(data);
                return data;
            }
        }

        /// <summary>
        /// PUTs one chunk with its token, hash, 1-based index and Content-Range, setting
        /// ContentLength to the chunk's byte count before the body is written.
        /// </summary>
        private string UploadFile(string chunkIndex, string range, string hash, byte[] dataChunk)
        {
            HttpWebRequest request = CreateWebRequest(m_uploadUrl, WebRequestMethods.Http.Put); 
            request.ContentType = "application/octet-stream";
            request.Headers.Add("X-Upload-Token: " + m_uploadToken);
            request.Headers.Add("Accept-Encoding: gzip");
            request.Headers.Add("Accept-Language:en-US,*");
            request.Headers.Add("X-Upload-Chunk-Hash: " + hash);
            request.Headers.Add("X-Upload-Chunk-Index: " + chunkIndex);
            request.Headers.Add("Content-Range:" + range);
            request.Timeout = 90000;
            request.KeepAlive = true;
            request.ReadWriteTimeout = 90000;
            request.ContentLength = dataChunk.Length;

            Stream requestStream = request.GetRequestStream();
            requestStream.Write(dataChunk, 0, dataChunk.Length);
            requestStream.Close();
            HttpWebResponse response = ExecuteWebRequest(request);
            // 206 means more chunks are expected and the server returns its next range; any other
            // reply returns the range that was sent, and a failed request null.
            if (response != null && response.StatusCode == HttpStatusCode.PartialContent)
            {
                //Got partial ok status, let get the header
                if (response.Headers != null && response.Headers.Count > 0)
                {
                    //Get the next byte index from the header.
                    range = response.GetResponseHeader("Range");
                }
            }
            response?.Close();
            return response == null ? null : range;
        }
                
        /// <summary>
        /// Looks the cloud id up among the 50 most recent pending tutorials. A tutorial beyond
        /// those, a null response or a WebException all count as not pending and fail the publish.
        /// </summary>
        private bool VerifyPending()
        {
            try
            {
                var pendingClient = new GetPendingTutorialsClient();
                PendingTutorialsResponse pendingTutorialsResponse = pendingClient.GetPending();
                if (pendingTutorialsResponse != null)
                {
                    return pendingTutorialsResponse.GT_Pending.FirstOrDefault(p => p.Id == m_tutorial.CloudId) != null;
                }
            }
            catch(WebException)
            {
            }
            return false;
        }
    }
}
