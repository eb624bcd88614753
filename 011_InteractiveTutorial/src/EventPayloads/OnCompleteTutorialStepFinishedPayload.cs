/*
 * Wraps a tutorial step's completion result as the OnCompleteTutorialStepFinished event, storing
 * the bool as "True" or "False" under "metadata".
 */
using WebAppBridge.Events;

namespace InteractiveTutorial.EventPayloads
{
    internal class OnCompleteTutorialStepFinishedPayload : AppEvent<bool>
    {
        internal OnCompleteTutorialStepFinishedPayload(bool result)
            : base("OnCompleteTutorialStepFinished")
        {
            data["metadata"] = result.ToString();
        }
    }
}
