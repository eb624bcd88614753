/*
 * Creating this payload runs the deletion itself through a new DeleteTutorialsBackendClient,
 * storing its result under "metadata" of an event named OnDeleteTutorialChange.
 */
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    class OnDeleteTutorialFinishedPayload : AppEvent<TutorialIdentifierMetaData>
    {
        internal OnDeleteTutorialFinishedPayload(TutorialIdentifierMetaData tutorialIdMetaData)
            : base("OnDeleteTutorialChange")
        {
            var backendClient = new DeleteTutorialsBackendClient();
            data["metadata"] = backendClient.DeleteTutorial(tutorialIdMetaData);
        }
    }
}
