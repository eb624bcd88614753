/*
 * Asks the service for the first 50 pending tutorials, most recent first, and returns them
 * deserialized, or null when the request gets no response.
 */
using System.IO;
using System.Net;
using WebAppBridge.Messaging;

namespace InteractiveTutorial
{
    class GetPendingTutorialsClient : GuidedTutorialsBackendClient
    {
        internal PendingTutorialsResponse GetPending()
        {
            string url = GetBaseUrl() + "/Pending/List/50/0/Most Recent";
            HttpWebResponse response = Request(url, WebRequestMethods.Http.Get);
            if (response == null)
            {
                return null;
            }
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                return Json.Deserialize<PendingTutorialsResponse>(sr.ReadToEnd());
            }
        }
    }
}
