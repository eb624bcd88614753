/*
 * Reads from the service's Permissions endpoint the people a cloud tutorial is shared with. It
 * mirrors that list into the matching local tutorial, found by CloudId among the host product's
 * tutorials, and saves it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial
{
    internal class GetTutorialPermissionsClient : GuidedTutorialsBackendClient
    {
        internal GetTutorialPermissionsClient() : base()
        {
        }

        internal string[] GetSharedWith(string id)
        {
            string[] sharedWith = GetSharedWithList(id);
            // The id is the service's (the local tutorial's CloudId), as in the URL.
            Tutorial tutorial = String.IsNullOrEmpty(id) ? null : InteractiveTutorialServer.Instance.DocStore
                .GetTutorials(InteractiveTutorialServer.Instance.TEEventsHandler.TutorialsApiHelper.GetProduct()).FirstOrDefault(t => t.CloudId == id);
            // An empty list is written back too, so a failed or empty permissions request clears
            // the local sharing list.
            if (tutorial != null)
            {
                tutorial.SharedWith = sharedWith;
                TutorialWriter.SaveTutorial(tutorial);
            }
            return sharedWith;
        }

        private string[] GetSharedWithList(string id)
        {
            if (!String.IsNullOrEmpty(id))
            {
                try
                {
                    string url = GetBaseUrl() + "/Permissions/" + id;
                    HttpWebResponse response = Request(url, WebRequestMethods.Http.Get);
                    if (response != null)
                    {
                        using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            var resp = streamReader.ReadToEnd();
                            if (resp != null && resp.Trim() != "")
                            {
                                // The body is a comma-separated list; a blank body or a
                                // WebException gives an empty array.
                                return resp.Trim().Split(',');
                            }
                        }
                    }
                }
                catch (WebException)
                {
                }
            }

            return new string[] { };
        }
    }
}
