/*
 * Builds and sends authenticated HTTP requests to the guided tutorials backend. The constructor
 * picks a host prefix from the signed-in user's environment and fixes the base URL and Origin
 * value. Request hands a method and URL to CreateWebRequest, which adds the user's token and the
 * Origin header, and then to ExecuteWebRequest. That returns the response on a success status,
 * lets a few known API errors propagate, and otherwise logs, shows a general error and returns
 * null. Callers must check for null and close any response they receive.
 */
using System;
using System.Net;
using System.Runtime;
using System.Web;

namespace InteractiveTutorial
{
    class GuidedTutorialsBackendClient
    {
        /// <summary>
        /// The path is appended after ServiceAddress, so the override replaces only the scheme and
        /// host.
        /// </summary>
        private string baseUrl;
        private string origin;

        internal string GetBaseUrl()
        {
            return baseUrl;
        }

        /// <summary>
        /// GetDomainPrefix reads InteractiveTutorialServer.Instance.AutodeskUser, so the user must
        /// be set before this client is constructed.
        /// </summary>
        internal GuidedTutorialsBackendClient()
        {
            var domain = GetDomainPrefix();
            var endpoint = "screencast.autodesk.com";
            baseUrl = ServiceAddress("https://" + domain + endpoint) + "/SecureApi/v2/GT";
            // The Origin does not go through ServiceAddress, so it keeps the environment-prefixed
            // host even when the service address is overridden.
            origin = "https://" + domain + "ClientGT.autodesk.com";
        }

        /// <summary>
        /// The setting _GUIDEDTUTORIALS_SERVICE, when set, is the address of a server that answers
        /// the service's and the upload's routes in place of their hosts (such as
        /// http://127.0.0.1:8791, a local stand-in); unset, the host's own address is used.
        /// </summary>
        internal static string ServiceAddress(string hostAddress)
        {
            return Environment.GetEnvironmentVariable("_GUIDEDTUTORIALS_SERVICE") ?? hostAddress;
        }

        /// <summary>
        /// The token is read from the current user on each call, and the request comes back unsent
        /// so the caller can still change it.
        /// </summary>
        internal HttpWebRequest CreateWebRequest(string url, string method)
        {
            HttpWebRequest request = WebRequest.CreateHttp(url);
            request.Method = method;
            request.Headers.Add("Authorization", InteractiveTutorialServer.Instance.AutodeskUser.AuthToken);
            request.Headers.Add("Origin", origin);
            return request;
        }

        internal HttpWebResponse Request(string url, string method = "GET")
        {
            WebRequest request = CreateWebRequest(url, method);
            return ExecuteWebRequest(request);
        }

        /// <summary>
        /// The caller owns a returned response and must close it; null means the failure has
        /// already been reported to the user.
        /// </summary>
        internal HttpWebResponse ExecuteWebRequest(WebRequest webRequest)
        {
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
                // Only 200, 201, 202 and 206 count as success.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Accepted ||
                    response.StatusCode == HttpStatusCode.Created || response.StatusCode == HttpStatusCode.PartialContent)
                    return response;
                else
                {
                    var description = response.StatusDescription;
                    response.Close();
                    // This exception carries no Response, so the catch below treats it as a
                    // general failure: it logs, shows the error and the method returns null.
                    throw new WebException(description);
                }
            }
            catch (WebException exc)
            {
                var statusDescription = string.Empty;
                string responseStatus = null;
                if (exc.Response != null)
                {
                    var statusCode = ((HttpWebResponse)exc.Response).StatusCode;
                    statusDescription = ((HttpWebResponse)exc.Response).StatusDescription;
                    responseStatus = ((HttpWebResponse)exc.Response).GetResponseHeader("X-Screencast-Api-Error");
                    // These API error header values, and status 403, are rethrown with the
                    // response still open, so the caller must handle them and close it.
                    if (responseStatus == "no_data_found" ||
                        responseStatus == "GT is not Published" ||
                        responseStatus == "GT not found" ||
                        statusCode == HttpStatusCode.Forbidden)
                        throw;
                }
                Console.WriteLine("Unable to get response from Data API! " + exc.Message + " " + statusDescription + " " + responseStatus);
                // The response is closed here to release the connection, because nothing else
                // receives it.
                if (exc.Response != null)
                    exc.Response.Close();
                InteractiveTutorialServer.Instance.TEEventsHandler.ShowGeneralError();
            }
            catch (Exception exc)
            {
                Console.WriteLine("Unable to get response from Data API! " + exc.Message);
                InteractiveTutorialServer.Instance.TEEventsHandler.ShowGeneralError();
            }
            return null;
        }

        /// <summary>
        /// DevAPI gives "dev-" and StagingAPI gives "staging-". Any other environment gives an
        /// empty prefix, which leaves the bare host names.
        /// </summary>
        internal string GetDomainPrefix()
        {
            if (InteractiveTutorialServer.Instance.AutodeskUser.Environment == A360Environment.DevAPI)
                return "dev-";
            else if (InteractiveTutorialServer.Instance.AutodeskUser.Environment == A360Environment.StagingAPI)
                return "staging-";
            return string.Empty;
        }
    }
}
