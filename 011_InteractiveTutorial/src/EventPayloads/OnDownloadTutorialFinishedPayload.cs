/*
 * Creating this payload runs the download itself: it passes the parameters' Id, ProductLine,
 * Release and LangCode to a new DownloadTutorialsBackendClient and stores the response's string
 * form under "metadata" of the OnDownloadTutorialFinished event.
 */
using InteractiveTutorial.DataContracts;
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    class OnDownloadTutorialFinishedPayload : AppEvent<DownloadTutorialParams>
    {
        internal OnDownloadTutorialFinishedPayload(DownloadTutorialParams downloadTutorialParams)
            : base("OnDownloadTutorialFinished")
        {
            var backendClient = new DownloadTutorialsBackendClient();
            var responseToDownloadTutorial = backendClient.DownloadTutorialPackage(downloadTutorialParams.Id, downloadTutorialParams.ProductLine, downloadTutorialParams.Release, downloadTutorialParams.LangCode);
            data["metadata"] = responseToDownloadTutorial.ToString();
        }
    }
}
