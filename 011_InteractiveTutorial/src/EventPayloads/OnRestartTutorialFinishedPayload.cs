/*
 * Raises OnRestartTutorialFinished with the result as text under metadata, so true is sent as
 * "True".
 */
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnRestartTutorialFinishedPayload : AppEvent<bool>
    {
        internal OnRestartTutorialFinishedPayload(bool result)
            : base("OnRestartTutorialFinished")
        {
            data["metadata"] = result.ToString();
        }
    }
}
