/*
 * Runs the share or unshare request through the backend client while the event is built, then
 * raises OnShareTutorialChange with the outcome.
 */
using AddinNETFramework.Utility;
using WebAppBridge.Events;
using InteractiveTutorial.DataContracts;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnShareTutorialChangePayload : AppEvent<ShareTutorialResult>
    {
        internal OnShareTutorialChangePayload(ShareTutorialMetaData shareMetaData, string method)
            : base("OnShareTutorialChange")
        {
            var shareClient = new ShareTutorialsBackendClient();

            // IsShare is true only when method is Authorize. IsProcessing is true only when
            // authorizing with an empty id. Status holds the backend call's result.
            var result = new ShareTutorialResult
            {
                ClientId = shareMetaData.clientId,
                IsShare = method == "Authorize",
                IsProcessing = method == "Authorize" && shareMetaData.id == string.Empty,
                Status = shareClient.ShareTutorial(shareMetaData, method)
            };
            CopyProperties(result);
            CopyNonPrimitiveProperties(result);
        }
    }
}
