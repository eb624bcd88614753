using System;
using System.IO.Compression;
using System.Net;
using InteractiveTutorial.DataContracts;
using AddinNETFramework.Utility;
using System.Linq;
using InteractiveTutorial.Diagnostic;

namespace InteractiveTutorial
{
    internal class ShareTutorialsBackendClient : GuidedTutorialsBackendClient
    {
        internal ShareTutorialsBackendClient() : base()
        {
        }

        /// <summary>
        /// Any exception is swallowed and reported as false.
        /// </summary>
        internal bool ShareTutorial(ShareTutorialMetaData shareTutorialMetaData, string method)
        {
            try
            {
                Tutorial tutorial = InteractiveTutorialServer.Instance.DocStore.GetTutorial(shareTutorialMetaData.clientId);

                if (method == "Delete")
                {
                    if (!String.IsNullOrEmpty(shareTutorialMetaData.id))
                    {
                        string url = GetBaseUrl() + "/Delete/" + shareTutorialMetaData.id;
                        // This answer and those below have no body; closing each frees its connection.
                        Request(url, WebRequestMethods.Http.Get)?.Close();
                    }

                    // Delete Cleanup
                    if (tutorial != null)
                    {
                        // After a cloud delete the local copy is reset to an unpublished private
                        // state so a later share publishes anew.
                        tutorial.CloudId = ""; //cleanup the CloudId
                        tutorial.Privacy = "Private";
                        tutorial.SharedWith = new string[] { };
                        tutorial.Status = "Not Published";
                        TutorialWriter.SaveTutorial(tutorial);
                    }
                }
                else
                {
                    if (tutorial != null)
                    {
                        // Publishes first when the tutorial has no cloud id yet or has local
                        // edits, so the privacy edit below targets current content.
                        if (String.IsNullOrEmpty(tutorial.CloudId) || InteractiveTutorialServer.Instance.DocStore.IsTutorialModified(tutorial.Id))
                        {
                            // The server caches the "Shared With" such that it won't unshare unless it also gets a Shared With share
                            // In order to unshare, we need to track the privacy state and send a "standard" metadata 
                            // share request with shared with as empty list instead of a custom dispatch
                            // No privacy states are dispatched from the tutorial manager to the web app, as a result every privacy edit
                            // must go through this function
                            string privacy = shareTutorialMetaData.privacy;
                            tutorial.Privacy = privacy != null && privacy.ToLower() == "public" ? "public" : "private";
                            tutorial.SharedWith = tutorial.Privacy.ToLower() == "private" ? shareTutorialMetaData.SharedList : new string[] { };
                            TutorialWriter.SaveTutorial(tutorial);

                            PublishTutorialBackendClient publishClient = new PublishTutorialBackendClient(tutorial);
                            // PublishTutorial returns null on failure, so the CloudId read below
                            // then throws and the method returns false.
                            tutorial = publishClient.PublishTutorial();
                        }
                    }

                    // edit privacy
                    string editUrl = $"{GetBaseUrl()}/Metadata/Edit/{tutorial.CloudId}/{shareTutorialMetaData.privacy}";

                    Request(editUrl, WebRequestMethods.Http.Get)?.Close();

                    // Update permissions if private
                    if (String.Equals(shareTutorialMetaData.privacy, "Private", StringComparison.OrdinalIgnoreCase))
                    {
                        // Share with create, edit, or clear
                        string shareUrl = shareTutorialMetaData.BuildShareList(GetBaseUrl() + "/Authorize/" + tutorial.CloudId);
                        Request(shareUrl, WebRequestMethods.Http.Get)?.Close();
                    }

                    if (tutorial != null)
                    {
                        // Stores the caller's privacy casing and list over the normalised values
                        // saved before publishing.
                        tutorial.Privacy = shareTutorialMetaData.privacy;
                        tutorial.SharedWith = shareTutorialMetaData.SharedList;
                        TutorialWriter.SaveTutorial(tutorial);
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
